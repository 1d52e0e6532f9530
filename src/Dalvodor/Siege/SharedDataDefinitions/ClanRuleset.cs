namespace Dalvodor.Siege.SharedDataDefinitions
{
	public class ClanRuleset
	{
		/// <summary>Cumulative shield thresholds of the chest levels; the first is 0.</summary>
		public int[] clanChestProgress;
		/// <summary>Hours after a clan change before cards can be requested.</summary>
		public double ClanChangeDonationCooldown;

		public int GetClanChestLevel(int shields)
		{
			int level = 0;
			for (int i = 0; i < clanChestProgress.Length; i++)
			{
				if (clanChestProgress[i] <= shields)
					level = i;
			}
			return level;
		}

		public int GetCurrentLevelShieldProgress(int shields)
		{
			return shields - clanChestProgress[GetClanChestLevel(shields)];
		}

		public int GetCurrentLevelShieldMax(int shields)
		{
			int level = GetClanChestLevel(shields);
			return clanChestProgress[level + 1] - clanChestProgress[level];
		}

		public int GetClanChestDisplayLevel(int shields)
		{
			return GetClanChestLevel(shields) + 1;
		}
	}
}
