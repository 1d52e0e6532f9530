/*
 * Asks /clan/info about one clan id; onAnswer takes a ClanInfoPayload.
 */
using System;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	public class ClanInfoWebRequest : SiegeWebRequest
	{
		public void Send(string clanId, Action<ClanInfoPayload> onAnswer)
		{
			Post("/clan/info", new { clanId }, onAnswer);
		}
	}
}
