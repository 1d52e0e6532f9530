using System.Collections;
using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
	public class DonationRequestEntryData : VirtualEntryData
	{
		public SiegeMessage Message;

		/// <summary>The count animates up from previousDonationCount when the row is next set up.</summary>
		public bool AnimateIncrease;

		public Clan Clan;

		public int previousDonationCount;
	}

	/// <summary>A member's request for cards, with the count given so far and a donate button.</summary>
	public class DonationRequestMessageUI : VirtualListEntry
	{
		/// <summary>Off while a donation is on its way; rows set up meanwhile start with the button off.</summary>
		public static bool DonationButtonsActive = true;

		public Text nameLabel;

		public TextMeshProUGUI cardNameLabel;

		public Image cardImage;

		public TextMeshProUGUI countLabel;

		public Slider countSlider;

		public TextMeshProUGUI timeLabel;

		public Button donateButton;

		public GameObject rewardPopup;

		public TextMeshProUGUI rewardLabel;

		private DonationRequestEntryData Entry
		{
			get { return (DonationRequestEntryData)data; }
		}

		/// <summary>A row set up again for the request it shows keeps its reward and count animation running.</summary>
		public override void SetupItemData(VirtualEntryData data)
		{
			if (Entry == null || Entry.Message.id != ((DonationRequestEntryData)data).Message.id)
			{
				StopAllCoroutines();
				rewardPopup.SetActive(false);
			}
			base.SetupItemData(data);
			RefreshUI();
			UpdateTimeStamp();
			if (Entry.AnimateIncrease)
			{
				Entry.AnimateIncrease = false;
				StartCoroutine(AnimateCount(Entry.previousDonationCount, Entry.Message.TotalDonated));
			}
		}

		public void RefreshUI()
		{
			SiegeMessage message = Entry.Message;
			nameLabel.text = message.InitiatingPlayerName;
			cardNameLabel.text = ScriptLocalization.Get($"{message.RequestedCardId}_Name");
			cardImage.sprite = SpriteManager.instance.cardSprites[(int)message.RequestedCardId];
			ShowCount(message.TotalDonated);
			bool ownRequest = message.InitiatingPlayer == GameMaster.instance.pmc.player.PublicProfileID;
			donateButton.gameObject.SetActive(!ownRequest && Entry.enabled && message.TotalDonated < message.TotalAllowed);
			SetButtonInteractible(DonationButtonsActive);
		}

		private void ShowCount(int donated)
		{
			countLabel.text = $"{donated}/{Entry.Message.TotalAllowed}";
			countSlider.normalizedValue = (float)donated / Entry.Message.TotalAllowed;
		}

		private IEnumerator AnimateCount(int from, int to)
		{
			for (int count = from; count <= to; count++)
			{
				ShowCount(count);
				yield return new WaitForSeconds(0.1f);
			}
		}

		public void SetButtonInteractible(bool isInteractable)
		{
			donateButton.interactable = isInteractable;
		}

		public void UpdateTimeStamp()
		{
			timeLabel.text = UIStringUtils.TimeAgo(Entry.Message.Timestamp);
		}

		/// <summary>Shows the gold and experience a donation earned, for two seconds.</summary>
		public void AnimateReward(int gold, int xp)
		{
			rewardLabel.text = string.Format(ScriptLocalization.Get("DonationReward"), gold, xp);
			rewardPopup.SetActive(true);
			StartCoroutine(HideReward());
		}

		private IEnumerator HideReward()
		{
			yield return new WaitForSeconds(2f);
			rewardPopup.SetActive(false);
		}

		public void OnDonatePress()
		{
			ClanHubUI clanHub = GameMaster.instance.pmc.mainMenu.clanScreen.clanHub;
			clanHub.SetDonateButtonInteractability(false);
			new DonateCardsWebRequest().Send(Entry.Message.id, delegate(List<ProcessedAction> processedActions)
			{
				clanHub.AnimateDonationRewards(processedActions);
				clanHub.SetDonateButtonInteractability(true);
				clanHub.RefreshRemainingDonations();
			});
		}
	}
}
