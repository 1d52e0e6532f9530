using System.Collections;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// The main menu: its tier pages and their tab bar, the chest slots, and the screens it opens.
	/// </summary>
	public class MainMenu : MonoBehaviour
	{
		public PlayerProfileUI playerProfileUI;

		public ClanScreen clanScreen;

		public UnlockChestPopup unlockChestPopup;

		public InfoPanel infoPanel;

		public BattleScreen battleScreen;

		public ChestUnlockUI[] chestSlots;

		/// <summary>The page on show; page 3 is the clan.</summary>
		public int currentTierPage;

		/// <summary>The counts on the tab bar's pills, by page.</summary>
		public TextMeshProUGUI[] pillLabels;

		public Image[] pills;

		public TextMeshProUGUI floatingTextLabel;

		/// <summary>Swipes between the pages.</summary>
		public ScrollRect pageScroll;

		public RectTransform tabBar;

		private PlayerModelCoordinator pmc;

		private Coroutine floatingTextCoroutine;

		public void Initialize(PlayerModelCoordinator coordinator)
		{
			pmc = coordinator;
			ShowChestSlots(null);
			ChallengesUI.instance.challengeProgressUI.Show(pmc.player);
			if (pmc.playerClan != null)
			{
				clanScreen.clanHub.Show();
			}
		}

		/// <summary>Shows each slot's chest; a chest that was not there in previous arrives with its effects.</summary>
		public void ShowChestSlots(Player previous)
		{
			for (int i = 0; i < chestSlots.Length; i++)
			{
				ChestSlot slot = i < pmc.player.ChestSlots.Count ? pmc.player.ChestSlots[i] : null;
				bool wasEmpty = previous != null && (i >= previous.ChestSlots.Count || previous.ChestSlots[i] == null);
				chestSlots[i].Initialize(pmc, slot, i, wasEmpty && slot != null);
			}
		}

		public void ShowTierPage(int page)
		{
			currentTierPage = page;
			if (page == 3)
			{
				PlayerPrefs.SetInt("UnreadClanMessages", 0);
				pills[3].gameObject.SetActive(false);
			}
		}

		public void ShowFloatingText(string text)
		{
			ShowFloatingText(text, Color.white);
		}

		/// <summary>Shows the text for two seconds.</summary>
		public void ShowFloatingText(string text, Color color)
		{
			floatingTextLabel.text = text;
			floatingTextLabel.color = color;
			floatingTextLabel.gameObject.SetActive(true);
			StopCoroutine(floatingTextCoroutine);
			floatingTextCoroutine = StartCoroutine(HideFloatingText());
		}

		private IEnumerator HideFloatingText()
		{
			yield return new WaitForSeconds(2f);
			floatingTextLabel.gameObject.SetActive(false);
		}

		/// <summary>While locked the pages don't swipe and the tab bar sits at y = offset.</summary>
		public void SetScrollLock(bool locked, int offset)
		{
			pageScroll.enabled = !locked;
			tabBar.anchoredPosition = new Vector2(tabBar.anchoredPosition.x, locked ? offset : 0);
		}
	}
}
