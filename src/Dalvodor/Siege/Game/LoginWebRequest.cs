/*
 * Posts an empty JSON object to /login under the given id, which replaces the player id taken from
 * GameMaster.
 */
using System;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	public class LoginWebRequest : SiegeWebRequest
	{
		public void Send(string id, Action<LoginPayload> onAnswer)
		{
			playerId = id;
			Post("/login", new object(), onAnswer);
		}
	}
}
