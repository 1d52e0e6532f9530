using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
	/// <summary>A finished battle's replay, which can be shared with the clan once.</summary>
	public class ClanReplayPopupUI : MonoBehaviour
	{
		public string matchGUID;

		public GameObject shareButton;

		public Image shareButtonImage;

		/// <summary>Sharing needs a clan and a replay the clan has not had yet.</summary>
		public void RefreshShareButtons()
		{
			PlayerModelCoordinator pmc = GameMaster.instance.pmc;
			shareButton.SetActive(pmc.playerClan != null && !pmc.mainMenu.clanScreen.clanHub.HasSharedReplay(matchGUID));
		}

		public void SetButtonGreyscale(bool isGreyscale)
		{
			shareButtonImage.material = isGreyscale ? SpriteManager.instance.grayscaleMat : null;
		}

		public void OnSharePress()
		{
			GameMaster.instance.pmc.SendClanMessage(new SiegeMessage { messageType = SiegeMessageType.Replay, ReplayID = matchGUID });
		}
	}
}
