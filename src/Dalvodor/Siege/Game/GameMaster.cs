using System;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// The game's start: loads the rules in Awake and logs the player in at Start.
	/// </summary>
	public class GameMaster : MonoBehaviour
	{
		public static GameMaster instance;

		public PlayerModelCoordinator pmc;

		/// <summary>The game server's address, such as http://127.0.0.1:5080; a setting of the scene.</summary>
		public string serverUrl;

		public string playerId;

		public MetaRuleset MetaRuleset { get; private set; }

		void Awake()
		{
			instance = this;
			MetaRuleset = JsonConvert.DeserializeObject<MetaRuleset>(Resources.Load<TextAsset>("MetaRuleset").text);
		}

		void Start()
		{
			pmc.Login(playerId);
		}

		public DateTime ClientTimeUTC()
		{
			return DateTime.UtcNow;
		}
	}
}
