using System.Collections.Generic;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Marks a button that starts a battle; such buttons are off while the player waits for a friendly battle.
	/// </summary>
	public class FriendlyBattleButtonLimiter : MonoBehaviour
	{
		private static readonly List<FriendlyBattleButtonLimiter> limiters = new List<FriendlyBattleButtonLimiter>();

		void Awake()
		{
			limiters.Add(this);
		}

		void OnDestroy()
		{
			limiters.Remove(this);
		}

		public static void OnStartFriendlyBattleSearching()
		{
			ButtonLimiter.SetInteractable(limiters, false);
		}

		public static void OnStopFriendlyBattleSearching()
		{
			ButtonLimiter.SetInteractable(limiters, true);
		}
	}
}
