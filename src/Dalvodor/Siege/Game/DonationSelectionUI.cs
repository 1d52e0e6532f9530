/*
 * Show stores the coordinator. OnRequestPress casts the int to CardId, sends the request and hides
 * at once, and the reply's Player later replaces pmc.player, so Show must come first.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>The choice of the card to ask the clan for.</summary>
	public class DonationSelectionUI : MonoBehaviour
	{
		private PlayerModelCoordinator pmc;

		public void Show(PlayerModelCoordinator coordinator)
		{
			pmc = coordinator;
			gameObject.SetActive(true);
		}

		public void OnRequestPress(int cardId)
		{
			new RequestDonationWebRequest().Send((CardId)cardId, delegate(Player player)
			{
				pmc.player = player;
			});
			gameObject.SetActive(false);
		}
	}
}
