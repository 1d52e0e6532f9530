/*
 * Posts one SiegeMessage to /clan/message; the callback takes a list of SiegeMessages.
 */
using System;
using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	public class ClanMessageWebRequest : SiegeWebRequest
	{
		public void Send(SiegeMessage message, Action<List<SiegeMessage>> onAnswer)
		{
			Post("/clan/message", message, onAnswer);
		}
	}
}
