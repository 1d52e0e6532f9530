/*
 * Opens the clan chest screen the way a player reaches it, from the clan hub through clan info. It
 * then checks the screen's progress figures, member rows, countdown texts and banner press against
 * a clan seed and the server's answers. Tests that need a ready or spent chest move the chest
 * times, either in the seed or in the client's clan and player. They then step frames until the
 * labels refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.GameServer;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using Xunit;

namespace Dalvodor.Siege.Tests
{
	public class ClanChestTests
	{
		static ClanChestUI OpenChestScreen(Game game)
		{
			game.scene.clanHub.OnShowMoreButtonClick();
			// Clan info has to be active before the chest button is pressed, and one more frame
			// lets the chest screen fill.
			game.Until(() => game.scene.mainMenu.clanScreen.clanInfo.gameObject.activeSelf);
			game.scene.mainMenu.clanScreen.clanInfo.OnClanChestPress();
			game.Frames(1);
			return game.scene.clanChest;
		}

		[Fact]
		public void ChestScreenShowsProgressAndMembersByContribution()
		{
			using (var game = new Game())
			{
				ClanChestUI chest = OpenChestScreen(game);
				Assert.True(chest.gameObject.activeSelf);
				Assert.False(game.scene.mainMenu.clanScreen.clanInfo.infoButtons.activeSelf);
				// 100 of 200 shields sets the slider to 100 / 200 = 0.5.
				Assert.Equal("100/200", chest.currentShieldProgress.text);
				Assert.Equal(0.5f, chest.currentShieldSlider.normalizedValue);
				Assert.Equal("Total: 200", chest.totalShieldProgress.text);
				Assert.Equal("2/5", chest.currentChestLevel.text);
				Assert.True(chest.infoIcon.activeSelf);
				List<ClanChestProgressEntryUI> rows = Game.Rows<ClanChestProgressEntryUI>(chest);
				// Rows are sorted by contribution, 120 before 80. The row without a figure comes
				// last, with a dot in place of its number.
				Assert.Equal(new[] { "Ada", "Bram", "Cleo" }, rows.Select(r => r.nameLabel.text));
				Assert.Equal(new[] { "120", "80", "·" }, rows.Select(r => r.shieldLabel.text));
				Assert.Equal(new[] { "Leader", "Moderator", "Member" }, rows.Select(r => r.rankLabel.text));
				Assert.Equal("3", rows[2].indexLabel.text);
			}
		}

		[Fact]
		public void MemberRowPressShowsProfileWithClanButtonsForLeaders()
		{
			using (var game = new Game())
			{
				ClanChestProgressEntryUI bram = Game.Rows<ClanChestProgressEntryUI>(OpenChestScreen(game))[1];
				PlayerProfileUI profile = game.scene.mainMenu.playerProfileUI;
				bram.OnPress();
				Assert.True(profile.gameObject.activeSelf);
				Assert.Equal("Bram", profile.nameLabel.text);
				Assert.True(profile.clanButtons.activeSelf);

				((ClanChestProgressEntry)bram.data).ClanInfo.clan.Members["ada"] = Dalvodor.Siege.SharedDataDefinitions.ClanRank.Member;
				bram.OnPress();
				Assert.False(profile.clanButtons.activeSelf);
			}
		}

		[Fact]
		public void BannerPressOpensAReadyChestThenShowsThePreview()
		{
			Seed seed = Seeds.Clan();
			// A chest end time one hour in the past makes the chest ready to open.
			seed.clan.ChestEndTime = DateTime.UtcNow.AddHours(-1);
			using (var game = new Game(seed))
			{
				ClanChestUI chest = OpenChestScreen(game);
				Assert.Equal("Open now!", chest.countdownLabel.text);
				Assert.False(chest.infoIcon.activeSelf);
				chest.OnClanBannerPress();
				// The server puts the clan chest into the first empty slot. It also stamps the
				// player's LastClanChestOpenPeriod with the clan's ChestNextResetTime, which the
				// next assertion reads back from the server.
				game.Until(() => game.Find("ChestSlot0/ChestClan(Clone)") != null);
				Assert.True(game.Find("ChestSlot0/dustEffect").GetComponent<ParticleSystem>().isPlaying);
				Assert.Equal(seed.clan.ChestNextResetTime, game.Player("ada").LastClanChestOpenPeriod);
				Assert.False(game.scene.clanHub.clanChestBanner.activeSelf);

				// The server would now refuse a second open, because LastClanChestOpenPeriod is no
				// longer before ChestNextResetTime. The banner press therefore shows the preview
				// popup instead.
				chest.OnClanBannerPress();
				UnlockChestPopup popup = game.scene.mainMenu.unlockChestPopup;
				Assert.True(popup.gameObject.activeSelf);
				Assert.Equal("Clan Chest", popup.titleLabel.text);
				Assert.Equal("Level 3", popup.levelLabel.text);
			}
		}

		[Fact]
		public void CountdownsSayEndsInOpenNowOrStartsIn()
		{
			using (var game = new Game())
			{
				ClanChestUI chest = OpenChestScreen(game);
				ClanHubUI hub = game.scene.clanHub;
				Assert.StartsWith("Ends in 23h", chest.countdownLabel.text);
				Assert.StartsWith("Ends in 23h", hub.countdownLabel.text);
				game.Post("bram", "/clan/message", new SiegeMessage { messageType = SiegeMessageType.Chat, MessageText = "hi" });
				game.Until(() => Game.Rows<ClanMessageUI>(hub).Count == 2);

				game.scene.pmc.playerClan.ChestEndTime = DateTime.UtcNow.AddHours(-1);
				// Stepping 31 frames gives both countdown labels time to refresh from the changed
				// client clan.
				game.Frames(31);
				Assert.Equal("Open now!", chest.countdownLabel.text);
				Assert.Equal("Open now!", hub.countdownLabel.text);

				// Marking this period as opened turns both texts into the wait for the next
				// period.
				game.scene.pmc.player.LastClanChestOpenPeriod = game.scene.pmc.playerClan.ChestNextResetTime;
				game.Frames(31);
				Assert.StartsWith("Starts in 2d", chest.countdownLabel.text);
				Assert.StartsWith("Starts in 2d", hub.countdownLabel.text);
			}
		}

		[Fact]
		public void HidingTheChestScreenGoesBackToClanInfo()
		{
			using (var game = new Game())
			{
				ClanChestUI chest = OpenChestScreen(game);
				chest.OnClanInfoPress();
				Assert.False(chest.gameObject.activeSelf);
				// Leaving the screen also clears its member rows and brings back the clan info
				// buttons.
				Assert.Empty(Game.Rows<ClanChestProgressEntryUI>(chest));
				Assert.True(game.scene.mainMenu.clanScreen.clanInfo.infoButtons.activeSelf);
			}
		}
	}
}
