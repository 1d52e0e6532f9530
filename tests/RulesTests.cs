/*
 * Checks the meta rules read from the ruleset JSON beside the test binary, duration strings, the
 * virtual list's row reuse on a hand-built scroller, and two clan hub behaviours through the Game
 * harness. The list test resets the engine loop before and after itself. Each hub test starts its
 * own server and scene.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Dalvodor.Siege.Tests
{
	public class RulesTests
	{
		static readonly MetaRuleset rules = JsonConvert.DeserializeObject<MetaRuleset>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "MetaRuleset.json")));

		[Fact]
		public void ClanChestLevelsAndReadiness()
		{
			ClanRuleset clan = rules.clanRuleset;
			// Under this ruleset 250 shields is level 1 with 150 into a 200-shield step, so level
			// 1 starts at 100. The display level is one above the level.
			Assert.Equal(0, clan.GetClanChestLevel(99));
			Assert.Equal(1, clan.GetClanChestLevel(250));
			Assert.Equal(150, clan.GetCurrentLevelShieldProgress(250));
			Assert.Equal(200, clan.GetCurrentLevelShieldMax(250));
			Assert.Equal(2, clan.GetClanChestDisplayLevel(250));
			Assert.Equal(4, clan.GetClanChestLevel(1000));

			DateTime now = DateTime.UtcNow;
			Func<DateTime, DateTime, int, bool> ready = (end, reset, shields) => new Clan { ChestEndTime = end, ChestNextResetTime = reset, ClanChestProgress = { { "ada", shields } } }.IsClanChestReady(clan);
			// Ready needs the period ended, the reset still ahead and at least 100 shields. Each
			// false case breaks exactly one of these.
			Assert.True(ready(now.AddHours(-1), now.AddDays(1), 100));
			Assert.False(ready(now.AddHours(1), now.AddDays(1), 100));
			Assert.False(ready(now.AddDays(-2), now.AddDays(-1), 100));
			Assert.False(ready(now.AddHours(-1), now.AddDays(1), 99));
		}

		[Fact]
		public void ChestSlotTimeAndGems()
		{
			DateTime now = DateTime.UtcNow;
			var locked = new ChestSlot { Rarity = ChestId.Wooden };
			// An unstarted wooden chest needs its full hour and costs 6 gems.
			Assert.Equal(TimeSpan.FromHours(1), locked.TimeToOpen(rules, now));
			Assert.Equal(6, locked.GemsToOpen(rules, null, now));
			Assert.False(locked.IsUnlocked(rules, null, now));

			var halfWay = new ChestSlot { Rarity = ChestId.Wooden, IsUnlocking = true, UnlockStartTime = now.AddSeconds(-1800) };
			Assert.Equal(TimeSpan.FromSeconds(1800), halfWay.TimeToOpen(rules, now));
			// Half the hour gone halves the price, 6 to 3.
			Assert.Equal(3, halfWay.GemsToOpen(rules, null, now));
			Assert.False(halfWay.IsUnlocked(rules, null, now));

			var done = new ChestSlot { Rarity = ChestId.Wooden, IsUnlocking = true, UnlockStartTime = now.AddSeconds(-3601) };
			// One second past the hour clamps to zero time and zero gems.
			Assert.Equal(TimeSpan.Zero, done.TimeToOpen(rules, now));
			Assert.Equal(0, done.GemsToOpen(rules, null, now));
			Assert.True(done.IsUnlocked(rules, null, now));
		}

		[Fact]
		public void TimeStrings()
		{
			// 3930 seconds is 1h 5m 30s. The second flag adds the seconds, and setting the third
			// flag as well drops them again.
			Assert.Equal("1h 5m", UIStringUtils.TimeStringForSeconds(TimeSpan.FromSeconds(3930), true, true));
			Assert.Equal("1h 5m 30s", UIStringUtils.TimeStringForSeconds(TimeSpan.FromSeconds(3930), true));
			Assert.Equal("1h 5m", UIStringUtils.TimeStringForSeconds(TimeSpan.FromSeconds(3930)));
			Assert.Equal("2d 3h 4m", UIStringUtils.TimeStringForSeconds(new TimeSpan(2, 3, 4, 5)));
			// Negative spans read as zero.
			Assert.Equal("0m", UIStringUtils.TimeStringForSeconds(TimeSpan.FromSeconds(-5)));
			Assert.Equal("0s", UIStringUtils.TimeStringForSeconds(TimeSpan.Zero, true));
		}

		[Fact]
		public void ListMakesOnlyTheRowsThatMeetTheViewportAndReusesThem()
		{
			EngineLoop.Reset();
			var listObject = new GameObject("List");
			// The object stays inactive while its fields are set, so Unity starts the components
			// only once the scroll rect, viewport, content and prefab exist.
			listObject.SetActive(false);
			VirtualListScroller list = listObject.AddComponent<VirtualListScroller>();
			list.scrollRect = listObject.AddComponent<ScrollRect>();
			list.scrollRect.viewport = new GameObject("Viewport").transform;
			list.scrollRect.viewport.sizeDelta = new Vector2(100f, 400f);
			list.scrollRect.content = new GameObject("Content").transform;
			list.entryPrefabs = new[] { new GameObject("Row").AddComponent<VirtualListEntry>() };
			listObject.SetActive(true);

			List<VirtualEntryData> data = Enumerable.Range(0, 30).Select(i => new VirtualEntryData { EntryHeight = 80f }).ToList();
			list.Initialize(data);
			Assert.Equal(2400f, list.CalculateContentHeight());
			// The 400-high viewport holds five whole 80-high rows, and the list makes six row
			// objects.
			Assert.Equal(6, list.scrollRect.content.childCount);
			Assert.Same(data[5], Game.Rows<VirtualListEntry>(list).Last().data);

			list.ScrollToBottom(false);
			// At the bottom the content is raised by 2400 minus 400, which is 2000. The top row on
			// show is then row 24, at -24 × 80 = -1920.
			Assert.Equal(2000f, list.scrollRect.content.anchoredPosition.y);
			Assert.Equal(6, list.scrollRect.content.childCount);
			List<VirtualListEntry> rows = Game.Rows<VirtualListEntry>(list);
			Assert.Same(data[24], rows.First().data);
			Assert.Equal(-1920f, rows.First().transform.anchoredPosition.y);
			Assert.Same(data[29], rows.Last().data);

			list.scrollRect.content.anchoredPosition = new Vector2(0f, 1000f);
			EngineLoop.Tick(0.1f);
			// After one tick, 1000 / 80 = 12.5 puts row 12 first, still using the same six
			// objects.
			Assert.Same(data[12], Game.Rows<VirtualListEntry>(list).First().data);
			Assert.Equal(6, list.scrollRect.content.childCount);
			EngineLoop.Reset();
		}

		[Fact]
		public void MessagesWhileNotReadyAreBufferedOnceThenShown()
		{
			using (var game = new Game())
			{
				ClanHubUI hub = game.scene.clanHub;
				var message = new SiegeMessage { id = "0000000001", InitiatingPlayer = "bram", MessageText = "buffered", Timestamp = DateTime.UtcNow };
				// While the hub is not ready, it shows the loading image, and two deliveries of
				// one id leave a single message row.
				hub.SetReadyForMessages(false);
				hub.ClanMessageReceived(message);
				hub.ClanMessageReceived(message);
				Assert.True(hub.loadingImage.gameObject.activeSelf);
				Assert.Single(Game.Rows<ClanMessageUI>(hub));

				// Once the hub is ready, exactly one row carries the buffered text. A further
				// delivery of the same id leaves two message rows.
				hub.SetReadyForMessages(true);
				Assert.Single(Game.Rows<ClanMessageUI>(hub), r => r.messageLabel.text == "buffered");
				hub.ClanMessageReceived(message);
				Assert.Equal(2, Game.Rows<ClanMessageUI>(hub).Count);
			}
		}

		[Fact]
		public void DonationUpdatesReplaceDisableEarlierAndRemoveFullOnesOffScreen()
		{
			using (var game = new Game())
			{
				ClanHubUI hub = game.scene.clanHub;
				SiegeMessage request = ((DonationRequestEntryData)Game.Rows<DonationRequestMessageUI>(hub).Single().data).Message;
				SiegeMessage Update(string id, int donated) => new SiegeMessage { id = id, messageType = SiegeMessageType.DonationRequest, InitiatingPlayer = "bram", RequestedCardId = CardId.Knight, TotalDonated = donated, TotalAllowed = 10, Timestamp = DateTime.UtcNow };

				hub.DonationSentMessageReceived(Update(request.id, 5));
				// The label may change only over frames, hence the wait.
				game.Until(() => Game.Rows<DonationRequestMessageUI>(hub).Single().countLabel.text == "5/10");

				// A newer request from Bram adds a row, and only the newest one stays donatable.
				hub.DonationSentMessageReceived(Update("0000000002", 0));
				List<DonationRequestMessageUI> rows = Game.Rows<DonationRequestMessageUI>(hub);
				Assert.Equal(2, rows.Count);
				Assert.False(rows[0].donateButton.gameObject.activeSelf);
				Assert.True(rows[1].donateButton.gameObject.activeSelf);

				for (int i = 0; i < 12; i++)
					hub.ClanMessageReceived(new SiegeMessage { id = (100 + i).ToString("D10"), InitiatingPlayer = "bram", MessageText = "line " + i, Timestamp = DateTime.UtcNow });
				game.Frames(10);
				hub.ScrollToBottom(true);
				Assert.Empty(Game.Rows<DonationRequestMessageUI>(hub));
				// The request reaches its cap while off screen. Scrolling back to the top and
				// running one frame shows that it is gone.
				hub.DonationSentMessageReceived(Update(request.id, 10));
				hub.scrollRect.content.anchoredPosition = Vector2.zero;
				game.Frames(1);
				Assert.DoesNotContain(Game.Rows<DonationRequestMessageUI>(hub), r => ((DonationRequestEntryData)r.data).Message.id == request.id);
			}
		}
	}
}
