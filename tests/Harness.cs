/*
 * Runs the example's scene against an in-process game server on a free loopback port. Tests use it
 * to step frames by hand, post requests as other players and read what the UI shows. Game owns the
 * server, the scene and the static engine loop for one test. It resets that loop when built and
 * again when disposed, so only one Game should be alive at a time. Seeds supplies the default
 * world, and the scene is built for the player with id ada.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Dalvodor.Siege.Example;
using Dalvodor.Siege.GameServer;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dalvodor.Siege.Tests
{
	/// <summary>The example's scene against the server stand-in on a free loopback port.</summary>
	public sealed class Game : IDisposable
	{
		public readonly Seed seed;
		public readonly GameServer.GameServer server;
		public readonly Scene scene;
		readonly string url;
		static readonly HttpClient client = new HttpClient();

		public Game(Seed seed = null, bool login = true, float timestampRefreshRate = 60f)
		{
			EngineLoop.Reset();
			this.seed = seed ?? Seeds.Clan();
			// Binding to port zero lets the system pick a free port. The listener is stopped at
			// once so the server can take that port, and the url keeps its number.
			var socket = new TcpListener(IPAddress.Loopback, 0);
			socket.Start();
			url = "http://127.0.0.1:" + ((IPEndPoint)socket.LocalEndpoint).Port;
			socket.Stop();
			server = new GameServer.GameServer(this.seed);
			server.Start(new Uri(url).Port);
			scene = SceneBuilder.Build(url, "ada");
			scene.clanHub.timestampRefreshRate = timestampRefreshRate;
			scene.root.SetActive(true);
			// By default the constructor returns only after the hub reports it is ready for new
			// messages, so tests start from a loaded feed.
			if (login)
				Until(() => scene.clanHub.readyForNewMessages);
		}

		public Player Player(string id)
		{
			// Returns null when no seeded player has that id.
			return seed.players.Find(p => p.PublicProfileID == id);
		}

		/// <summary>Runs frames until the condition holds; fails after five real seconds.</summary>
		public void Until(Func<bool> condition)
		{
			DateTime end = DateTime.UtcNow.AddSeconds(5);
			// The condition is checked before each frame, so a condition that already holds runs
			// no frame. The short sleep gives the server's replies time to arrive between frames.
			while (!condition())
			{
				Assert.True(DateTime.UtcNow < end, "timed out");
				Frames(1);
				Thread.Sleep(2);
			}
		}

		public void Frames(int count)
		{
			// Each frame advances the loop by a fixed thirtieth of a second, whatever real time
			// passes.
			for (int i = 0; i < count; i++)
				EngineLoop.Tick(1f / 30f);
		}

		/// <summary>Sends a request to the server as another player would.</summary>
		public string Post(string playerId, string path, object body)
		{
			// The body goes as JSON and the caller's id as a header. A non-success status fails
			// the test with the path and status, and the reply is read synchronously.
			var request = new HttpRequestMessage(HttpMethod.Post, url + path) { Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8) };
			request.Headers.Add("X-Player-Id", playerId);
			HttpResponseMessage response = client.Send(request);
			Assert.True(response.IsSuccessStatusCode, path + " " + response.StatusCode);
			return response.Content.ReadAsStringAsync().Result;
		}

		public GameObject Find(string path)
		{
			return SceneBuilder.Find(scene.root, path);
		}

		public string Text(string path)
		{
			GameObject found = Find(path);
			// Uses the legacy UI text if present, else the TextMeshPro text.
			return found.GetComponent<UnityEngine.UI.Text>()?.text ?? found.GetComponent<TMPro.TextMeshProUGUI>().text;
		}

		/// <summary>The list's rows on show, top to bottom.</summary>
		public static List<T> Rows<T>(Dalvodor.Siege.Game.VirtualListScroller list) where T : UnityEngine.Component
		{
			Transform content = list.scrollRect.content;
			var rows = new List<T>();
			for (int i = 0; i < content.childCount; i++)
			{
				T row = content.GetChild(i).GetComponent<T>();
				if (row != null && row.gameObject.activeSelf)
					rows.Add(row);
			}
			// A higher anchored y sits higher on screen, so descending y gives top-to-bottom
			// order.
			return rows.OrderByDescending(r => r.transform.anchoredPosition.y).ToList();
		}

		public void Dispose()
		{
			server.Stop();
			EngineLoop.Reset();
		}
	}

	/// <summary>The tests' own data: three players of one clan, in a running chest period, and a short feed.</summary>
	static class Seeds
	{
		public static Seed Clan()
		{
			DateTime now = DateTime.UtcNow;
			// Ada leads, Bram moderates and Cleo joined a day ago. The chest period ends in a day
			// and resets in three. The feed runs oldest first, with one message of each type.
			return new Seed
			{
				players = new List<Player>
				{
					NewPlayer("ada", "Ada", now.AddDays(-30)),
					NewPlayer("bram", "Bram", now.AddDays(-20)),
					NewPlayer("cleo", "Cleo", now.AddDays(-1))
				},
				clan = new Clan
				{
					id = "clan-1", Name = "Iron Wolves", Score = 1250, Icon = 1, Border = 2, Background = 1,
					CreationDate = now.AddDays(-60), ChestEndTime = now.AddDays(1), ChestNextResetTime = now.AddDays(3),
					ClanChestProgress = new Dictionary<string, int> { { "ada", 120 }, { "bram", 80 } },
					Members = new Dictionary<string, ClanRank> { { "ada", ClanRank.Leader }, { "bram", ClanRank.Moderator }, { "cleo", ClanRank.Member } }
				},
				messages = new List<SiegeMessage>
				{
					new SiegeMessage { messageType = SiegeMessageType.ClanActivity, MessageText = "Cleo joined the clan", Timestamp = now.AddHours(-5) },
					Message("bram", SiegeMessageType.Chat, "Welcome, Cleo!", now.AddHours(-4)),
					new SiegeMessage { messageType = SiegeMessageType.Replay, InitiatingPlayer = "cleo", InitiatingPlayerName = "Cleo", ReplayID = "match-1", Timestamp = now.AddHours(-3) },
					new SiegeMessage { messageType = SiegeMessageType.DonationRequest, InitiatingPlayer = "bram", InitiatingPlayerName = "Bram", RequestedCardId = CardId.Knight, TotalDonated = 3, TotalAllowed = 10, Timestamp = now.AddHours(-2) }
				}
			};
		}

		public static Player NewPlayer(string id, string name, DateTime joined)
		{
			return new Player { PublicProfileID = id, DisplayName = name, ClanName = "Iron Wolves", ClanJoinDate = joined, ChestSlots = new List<ChestSlot> { null, null, null, null } };
		}

		public static SiegeMessage Message(string player, SiegeMessageType type, string text, DateTime time)
		{
			// The display name is the id with its first letter raised, so bram becomes Bram.
			return new SiegeMessage { messageType = type, InitiatingPlayer = player, InitiatingPlayerName = char.ToUpper(player[0]) + player.Substring(1), MessageText = text, Timestamp = time };
		}
	}
}
