/*
 * Fills a clan's page from a ClanInfoPayload and keeps that payload, so the chest button opens the
 * chest of the clan shown. Show must run before OnClanChestPress, or the chest is shown with a
 * null payload.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
	/// <summary>A clan's page: name, score, members, and the way to its clan chest.</summary>
	public class ClanInfoUI : MonoBehaviour
	{
		public Text clanNameLabel;

		public TextMeshProUGUI clanScoreLabel;

		public TextMeshProUGUI membersLabel;

		public GameObject infoButtons;

		private ClanInfoPayload clanInfo;

		public void Show(ClanInfoPayload payload)
		{
			clanInfo = payload;
			gameObject.SetActive(true);
			clanNameLabel.text = payload.clan.Name;
			// "N0" adds group separators and no decimals; under an English culture, 12345 becomes
			// "12,345".
			clanScoreLabel.text = payload.clan.Score.ToString("N0");
			membersLabel.text = payload.members.Count.ToString("N0");
			ShowInfoButtons(true);
		}

		public void ShowInfoButtons(bool show)
		{
			infoButtons.SetActive(show);
		}

		public void OnClanChestPress()
		{
			ShowInfoButtons(false);
			PlayerModelCoordinator pmc = GameMaster.instance.pmc;
			pmc.mainMenu.clanScreen.clanChest.Show(pmc, clanInfo);
		}
	}
}
