using System;
using System.Collections.Generic;

namespace Dalvodor.Siege.SharedDataDefinitions
{
	public class Player
	{
		public string PublicProfileID;
		public string DisplayName;
		public string ClanName;
		public DateTime ClanJoinDate;
		public DateTime LastClanChestOpenPeriod;
		public DateTime NextDonationRequestTime;
		public PlayerProgress PlayerProgress = new PlayerProgress();
		/// <summary>A null entry is an empty slot.</summary>
		public List<ChestSlot> ChestSlots = new List<ChestSlot>();
		/// <summary>How many challenge milestones the player has reached.</summary>
		public int ChallengeProgress;
		public List<int> CollectedChallengeMilestones = new List<int>();
	}

	public class PlayerProgress
	{
		public int Tier;
		public int VictoryPoints;
	}

	public class PlayerProfile
	{
		public string PlayerProfileID;
		public string DisplayName;
		public DateTime ClanJoinDate;
	}

	public class LoginPayload
	{
		public Player player;
		/// <summary>Null when the player has no clan.</summary>
		public Clan clan;
	}
}
