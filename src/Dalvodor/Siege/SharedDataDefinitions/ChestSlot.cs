using System;

namespace Dalvodor.Siege.SharedDataDefinitions
{
	public class ChestSlot
	{
		public ChestId Rarity;
		public bool IsUnlocking;
		public DateTime UnlockStartTime;

		/// <summary>The full unlock time while locked; while unlocking what is left, never below zero.</summary>
		public TimeSpan TimeToOpen(MetaRuleset ruleset, DateTime now)
		{
			TimeSpan full = TimeSpan.FromSeconds(ruleset.GetChestById(Rarity).UnlockSeconds);
			if (!IsUnlocking)
				return full;
			TimeSpan left = UnlockStartTime + full - now;
			return left > TimeSpan.Zero ? left : TimeSpan.Zero;
		}

		public bool IsUnlocked(MetaRuleset ruleset, Player player, DateTime now)
		{
			return IsUnlocking && TimeToOpen(ruleset, now) == TimeSpan.Zero;
		}

		/// <summary>The gem price in proportion to the time left, rounded up.</summary>
		public int GemsToOpen(MetaRuleset ruleset, Player player, DateTime now)
		{
			ChestRule rule = ruleset.GetChestById(Rarity);
			return (int)Math.Ceiling(rule.GemsToOpen * TimeToOpen(ruleset, now).TotalSeconds / rule.UnlockSeconds);
		}
	}
}
