/*
 * Opens the panel for one card and fills its localized name, its level, its sprite and whether the
 * upgrade button shows.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
	/// <summary>A card's details.</summary>
	public class InfoPanel : MonoBehaviour
	{
		public TextMeshProUGUI nameLabel;

		public TextMeshProUGUI levelLabel;

		public Image cardImage;

		public GameObject upgradeButton;

		public void InitializeCardUI(PublicCard card, bool showUpgradeButton)
		{
			gameObject.SetActive(true);
			nameLabel.text = ScriptLocalization.Get($"{card.CardId}_Name");
			// Level counts from zero, so a card with Level 2 shows as level 3.
			levelLabel.text = string.Format(ScriptLocalization.Get("Level"), card.Level + 1);
			// cardSprites is indexed by the CardId's integer value, so its order must follow the
			// enum, starting with None at 0.
			cardImage.sprite = SpriteManager.instance.cardSprites[(int)card.CardId];
			upgradeButton.SetActive(showUpgradeButton);
		}
	}
}
