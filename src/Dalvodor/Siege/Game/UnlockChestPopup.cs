using Dalvodor.Siege.SharedDataDefinitions;
using I2.Loc;
using TMPro;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>A chest's preview: title, level and art, with the unlock and gem buttons when asked.</summary>
	public class UnlockChestPopup : MonoBehaviour
	{
		public TextMeshProUGUI titleLabel;

		public TextMeshProUGUI levelLabel;

		public ChestUI chestUI;

		public GameObject unlockButton;

		public GameObject gemButton;

		/// <summary>The chest slot shown, or int.MaxValue for a chest that is not in a slot.</summary>
		public int slotIndex;

		public void Show(PlayerModelCoordinator pmc, string title, ChestId chestId, int tier, int slotIndex = int.MaxValue, bool showUnlockButton = false, bool showGemButton = false)
		{
			this.slotIndex = slotIndex;
			gameObject.SetActive(true);
			titleLabel.text = title;
			levelLabel.text = string.Format(ScriptLocalization.Get("Level"), tier + 1);
			chestUI = SpriteManager.instance.ReplaceChestUI(chestId, tier, chestUI);
			unlockButton.SetActive(showUnlockButton);
			gemButton.SetActive(showGemButton);
		}
	}
}
