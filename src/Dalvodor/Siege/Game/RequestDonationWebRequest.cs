/*
 * Posts the requested card id, which Newtonsoft writes as an integer, and passes the returned
 * Player to onAnswer.
 */
using System;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	public class RequestDonationWebRequest : SiegeWebRequest
	{
		public void Send(CardId cardId, Action<Player> onAnswer)
		{
			Post("/clan/donation/request", new { RequestedCardId = cardId }, onAnswer);
		}
	}
}
