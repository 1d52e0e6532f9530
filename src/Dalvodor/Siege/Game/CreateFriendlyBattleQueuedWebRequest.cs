using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	/// <summary>Posts a challenge (FriendlyBattleMessagePayload as JSON); its message comes back through the poll.</summary>
	public class CreateFriendlyBattleQueuedWebRequest : SiegeWebRequest
	{
		public void Send(string json)
		{
			Post<SiegeMessage>("/clan/friendlybattle", json, null);
		}
	}
}
