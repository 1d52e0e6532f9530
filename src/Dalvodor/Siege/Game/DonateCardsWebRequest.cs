/*
 * Posts a donation for the request with that id; the callback takes a list of ProcessedActions.
 */
using System;
using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	public class DonateCardsWebRequest : SiegeWebRequest
	{
		public void Send(string donationRequestID, Action<List<ProcessedAction>> onAnswer)
		{
			Post("/clan/donation/donate", new { donationRequestID }, onAnswer);
		}
	}
}
