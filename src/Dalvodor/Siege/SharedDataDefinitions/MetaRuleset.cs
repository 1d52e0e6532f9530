/*
 * Holds the shared game rules, read from JSON, and the enums they use. SpriteManager indexes its
 * card sprite and chest prefab arrays by the integer values of CardId and ChestId. The lookups
 * find a rule by its id or by its name.
 */
using System.Collections.Generic;

namespace Dalvodor.Siege.SharedDataDefinitions
{
	public enum CardId
	{
		None,
		UniversalCommon,
		UniversalUncommon,
		UniversalRare,
		UniversalTitan,
		UniversalHeroic,
		Archer,
		Knight,
		Giant
	}

	public enum CardRarity
	{
		Common,
		Uncommon,
		Rare,
		Titan,
		Heroic
	}

	public enum ChestId
	{
		Wooden,
		Silver,
		Gold,
		Clan
	}

	public enum Tutorial
	{
		TutorialFirstMetagame
	}

	public static class SharedConstants
	{
		/// <summary>
		/// True for the five ids from UniversalCommon through UniversalHeroic, so this depends on
		/// those five staying next to each other in the enum.
		/// </summary>
		public static bool IsUniversalCardId(CardId id)
		{
			return id >= CardId.UniversalCommon && id <= CardId.UniversalHeroic;
		}
	}

	public class PublicCard
	{
		public CardId CardId;
		/// <summary>
		/// Counts from zero: InfoPanel shows Level + 1.
		/// </summary>
		public int Level;
	}

	public class CardRule
	{
		public CardId CardId;
		public CardRarity Rarity;
	}

	public class ChestRule
	{
		public ChestId ChestId;
		public string ChestName;
		public int UnlockSeconds;
		public int GemsToOpen;
	}

	public class ChestAward
	{
		public ChestId ChestId;
		public int ChestTier;
		public bool UsePlayerTier;
	}

	public class OneTimeChallengeRewardRule
	{
		public int Milestone;
		public Dictionary<CardId, int> CardAward;
		public List<ChestAward> ChestAwards;
		public int GemAward;
		public int GoldAward;
		public int DustAward;
	}

	public class MetaRuleset
	{
		public ClanRuleset clanRuleset;
		public List<CardRule> cardRules = new List<CardRule>();
		public List<ChestRule> chestRules = new List<ChestRule>();
		public List<OneTimeChallengeRewardRule> challengeRewards = new List<OneTimeChallengeRewardRule>();

		public CardRule GetCardRule(CardId cardId)
		{
			// Returns null when no rule has this id.
			return cardRules.Find(r => r.CardId == cardId);
		}

		public ChestId GetChestIDByName(string chestName)
		{
			// For an unknown name, Find returns null and reading .ChestId throws.
			return chestRules.Find(r => r.ChestName == chestName).ChestId;
		}

		public ChestRule GetChestById(ChestId chestId)
		{
			// Returns null for an id with no rule, and ChestSlot.TimeToOpen then throws when it
			// reads UnlockSeconds.
			return chestRules.Find(r => r.ChestId == chestId);
		}
	}
}
