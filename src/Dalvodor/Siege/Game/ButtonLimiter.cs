using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Marks a button that talks to the server; such buttons are turned off together while a server call runs.
	/// </summary>
	public class ButtonLimiter : MonoBehaviour
	{
		private static readonly List<ButtonLimiter> limiters = new List<ButtonLimiter>();

		void Awake()
		{
			limiters.Add(this);
		}

		void OnDestroy()
		{
			limiters.Remove(this);
		}

		public static void DisableServerButtons(string reason)
		{
			SetInteractable(limiters, false);
		}

		public static void EnableServerButtons()
		{
			SetInteractable(limiters, true);
		}

		internal static void SetInteractable<T>(List<T> buttons, bool interactable) where T : MonoBehaviour
		{
			foreach (T limiter in buttons)
			{
				Button button = limiter.GetComponent<Button>();
				if (button != null)
				{
					button.interactable = interactable;
				}
			}
		}
	}
}
