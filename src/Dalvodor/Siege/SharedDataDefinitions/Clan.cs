using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalvodor.Siege.SharedDataDefinitions
{
	public enum ClanRank
	{
		Member,
		Moderator,
		Leader
	}

	public class Clan
	{
		public string id;
		public string Name;
		public int Score;
		public int Icon;
		public int Border;
		public int Background;
		public DateTime CreationDate;
		public DateTime ChestEndTime;
		public DateTime ChestNextResetTime;
		/// <summary>Shields given this period, by player id.</summary>
		public Dictionary<string, int> ClanChestProgress = new Dictionary<string, int>();
		public Dictionary<string, ClanRank> Members = new Dictionary<string, ClanRank>();

		/// <summary>
		/// The contribution period is over, the next reset has not come, and the shields given reached level 1.
		/// </summary>
		public bool IsClanChestReady(ClanRuleset ruleset)
		{
			DateTime now = DateTime.UtcNow;
			return now >= ChestEndTime && now < ChestNextResetTime && ruleset.GetClanChestLevel(ClanChestProgress.Sum(p => p.Value)) >= 1;
		}
	}

	public class ClanInfoPayload
	{
		public Clan clan;
		public List<PlayerProfile> members = new List<PlayerProfile>();
		public int onlineCount;
	}
}
