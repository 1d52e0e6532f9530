using System;
using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	/// <summary>Asks for the clan feed's messages and updates this player has not had yet, oldest first.</summary>
	public class ClanPollWebRequest : SiegeWebRequest
	{
		public void Send(Action<List<SiegeMessage>> onAnswer)
		{
			Post("/clan/poll", new object(), onAnswer);
		}
	}
}
