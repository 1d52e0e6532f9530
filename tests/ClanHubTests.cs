/*
 * Runs the clan hub against a server seeded with a three-member clan and a four-row feed. Other
 * members post through game.Post, and game.Until waits for the hub to show what the server sends
 * back. Feed lists the row prefab names in order and Chat lists the chat rows. Counts therefore
 * start from the seed: four feed rows, one chat row and one donation request. The tests cover the
 * header, chat input, incoming message types, the unread pill, history paging, donations, friendly
 * battles, timestamps, replay sharing and a repeated login.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.GameServer;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace Dalvodor.Siege.Tests
{
	public class ClanHubTests
	{
		static List<string> Feed(Game game)
		{
			// Instances carry a "(Clone)" suffix, so stripping it leaves the prefab name, such as
			// PlayerChatRow.
			return Game.Rows<VirtualListEntry>(game.scene.clanHub).Select(r => r.name.Replace("(Clone)", string.Empty)).ToList();
		}

		static List<ClanMessageUI> Chat(Game game)
		{
			return Game.Rows<ClanMessageUI>(game.scene.clanHub);
		}

		static void Say(Game game, string player, SiegeMessageType type, string text, string replayId = null)
		{
			// The server stores the message under the named member, and the hub receives it on its
			// next poll.
			game.Post(player, "/clan/message", new SiegeMessage { messageType = type, MessageText = text, ReplayID = replayId });
		}

		[Fact]
		public void HeaderShowsClanOnlineCountAndChestBanner()
		{
			using (var game = new Game())
			{
				ClanHubUI hub = game.scene.clanHub;
				game.Until(() => hub.onlineMembersLabel.transform.parent.gameObject.activeSelf);
				// The server counts members it has heard from within the last minute. Only ada has
				// made requests, so the label reads 1 of 3.
				Assert.Equal("1/3", hub.onlineMembersLabel.text);
				Assert.Equal("Iron Wolves", hub.clanNameLabel.text);
				Assert.Equal("1,250", hub.clanScoreLabel.text);
				Assert.Same(SpriteManager.instance.clanBorders[2], hub.clanBorder.sprite);
				// Compared to 3 decimal places because the expected value is a float sum.
				Assert.Equal(1080f / 6.07f + 82f, hub.footerSpacerLayout.preferredHeight, 3);
				Assert.True(hub.clanChestBanner.activeSelf);
				Assert.Equal("2/5", hub.currentChestLevel.text);
				Assert.Equal("100/200", hub.currentShieldProgress.text);

				Clan renamed = game.scene.pmc.playerClan;
				renamed.Name = "Steel Wolves";
				renamed.CreationDate = DateTime.UtcNow;
				// A clan created just now shows no chest banner.
				hub.RefreshInfo(new ClanInfoPayload { clan = renamed });
				Assert.Equal("Steel Wolves", hub.clanNameLabel.text);
				Assert.False(hub.clanChestBanner.activeSelf);
			}
		}

		[Fact]
		public void ChatSendsTypedLinesAndReceivesMembers()
		{
			using (var game = new Game())
			{
				ClanHubUI hub = game.scene.clanHub;
				hub.OnChatButtonPress();
				Assert.True(hub.messageInputField.isFocused);
				Assert.False(hub.openChatButton.activeSelf);
				// Return on an empty field closes the input without sending anything.
				Input.PressKey(KeyCode.Return);
				game.Frames(1);
				Assert.False(hub.messageInputField.transform.parent.gameObject.activeSelf);

				hub.OnChatButtonPress();
				hub.messageInputField.text = "never mind";
				// Escape closes the input, and the typed text is never sent, as the chat count of
				// 2 further down confirms.
				Input.PressKey(KeyCode.Escape);
				game.Frames(1);
				Assert.False(hub.messageInputField.transform.parent.gameObject.activeSelf);
				Assert.True(hub.openChatButton.activeSelf);

				hub.OnChatButtonPress();
				hub.messageInputField.text = "hello";
				Input.PressKey(KeyCode.Return);
				game.Until(() => Chat(game).Any(r => r.messageLabel.text == "hello"));
				// Sending empties the field. Own lines use PlayerChatRow, and the chat count is
				// the seed's one line plus this one.
				Assert.Equal(string.Empty, hub.messageInputField.text);
				Assert.Equal("PlayerChatRow", Feed(game).Last());
				Assert.Equal(2, Chat(game).Count);

				Say(game, "bram", SiegeMessageType.Chat, "hi Ada");
				game.Until(() => Chat(game).Count == 3);
				Assert.Equal("Bram", Chat(game).Last().nameLabel.text);
				// A line from another member uses MemberChatRow.
				Assert.Equal("MemberChatRow", Feed(game).Last());
			}
		}

		[Fact]
		public void OtherMembersActivityReplayDonationAndBattleArrive()
		{
			using (var game = new Game())
			{
				Say(game, "bram", SiegeMessageType.ClanActivity, "Bram changed the clan icon");
				Say(game, "bram", SiegeMessageType.Replay, "gg", "match-9");
				// The server creates the request with TotalAllowed 10 and nothing donated, so its
				// row reads 0/10.
				game.Post("bram", "/clan/donation/request", new { RequestedCardId = CardId.Giant });
				game.Post("bram", "/clan/friendlybattle", new FriendlyBattleMessagePayload { ChallengeText = "Fight me" });
				// Four seed rows plus four posts make 8, and Skip(4) leaves only the new rows in
				// arrival order.
				game.Until(() => Feed(game).Count == 8);
				Assert.Equal(new[] { "ActivityRow", "ReplayRow", "DonationRow", "BattleRow" }, Feed(game).Skip(4));
				ClanHubUI hub = game.scene.clanHub;
				Assert.Equal("Bram changed the clan icon", Game.Rows<ClanJoinLeaveMessageUI>(hub).Last().activityLabel.text);
				Assert.Equal("gg", Game.Rows<ClanReplayMessageUI>(hub).Last().messageLabel.text);
				Assert.Equal("Giant", Game.Rows<DonationRequestMessageUI>(hub).Last().cardNameLabel.text);
				Assert.Equal("0/10", Game.Rows<DonationRequestMessageUI>(hub).Last().countLabel.text);
				Assert.Equal("Fight me", Game.Rows<FriendlyBattleMessageUI>(hub).Single().challengeLabel.text);
			}
		}

		[Fact]
		public void UnreadPillCountsUntilTheClanPageIsShown()
		{
			using (var game = new Game())
			{
				MainMenu menu = game.scene.mainMenu;
				Say(game, "bram", SiegeMessageType.Chat, "one");
				Say(game, "bram", SiegeMessageType.Chat, "two");
				// pills[3] is the clan tab's badge, and it counts the two unseen lines.
				game.Until(() => menu.pillLabels[3].text == "2");
				Assert.True(menu.pills[3].gameObject.activeSelf);

				// Showing the clan page clears both the badge and the stored count. Lines that
				// arrive while the page is shown leave the badge hidden: the seed's one chat plus
				// three gives 4.
				menu.ShowTierPage(3);
				Assert.False(menu.pills[3].gameObject.activeSelf);
				Assert.Equal(0, PlayerPrefs.GetInt("UnreadClanMessages"));
				Say(game, "bram", SiegeMessageType.Chat, "three");
				game.Until(() => Chat(game).Count == 4);
				Assert.False(menu.pills[3].gameObject.activeSelf);
			}
		}

		[Fact]
		public void HistoryLoadsTheNewestThenOlderOnAPullUntilTheCap()
		{
			Seed seed = Seeds.Clan();
			// Message 1 is the oldest of the thirty. The server hands out ids counting down in
			// this order, so message 30 gets the lowest id and sorts first.
			seed.messages = Enumerable.Range(1, 30).Select(i => Seeds.Message("bram", SiegeMessageType.Chat, "message " + i, DateTime.UtcNow.AddMinutes(i - 60))).ToList();
			using (var game = new Game(seed))
			{
				ClanHubUI hub = game.scene.clanHub;
				RectTransform content = hub.scrollRect.content;
				// The first history request has no target and gets the 20 lowest ids, which are
				// messages 11 to 30. At 110 per row, less the gap after the last, they span 20 *
				// 110 - 10 = 2190.
				Assert.Equal(20 * 110f - 10f, content.sizeDelta.y);
				// A y of content height minus 1200 is the bottom of a 1200-high viewport, where
				// the newest line sits. Only rows in or near view are built, hence 11 to 13.
				Assert.Equal(content.sizeDelta.y - 1200f, content.anchoredPosition.y);
				Assert.Equal("message 30", Chat(game).Last().messageLabel.text);
				Assert.InRange(Chat(game).Count, 11, 13);

				// Dragging the content 250 below its top starts a load. The load shows the loading
				// image and hides the chat view until readyForNewMessages is set again.
				content.anchoredPosition = new Vector2(0f, -250f);
				game.Frames(1);
				Assert.True(hub.loadingImage.gameObject.activeSelf);
				Assert.False(hub.chatView.activeSelf);
				game.Until(() => hub.readyForNewMessages);
				// The request targets message 11 and gets the ten larger ids, messages 1 to 10,
				// making 30 rows and 3290 high. The view stays at 10 * 110 - 200 = 900, so the
				// first built row is row 8, starting at 880, which is message 9.
				Assert.Equal(30 * 110f - 10f, content.sizeDelta.y);
				Assert.Equal(10 * 110f - 200f, content.anchoredPosition.y);
				Assert.Equal("message 9", Chat(game).First().messageLabel.text);

				content.anchoredPosition = new Vector2(0f, -250f);
				game.Frames(1);
				game.Until(() => hub.readyForNewMessages);
				// No id is larger than message 1's, so the reply is empty and the floating text
				// says so.
				Assert.True(game.scene.mainMenu.floatingTextLabel.gameObject.activeSelf);
				Assert.Equal("No older messages to load", game.scene.mainMenu.floatingTextLabel.text);

				game.scene.mainMenu.floatingTextLabel.gameObject.SetActive(false);
				// Adds 720 ids in the server's ten-digit form to the private static list of
				// received ids, for 750 in all.
				var ids = (List<string>)typeof(ClanHubUI).GetField("recievedMessageIds", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
				ids.AddRange(Enumerable.Range(0, 720).Select(i => i.ToString("D10")));
				content.anchoredPosition = new Vector2(0f, -250f);
				game.Frames(1);
				// With that many ids held, the pull shows the floating text within the same frame
				// and never leaves the ready state.
				Assert.True(hub.readyForNewMessages);
				Assert.True(game.scene.mainMenu.floatingTextLabel.gameObject.activeSelf);
			}
		}

		[Fact]
		public void RequestingCardsWaitsForTheCooldownThenAddsARequestRow()
		{
			Seed seed = Seeds.Clan();
			seed.players[0].NextDonationRequestTime = DateTime.UtcNow.AddHours(2);
			using (var game = new Game(seed))
			{
				ClanHubUI hub = game.scene.clanHub;
				hub.OnDonateCardsPress();
				// A cooldown seeded 2 hours ahead reads 1h 59m by the time it is shown.
				Assert.StartsWith("Next request in 1h 59m", game.scene.mainMenu.floatingTextLabel.text);
				Assert.False(hub.donationSelectionUI.gameObject.activeSelf);

				// The client and the server each keep their own time, and the server answers 409
				// while its copy is still in the future, so both are moved back.
				game.scene.pmc.player.NextDonationRequestTime = game.Player("ada").NextDonationRequestTime = DateTime.UtcNow.AddSeconds(-1);
				hub.OnDonateCardsPress();
				Assert.True(hub.donationSelectionUI.gameObject.activeSelf);
				hub.donationSelectionUI.OnRequestPress((int)CardId.Giant);
				Assert.False(hub.donationSelectionUI.gameObject.activeSelf);
				// The seed holds one request, so the second row is the new one.
				game.Until(() => Game.Rows<DonationRequestMessageUI>(hub).Count == 2);
				DonationRequestMessageUI own = Game.Rows<DonationRequestMessageUI>(hub).Last();
				Assert.Equal("Ada", own.nameLabel.text);
				// A player cannot donate to their own request, so its row has no donate button.
				Assert.False(own.donateButton.gameObject.activeSelf);
				hub.OnDonateCardsPress();
				// The server sets the next request 8 hours after this one, which reads 7h 59m.
				Assert.StartsWith("Next request in 7h 59m", game.scene.mainMenu.floatingTextLabel.text);
			}
		}

		[Fact]
		public void DonatingTurnsButtonsOffShowsTheRewardAndCountsUp()
		{
			using (var game = new Game())
			{
				DonationRequestMessageUI row = Game.Rows<DonationRequestMessageUI>(game.scene.clanHub).Single();
				Assert.True(row.donateButton.gameObject.activeSelf);
				// The press disables this button and clears the static flag for all donation
				// buttons until the server answers.
				row.OnDonatePress();
				Assert.False(row.donateButton.interactable);
				Assert.False(DonationRequestMessageUI.DonationButtonsActive);
				game.Until(() => Game.Rows<DonationRequestMessageUI>(game.scene.clanHub).Single().rewardPopup.activeSelf);
				row = Game.Rows<DonationRequestMessageUI>(game.scene.clanHub).Single();
				// The text matches the server's reward of 10 gold and 1 XP per donation.
				Assert.Equal("+10 Gold, +1 XP", row.rewardLabel.text);
				Assert.True(row.donateButton.interactable);
				// The server adds one to the request's TotalDonated and sends a copy. From the
				// seed's expected 3 the row reads 4/10, and the reward popup stays up until about
				// 60 more frames.
				game.Until(() => Game.Rows<DonationRequestMessageUI>(game.scene.clanHub).Single().countLabel.text == "4/10");
				Assert.True(Game.Rows<DonationRequestMessageUI>(game.scene.clanHub).Single().rewardPopup.activeSelf);
				game.Frames(60);
				Assert.False(Game.Rows<DonationRequestMessageUI>(game.scene.clanHub).Single().rewardPopup.activeSelf);
			}
		}

		[Fact]
		public void DonateButtonLooksGrayDuringTheCooldown()
		{
			Seed seed = Seeds.Clan();
			seed.players[0].NextDonationRequestTime = DateTime.UtcNow.AddHours(1);
			using (var game = new Game(seed))
			{
				ClanHubUI hub = game.scene.clanHub;
				game.Frames(1);
				// During a cooldown the button and its icon both take the grayscale material.
				Assert.Same(SpriteManager.instance.grayscaleMat, hub.donateButtonImage.material);
				Assert.Same(SpriteManager.instance.grayscaleMat, hub.donateButtonIcon.material);

				game.scene.pmc.player.NextDonationRequestTime = DateTime.UtcNow.AddSeconds(-1);
				game.Frames(5);
				Assert.Null(hub.donateButtonImage.material);
				// Once the cooldown has passed the icon moves. A new cooldown stops it back at 0.
				Assert.NotEqual(0f, hub.donateButtonIcon.transform.localPosition.y);

				game.scene.pmc.player.NextDonationRequestTime = DateTime.UtcNow.AddHours(1);
				game.Frames(1);
				Assert.Same(SpriteManager.instance.grayscaleMat, hub.donateButtonImage.material);
				Assert.Equal(0f, hub.donateButtonIcon.transform.localPosition.y);
			}
		}

		[Fact]
		public void FriendlyBattleIsSentAwaitedAndCancelled()
		{
			using (var game = new Game())
			{
				ClanHubUI hub = game.scene.clanHub;
				MainMenu menu = game.scene.mainMenu;
				hub.OnFriendlyBattleButtonPress();
				Assert.True(hub.friendlyBattlePopup.activeSelf);
				Assert.Equal("Let's fight!", hub.battleChallengeText.text);
				hub.OnChallengePopupSendPress();
				Assert.False(hub.friendlyBattlePopup.activeSelf);
				Assert.True(hub.friendlyBattleBanner.activeSelf);
				Assert.True(hub.cancelBattleButton.activeSelf);
				// An open challenge lowers the tab bar by 50, stops page scrolling and disables
				// the battle button until the challenge is cancelled.
				Assert.Equal(-50f, menu.tabBar.anchoredPosition.y);
				Assert.False(menu.pageScroll.enabled);
				Assert.False(game.Find("BattleButton").GetComponent<UnityEngine.UI.Button>().interactable);
				// The server stores the challenge with its own id as its target, which the cancel
				// names later.
				game.Until(() => Game.Rows<FriendlyBattleMessageUI>(hub).Count == 1);
				Assert.Equal("Let's fight!", Game.Rows<FriendlyBattleMessageUI>(hub)[0].challengeLabel.text);

				hub.OnBrowseClick();
				// Browsing clans is refused while a challenge is open.
				Assert.Equal("Cancel your friendly battle first", menu.floatingTextLabel.text);
				Assert.False(menu.clanScreen.clanBrowser.activeSelf);

				hub.OnFriendlyBattleCancelPress();
				Assert.False(hub.friendlyBattleBanner.activeSelf);
				Assert.True(hub.friendlyBattleButton.activeSelf);
				Assert.Equal(0f, menu.tabBar.anchoredPosition.y);
				Assert.True(game.Find("BattleButton").GetComponent<UnityEngine.UI.Button>().interactable);
				// The server drops every friendly battle with the cancelled target from its
				// history, so a fresh history request as ada returns none.
				game.Until(() => Game.Rows<FriendlyBattleMessageUI>(hub).Count == 0);
				string history = game.Post("ada", "/clan/message", new SiegeMessage { messageType = SiegeMessageType.LoadMoreChatHistory });
				Assert.DoesNotContain(JsonConvert.DeserializeObject<List<SiegeMessage>>(history), m => m.messageType == SiegeMessageType.FriendlyBattle);
			}
		}

		[Fact]
		public void ShowMoreOpensClanInfo()
		{
			using (var game = new Game())
			{
				ClanInfoUI info = game.scene.mainMenu.clanScreen.clanInfo;
				game.scene.clanHub.OnShowMoreButtonClick();
				game.Until(() => info.gameObject.activeSelf);
				Assert.Equal("Iron Wolves", info.clanNameLabel.text);
				Assert.Equal("1,250", info.clanScoreLabel.text);
				Assert.Equal("3", info.membersLabel.text);
				Assert.True(info.infoButtons.activeSelf);
			}
		}

		[Fact]
		public void BrowseShowsTheClanBrowser()
		{
			using (var game = new Game())
			{
				game.scene.clanHub.OnBrowseClick();
				Assert.True(game.scene.mainMenu.clanScreen.clanBrowser.activeSelf);
				Assert.False(game.scene.clanHub.gameObject.activeSelf);
			}
		}

		[Fact]
		public void TimestampsRefreshOnTheirOwn()
		{
			using (var game = new Game(timestampRefreshRate: 1f))
			{
				ClanMessageUI row = Chat(game).Single();
				// The seeded chat line is expected to read 4h old.
				Assert.Equal("4h ago", row.timeLabel.text);
				((ChatMessageEntryData)row.data).Message.Timestamp = DateTime.UtcNow.AddMinutes(-90);
				// With timestampRefreshRate 1, moving the Timestamp to 90 minutes ago shows as 1h
				// 30m ago within 40 frames, with no new message.
				game.Frames(40);
				Assert.Equal("1h 30m ago", row.timeLabel.text);
			}
		}

		[Fact]
		public void ReplayShareButtonsFollowWhatTheClanHasAndGoGray()
		{
			using (var game = new Game())
			{
				ClanReplayPopupUI popup = game.scene.mainMenu.battleScreen.replayPopup;
				ClanHubUI hub = game.scene.clanHub;
				popup.matchGUID = "match-1";
				// The share button shows only for a match the clan has no replay row for: match-1
				// is expected to have one, and match-3 is not.
				popup.RefreshShareButtons();
				Assert.False(popup.shareButton.activeSelf);
				popup.matchGUID = "match-3";
				popup.RefreshShareButtons();
				Assert.True(popup.shareButton.activeSelf);
				popup.OnSharePress();
				// Sharing adds a second replay row and hides the button again.
				game.Until(() => Game.Rows<ClanReplayMessageUI>(hub).Count == 2);
				Assert.False(popup.shareButton.activeSelf);

				// Graying covers every replay row's watch button and the popup's share button.
				// Ungraying leaves a null material.
				hub.SetFriendlyBattleButtonsGreyscale(true);
				Assert.All(Game.Rows<ClanReplayMessageUI>(hub), r => Assert.Same(SpriteManager.instance.grayscaleMat, r.watchButtonImage.material));
				Assert.Same(SpriteManager.instance.grayscaleMat, popup.shareButtonImage.material);
				hub.SetFriendlyBattleButtonsGreyscale(false);
				Assert.Null(popup.shareButtonImage.material);
			}
		}

		[Fact]
		public void LoginClearsTheFeed()
		{
			using (var game = new Game())
			{
				// A message added only on the client makes five rows.
				game.scene.clanHub.ClanMessageReceived(new SiegeMessage { id = "0000000001", MessageText = "stale", Timestamp = DateTime.UtcNow });
				Assert.Equal(5, Feed(game).Count);
				// Logging in again moves ada's poll cursor on the server to the end of its log,
				// and the feed is rebuilt. The stale row is gone, and after 30 more frames the
				// seed's four rows remain in order.
				game.scene.pmc.Login("ada");
				game.Until(() => Feed(game).Count == 4);
				game.Frames(30);
				Assert.Equal(new[] { "ActivityRow", "MemberChatRow", "ReplayRow", "DonationRow" }, Feed(game));
			}
		}
	}
}
