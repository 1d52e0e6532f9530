/*
 * Drives a Game built from a seed, or one without a login, and sets up chest slots and challenge
 * progress. It then checks what the chest slot, chest image and challenge divider components show,
 * and which panels their presses open. Assertions read UI state after stepping frames with Frames
 * and compare it with sprites and materials held by SpriteManager.instance. Every expectation
 * therefore rests on the seed or Player built at the top of its test.
 */
using System;
using System.Collections.Generic;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.GameServer;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Dalvodor.Siege.Tests
{
	public class ChestTests
	{
		[Fact]
		public void ChestSlotsShowEmptyLockedCountingDownAndUnlocked()
		{
			Seed seed = Seeds.Clan();
			DateTime now = DateTime.UtcNow;
			// Slot 0 is locked, and slot 1 has been unlocking for 5400 seconds, which is 90
			// minutes. Slot 2 is empty. Slot 3 started unlocking a day ago, and the assertions
			// below expect it to be finished.
			seed.players[0].ChestSlots = new List<ChestSlot>
			{
				new ChestSlot { Rarity = ChestId.Wooden },
				new ChestSlot { Rarity = ChestId.Silver, IsUnlocking = true, UnlockStartTime = now.AddSeconds(-5400) },
				null,
				new ChestSlot { Rarity = ChestId.Gold, IsUnlocking = true, UnlockStartTime = now.AddDays(-1) }
			};
			using (var game = new Game(seed))
			{
				game.Frames(1);
				// A locked slot shows its full unlock time on the time-to-open tab instead of a
				// countdown.
				Assert.Equal("1h", game.Text("ChestSlot0/timeToOpenLabel"));
				Assert.True(game.Find("ChestSlot0/TimeToOpenTab").activeSelf);
				Assert.False(game.Find("ChestSlot0/CountdownTab").activeSelf);
				Assert.NotNull(game.Find("ChestSlot0/ChestWooden(Clone)"));

				// After 90 minutes the silver chest is expected to have 1h 30m left. The pattern
				// also accepts 29 minutes because seconds pass between seeding and the frame.
				Assert.Matches("^1h (29|30)m$", game.Text("ChestSlot1/countdownTimerLabel"));
				// Nine gems is the price expected for that remaining time.
				Assert.Equal("9", game.Text("ChestSlot1/gemsToUnlockLabel"));
				Assert.True(game.Find("ChestSlot1/CountdownTab").activeSelf);
				Assert.True(game.Find("ChestSlot1/SlotFrame").activeSelf);
				Assert.False(game.Find("ChestSlot1/TimeToOpenTab").activeSelf);

				// A null slot hides both its frame and its chest.
				Assert.False(game.Find("ChestSlot2/SlotFrame").activeSelf);
				Assert.False(game.Find("ChestSlot2/Chest").activeSelf);

				Assert.True(game.Find("ChestSlot3/OpenTab").activeSelf);
				Assert.False(game.Find("ChestSlot3/CountdownTab").activeSelf);
				// An unlocked chest raises the tutorial hint while a tutorial is present.
				Assert.True(game.scene.tutorial.hintPopup.activeSelf);
				Assert.Equal("Your chest is unlocked: tap it to open!", game.scene.tutorial.hintLabel.text);

				// Without a tutorial on screen an unlocked chest still shows its open tab, and the tab
				// stands still once the chest is no longer unlocked.
				TutorialUI.instance = null;
				ChestUnlockUI slot1 = game.Find("ChestSlot1").GetComponent<ChestUnlockUI>();
				slot1.Initialize(game.scene.pmc, seed.players[0].ChestSlots[3], 1);
				game.Frames(1);
				Assert.True(game.Find("ChestSlot1/OpenTab").activeSelf);
				// Slot 0 is a locked wooden chest, so the open tab left over from the gold chest
				// must stop moving.
				slot1.Initialize(game.scene.pmc, seed.players[0].ChestSlots[0], 1);
				// A set of the tab's anchored positions over 45 frames has a single element only
				// if the tab never moved. The loop steps one frame after each sample.
				var tab = new HashSet<Vector2>();
				for (int i = 0; i < 45; i++, game.Frames(1))
					tab.Add(game.Find("ChestSlot1/OpenTab").GetComponent<RectTransform>().anchoredPosition);
				Assert.Single(tab);
			}
		}

		[Fact]
		public void ChestShowsOpenClosedAndGray()
		{
			using (var game = new Game(login: false))
			{
				ChestUI chest = game.Find("ChestSlot0/Chest").GetComponent<ChestUI>();
				chest.ShowChestOpen();
				Assert.True(chest.imageOpen.activeSelf);
				Assert.False(chest.imageClosed.activeSelf);
				chest.ShowChestClosed();
				Assert.False(chest.imageOpen.activeSelf);
				Assert.Equal("Chest", chest.GetImageSprite().name);

				// Graying puts in the shared grayscale material and hides the disableWhenGray
				// objects. Ungraying must leave a null material on the image.
				chest.SetGrayscale(true);
				Assert.Same(SpriteManager.instance.grayscaleMat, chest.GetImage().material);
				Assert.False(chest.disableWhenGray[0].activeSelf);
				chest.SetGrayscale(false);
				Assert.Null(chest.GetImage().material);
				Assert.True(chest.disableWhenGray[0].activeSelf);
			}
		}

		/// <summary>
		/// Milestones count from 1 and the dividers array from 0, so milestone 1 is dividers[0].
		/// </summary>
		static ChallengeProgressDivider Divider(Game game, int milestone)
		{
			return game.scene.challengeProgress.dividers[milestone - 1];
		}

		[Fact]
		public void DividersShowRewardIconsAndStates()
		{
			using (var game = new Game(login: false))
			{
				// With ChallengeProgress 1 only milestone 1 is reached: it is Earned, glows, and
				// opens its popup with a collect label. Milestones 2 to 6 stay Unearned and show
				// the icon of their reward type. Milestone 7 is Hidden, with neither container nor
				// icon.
				game.scene.challengeProgress.Show(new Player { ChallengeProgress = 1 });
				SpriteManager sprites = SpriteManager.instance;
				Assert.Equal(ChallengeProgressDivider.RewardState.Earned, Divider(game, 1).rewardState);
				Assert.Same(sprites.cardIcon, Divider(game, 1).dividerRewardIcon.sprite);
				// A card reward's icon takes the rarity color of its card, Common for the Archer.
				Assert.Equal(sprites.cardRarityColor[(int)CardRarity.Common], Divider(game, 1).dividerRewardIcon.color);
				Assert.True(Divider(game, 1).glow.activeSelf);
				Assert.True(Divider(game, 1).rewardDisplayPopup.activeSelf);
				Assert.True(Divider(game, 1).collectLabel.gameObject.activeSelf);
				Assert.Equal("Archer", Divider(game, 1).nameLabel.text);

				Assert.Equal(ChallengeProgressDivider.RewardState.Unearned, Divider(game, 2).rewardState);
				Assert.Same(sprites.universalRare, Divider(game, 2).dividerRewardIcon.sprite);
				Assert.False(Divider(game, 2).rewardDisplayPopup.activeSelf);
				Assert.Same(sprites.chestIcon, Divider(game, 3).dividerRewardIcon.sprite);
				Assert.Same(sprites.gemIcon, Divider(game, 4).dividerRewardIcon.sprite);
				Assert.Same(sprites.goldIcon, Divider(game, 5).dividerRewardIcon.sprite);
				Assert.Same(sprites.dustIcon, Divider(game, 6).dividerRewardIcon.sprite);
				Assert.Equal(ChallengeProgressDivider.RewardState.Hidden, Divider(game, 7).rewardState);
				Assert.False(Divider(game, 7).dividerOneTimeContainer.activeSelf);
				Assert.False(Divider(game, 7).dividerIcon.activeSelf);
				Assert.True(Divider(game, 6).dividerIcon.activeSelf);

				// Listing milestone 1 as collected turns its icon into a check and drops the glow.
				game.scene.challengeProgress.Show(new Player { ChallengeProgress = 1, CollectedChallengeMilestones = new List<int> { 1 } });
				Assert.Same(sprites.checkIcon, Divider(game, 1).dividerRewardIcon.sprite);
				Assert.False(Divider(game, 1).glow.activeSelf);
			}
		}

		[Fact]
		public void RewardPopupOpensAndTheNextTapClosesIt()
		{
			using (var game = new Game(login: false))
			{
				game.scene.challengeProgress.Show(new Player());
				ChallengeProgressDivider gems = Divider(game, 4);
				// The tap is queued before the press, and the popup must survive the frame that
				// sees it. Only a later tap closes it.
				Input.Tap();
				gems.OnRewardPress();
				game.Frames(1);
				Assert.True(gems.rewardDisplayPopup.activeSelf);
				Assert.True(game.scene.challengeProgress.rewardPopupVisible);
				// Milestone 4 is the gem reward. Since it is not earned, its popup shows the
				// amount and name but no collect label.
				Assert.Equal("x50", gems.rewardAmountLabel.text);
				Assert.Equal("Gems", gems.nameLabel.text);
				Assert.False(gems.collectLabel.gameObject.activeSelf);

				game.Frames(1);
				Assert.True(gems.rewardDisplayPopup.activeSelf);
				Input.Tap();
				game.Frames(1);
				Assert.False(gems.rewardDisplayPopup.activeSelf);
				Assert.False(game.scene.challengeProgress.rewardPopupVisible);

				// Pressing a chest reward places an instance of the matching chest prefab in the
				// popup, here the silver one.
				Divider(game, 3).OnRewardPress();
				Assert.Equal("ChestSilver(Clone)", Divider(game, 3).rewardChestPopup.name);
				Assert.True(Divider(game, 3).rewardChestPopup.gameObject.activeSelf);
			}
		}

		[Fact]
		public void RewardDetailsOpenTheCardOrTheChest()
		{
			using (var game = new Game(login: false))
			{
				game.scene.pmc.player = new Player();
				game.scene.challengeProgress.Show(game.scene.pmc.player);
				MainMenu menu = game.scene.mainMenu;
				// A card reward opens the card info panel at level 1 with that card's sprite.
				Divider(game, 1).OnPopupPress();
				Assert.True(menu.infoPanel.gameObject.activeSelf);
				Assert.Equal("Archer", menu.infoPanel.nameLabel.text);
				Assert.Equal("Level 1", menu.infoPanel.levelLabel.text);
				Assert.Same(SpriteManager.instance.cardSprites[(int)CardId.Archer], menu.infoPanel.cardImage.sprite);

				// A chest reward opens the unlock popup as a preview, without its unlock button.
				Divider(game, 3).OnPopupPress();
				Assert.True(menu.unlockChestPopup.gameObject.activeSelf);
				Assert.Equal("Silver Chest", menu.unlockChestPopup.titleLabel.text);
				Assert.Equal("Level 3", menu.unlockChestPopup.levelLabel.text);
				Assert.Equal("ChestSilver(Clone)", menu.unlockChestPopup.chestUI.name);
				Assert.False(menu.unlockChestPopup.unlockButton.activeSelf);

				menu.infoPanel.gameObject.SetActive(false);
				// Once milestone 1 is earned, pressing its popup no longer opens the card panel.
				game.scene.challengeProgress.Show(new Player { ChallengeProgress = 1 });
				Divider(game, 1).OnPopupPress();
				Assert.False(menu.infoPanel.gameObject.activeSelf);
			}
		}
	}
}
