using System;

namespace Dalvodor.Siege.SharedDataDefinitions
{
	public enum SiegeMessageType
	{
		Chat,
		ClanActivity,
		Replay,
		DonationRequest,
		FriendlyBattle,
		LoadMoreChatHistory
	}

	/// <summary>
	/// A clan feed message. Ids sort backwards in time: a newer message has a smaller id under string.Compare.
	/// </summary>
	public class SiegeMessage
	{
		public string id;
		public SiegeMessageType messageType;
		public string targetSiegeMessageId;
		public string InitiatingPlayer;
		public string InitiatingPlayerName;
		public string MessageHeader;
		public string MessageText;
		public DateTime Timestamp;
		public bool isHistoricalMessage;
		public string ReplayID;
		public CardId RequestedCardId;
		public int TotalDonated;
		public int TotalAllowed;
	}

	public class ProcessedAction
	{
		public string donationRequestID;
		public int donationGoldReward;
		public int donationXPReward;
	}

	public class FriendlyBattleMessagePayload
	{
		public int InitiatorVictoryPoints;
		public int InitiatorTier;
		public string ChallengeText;
	}
}
