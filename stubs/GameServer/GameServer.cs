// Stand-in for the game's server (not the real one): players, one clan and its feed kept in memory from a
// seed, answering the game's requests over HTTP on 127.0.0.1. Every request names its player in X-Player-Id.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dalvodor.Siege.GameServer
{
	public class Seed
	{
		public List<Player> players = new List<Player>();
		public Clan clan;
		/// <summary>Stored feed messages, oldest first.</summary>
		public List<SiegeMessage> messages = new List<SiegeMessage>();
	}

	public class GameServer
	{
		class Refusal : Exception
		{
			public readonly int status;

			public Refusal(int status)
			{
				this.status = status;
			}
		}

		readonly object gate = new object();
		readonly MetaRuleset rules;
		readonly Dictionary<string, Player> players;
		readonly Clan clan;
		/// <summary>The stored feed, oldest first.</summary>
		readonly List<SiegeMessage> history = new List<SiegeMessage>();
		/// <summary>Every stored message and every update, as sent.</summary>
		readonly List<SiegeMessage> log = new List<SiegeMessage>();
		readonly Dictionary<string, int> logCursors = new Dictionary<string, int>();
		readonly Dictionary<string, DateTime> lastHeard = new Dictionary<string, DateTime>();
		long idCounter = 9999999999;
		HttpListener listener;

		public GameServer(Seed seed)
		{
			rules = JsonConvert.DeserializeObject<MetaRuleset>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "MetaRuleset.json")));
			players = seed.players.ToDictionary(p => p.PublicProfileID);
			clan = seed.clan;
			foreach (SiegeMessage message in seed.messages)
			{
				message.id = NextId();
				TargetItself(message);
				history.Add(message);
			}
		}

		public void Start(int port)
		{
			listener = new HttpListener();
			listener.Prefixes.Add($"http://127.0.0.1:{port}/");
			listener.Start();
			Task.Run(Serve);
		}

		public void Stop()
		{
			listener.Close();
		}

		async Task Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await listener.GetContextAsync();
				}
				catch (Exception)
				{
					return;
				}
				Handle(context);
			}
		}

		void Handle(HttpListenerContext context)
		{
			string body = new StreamReader(context.Request.InputStream).ReadToEnd();
			HttpListenerResponse response = context.Response;
			try
			{
				object answer;
				lock (gate)
					answer = Answer(context.Request.Url.AbsolutePath, context.Request.Headers["X-Player-Id"], JObject.Parse(body));
				byte[] json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
				response.ContentType = "application/json";
				response.OutputStream.Write(json, 0, json.Length);
			}
			catch (Refusal refusal)
			{
				response.StatusCode = refusal.status;
			}
			response.Close();
		}

		object Answer(string path, string playerId, JObject body)
		{
			if (playerId == null || !players.TryGetValue(playerId, out Player player))
				throw new Refusal(403);
			DateTime now = DateTime.UtcNow;
			lastHeard[playerId] = now;
			switch (path)
			{
				case "/login":
					logCursors[playerId] = log.Count;
					return new LoginPayload { player = player, clan = clan.Members.ContainsKey(playerId) ? clan : null };
				case "/clan/info":
					if ((string)body["clanId"] != clan.id)
						throw new Refusal(404);
					return new ClanInfoPayload
					{
						clan = clan,
						members = clan.Members.Keys.Select(id => new PlayerProfile { PlayerProfileID = id, DisplayName = players[id].DisplayName, ClanJoinDate = players[id].ClanJoinDate }).ToList(),
						onlineCount = clan.Members.Keys.Count(id => lastHeard.TryGetValue(id, out DateTime heard) && now - heard < TimeSpan.FromMinutes(1))
					};
				case "/clan/message":
					return ClanMessage(player, body.ToObject<SiegeMessage>());
				case "/clan/poll":
					int from = logCursors.TryGetValue(playerId, out int cursor) ? cursor : log.Count;
					logCursors[playerId] = log.Count;
					return log.Skip(from).ToList();
				case "/clan/friendlybattle":
					return Store(player, new SiegeMessage { messageType = SiegeMessageType.FriendlyBattle, MessageHeader = "create", MessageText = body.ToObject<FriendlyBattleMessagePayload>().ChallengeText });
				case "/clan/chest/open":
					return OpenClanChest(player);
				case "/clan/donation/request":
					if (now < player.NextDonationRequestTime)
						throw new Refusal(409);
					Store(player, new SiegeMessage { messageType = SiegeMessageType.DonationRequest, RequestedCardId = body["RequestedCardId"].ToObject<CardId>(), TotalAllowed = 10 });
					player.NextDonationRequestTime = now.AddHours(8);
					return player;
				case "/clan/donation/donate":
					return Donate(player, (string)body["donationRequestID"]);
			}
			throw new Refusal(404);
		}

		/// <summary>
		/// A history request gets up to 20 stored messages older than its target (the newest 20 for none), newest
		/// first; a friendly battle's cancel takes its challenge out of the history; anything else is stored.
		/// </summary>
		List<SiegeMessage> ClanMessage(Player player, SiegeMessage message)
		{
			if (message.messageType == SiegeMessageType.LoadMoreChatHistory)
			{
				string target = message.targetSiegeMessageId;
				List<SiegeMessage> older = history.Where(m => string.IsNullOrEmpty(target) || string.CompareOrdinal(m.id, target) > 0)
					.OrderBy(m => m.id, StringComparer.Ordinal).Take(20).Select(Copy).ToList();
				older.ForEach(m => m.isHistoricalMessage = true);
				return older;
			}
			if (message.messageType == SiegeMessageType.FriendlyBattle && message.MessageHeader == "cancel")
			{
				history.RemoveAll(m => m.messageType == SiegeMessageType.FriendlyBattle && m.targetSiegeMessageId == message.targetSiegeMessageId);
				Fill(player, message);
				log.Add(message);
				return new List<SiegeMessage> { message };
			}
			return new List<SiegeMessage> { Store(player, message) };
		}

		Player OpenClanChest(Player player)
		{
			int slot = player.ChestSlots.IndexOf(null);
			bool allowed = clan.IsClanChestReady(rules.clanRuleset) && player.LastClanChestOpenPeriod < clan.ChestNextResetTime && player.ClanJoinDate < clan.ChestNextResetTime.AddDays(-7);
			if (!allowed || slot < 0)
				throw new Refusal(409);
			player.LastClanChestOpenPeriod = clan.ChestNextResetTime;
			player.ChestSlots[slot] = new ChestSlot { Rarity = ChestId.Clan };
			return player;
		}

		List<ProcessedAction> Donate(Player player, string requestId)
		{
			SiegeMessage request = history.Find(m => m.id == requestId && m.messageType == SiegeMessageType.DonationRequest);
			if (request == null || request.InitiatingPlayer == player.PublicProfileID || request.TotalDonated >= request.TotalAllowed)
				throw new Refusal(409);
			request.TotalDonated++;
			log.Add(Copy(request));
			return new List<ProcessedAction> { new ProcessedAction { donationRequestID = requestId, donationGoldReward = 10, donationXPReward = 1 } };
		}

		SiegeMessage Store(Player player, SiegeMessage message)
		{
			Fill(player, message);
			TargetItself(message);
			history.Add(message);
			log.Add(Copy(message));
			return message;
		}

		void Fill(Player player, SiegeMessage message)
		{
			message.id = NextId();
			message.Timestamp = DateTime.UtcNow;
			message.InitiatingPlayer = player.PublicProfileID;
			message.InitiatingPlayerName = player.DisplayName;
		}

		/// <summary>A friendly battle's challenge is its own target, which its cancel names.</summary>
		static void TargetItself(SiegeMessage message)
		{
			if (message.messageType == SiegeMessageType.FriendlyBattle && message.MessageHeader == "create")
				message.targetSiegeMessageId = message.id;
		}

		/// <summary>Ids count down, so that a newer message sorts lower.</summary>
		string NextId()
		{
			return (idCounter--).ToString("D10");
		}

		static SiegeMessage Copy(SiegeMessage message)
		{
			return JsonConvert.DeserializeObject<SiegeMessage>(JsonConvert.SerializeObject(message));
		}
	}
}
