using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
	/// <summary>A player's profile, with the clan management buttons for leaders and moderators.</summary>
	public class PlayerProfileUI : MonoBehaviour
	{
		public Text nameLabel;

		public GameObject clanButtons;

		public void Show(PlayerProfile profile)
		{
			gameObject.SetActive(true);
			nameLabel.text = profile.DisplayName;
			clanButtons.SetActive(false);
		}

		public void ShowClanButtons(PlayerModelCoordinator pmc)
		{
			clanButtons.SetActive(true);
		}
	}
}
