/*
 * Keeps one instance that shows a localized tutorial hint in a popup, looking up the term built
 * from the tutorial and action enum names.
 */
using Dalvodor.Siege.SharedDataDefinitions;
using I2.Loc;
using TMPro;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public class TutorialUI : MonoBehaviour
	{
		public enum TutorialAction
		{
			ChestUnlocked
		}

		public static TutorialUI instance;

		public GameObject hintPopup;

		public TextMeshProUGUI hintLabel;

		void Awake()
		{
			instance = this;
		}

		/// <summary>Shows the hint of the term {tutorial}_{action}.</summary>
		public void TriggerTutorialEvent(Tutorial tutorial, TutorialAction action)
		{
			// For example, TutorialFirstMetagame with ChestUnlocked looks up the term
			// TutorialFirstMetagame_ChestUnlocked.
			hintLabel.text = ScriptLocalization.Get($"{tutorial}_{action}");
			hintPopup.SetActive(true);
		}
	}
}
