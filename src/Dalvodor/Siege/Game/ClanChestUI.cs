/*
 * Drives the clan chest panel, made of a header with shield progress, chest level and
 * collect-or-wait styling, and a scrolling list of members ranked by shields donated. Show and
 * RefreshInfo store the payload and rebuild both parts, but RefreshUI only changes the header for
 * the player's own clan. A coroutine started in OnEnable rewrites the countdown label every
 * second. It calls RefreshUI when the clan moves between a running chest period and the wait for
 * the next reset, tracked by chestCurrent. OnClanBannerPress either sends the open request or
 * shows a preview of the next chest level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
	public class ClanChestUI : VirtualListScroller
	{
		public ClanInfoUI clanInfoUI;

		public Slider currentShieldSlider;
		public Image sliderBackground;
		public Image buttonBackground;
		public TextMeshProUGUI currentShieldProgress;
		public TextMeshProUGUI totalShieldProgress;
		public TextMeshProUGUI currentChestLevel;
		public TextMeshProUGUI headerLabel;
		public TextMeshProUGUI countdownLabel;
		public GameObject infoIcon;
		public Color collectColor;
		public Color inProgressColor;
		public Sprite collectSprite;
		public Sprite inProgressSprite;

		ClanInfoPayload clanInfo;
		PlayerModelCoordinator pmc;
		/// <summary>
		/// True when the last countdown tick fell inside the chest period; it starts false, so the
		/// first tick inside a period refreshes the header.
		/// </summary>
		bool chestCurrent;

		void OnEnable()
		{
			// Show activates the object, which starts this loop; OnDisable stops it again.
			StartCoroutine(DoCountdownUpdate());
		}

		void OnDisable()
		{
			StopAllCoroutines();
		}

		public void Show(PlayerModelCoordinator pmc, ClanInfoPayload clanInfoPayload)
		{
			this.pmc = pmc;

			gameObject.SetActive(true);
			clanInfo = clanInfoPayload;
			RefreshUI();
			RefreshMemberList();
		}

		public void RefreshInfo(ClanInfoPayload clanInfoPayload)
		{
			clanInfo = clanInfoPayload;
			RefreshUI();
			RefreshMemberList();
		}

		public void RefreshUI()
		{
			// With no player clan, the ids cannot match and the header is left unchanged.
			if (pmc != null && clanInfo != null && clanInfo.clan.id == pmc.playerClan?.id)
			{
				var ruleset = GameMaster.instance.MetaRuleset.clanRuleset;
				int totalShieldsDonated = clanInfo.clan.ClanChestProgress.Sum(p => p.Value);
				int clanLevel = ruleset.GetClanChestLevel(totalShieldsDonated);

				// Collecting needs three things: the chest is ready, the player has not opened it
				// this period, and the player joined more than 7 days before the next reset.
				// OnClanBannerPress and DoCountdownUpdate check the same three conditions.
				bool chestReady = clanInfo.clan.IsClanChestReady(ruleset) && pmc.player.LastClanChestOpenPeriod < pmc.playerClan.ChestNextResetTime &&
				                  pmc.player.ClanJoinDate < pmc.playerClan.ChestNextResetTime.AddDays(-7);

				// The last level has no next threshold, so it shows max/max with a full slider.
				// For example, with 5 progress entries, level 4 shows this.
				if (clanLevel == ruleset.clanChestProgress.Length - 1)
				{
					string maxString = ruleset.clanChestProgress[ruleset.clanChestProgress.Length - 1].ToString("N0");
					currentShieldProgress.text = string.Format("{0}/{1}", maxString, maxString);
					currentShieldSlider.normalizedValue = 1;
				}
				else
				{
					currentShieldProgress.text = string.Format("{0}/{1}", ruleset.GetCurrentLevelShieldProgress(totalShieldsDonated).ToString("N0"), ruleset.GetCurrentLevelShieldMax(totalShieldsDonated).ToString("N0"));
					// The float cast avoids integer division; 30 of 120 gives 0.25 rather than 0.
					currentShieldSlider.normalizedValue = (float) ruleset.GetCurrentLevelShieldProgress(totalShieldsDonated) / ruleset.GetCurrentLevelShieldMax(totalShieldsDonated);
				}

				buttonBackground.sprite = chestReady ? collectSprite : inProgressSprite;
				sliderBackground.color = chestReady ? collectColor : inProgressColor;
				countdownLabel.color = chestReady ? Color.white : collectColor;
				infoIcon.SetActive(!chestReady);

				if (clanInfo.clan.ChestEndTime > GameMaster.instance.ClientTimeUTC())
					headerLabel.text = ScriptLocalization.Get("PreviousResults");
				else
					headerLabel.text = ScriptLocalization.Get("PreviousResults");

				totalShieldProgress.text = string.Format(ScriptLocalization.Get("TotalShieldProgress"), totalShieldsDonated);
				currentChestLevel.text = string.Format("{0}/{1}", ruleset.GetClanChestDisplayLevel(totalShieldsDonated).ToString("N0"), ruleset.clanChestProgress.Length.ToString("N0"));
			}
		}

		public void RefreshMemberList()
		{
			ClearContents();
			var members = clanInfo.members.ToArray();
			// Members without a progress entry get -1 and sort below anyone who donated 0;
			// OrderByDescending is stable, so ties keep payload order.
			var orderedMembers = members.OrderByDescending(m =>
			{
				if (!clanInfo.clan.ClanChestProgress.ContainsKey(m.PlayerProfileID))
					return -1;
				return clanInfo.clan.ClanChestProgress[m.PlayerProfileID];
			});

			List<VirtualEntryData> data =  new List<VirtualEntryData>();
			// Positions shown in the list start at 1.
			int index = 1;
			foreach (var m in orderedMembers)
			{
				var entry = new ClanChestProgressEntry()
				{
					Rank = clanInfo.clan.Members[m.PlayerProfileID],
					Member = m,
					ClanInfo = clanInfo,
					Pmc = pmc,
					Index = index,
					EntryHeight = defaultEntryHeight
				};
				data.Add(entry);
				index++;
			}
			Initialize(data);
		}

		public void Hide()
		{
			ClearContents();
			gameObject.SetActive(false);
			if (pmc != null)
			{
				// Leaving this panel brings back the clan info screen's buttons.
				pmc.mainMenu.clanScreen.clanInfo.ShowInfoButtons(true);
			}
		}

		public void OnClanInfoPress()
		{
			Hide();
		}

		public void OnClanBannerPress()
		{
			// This uses GameMaster's coordinator, not the one stored by Show.
			var pmc = GameMaster.instance.pmc;
			if (pmc.playerClan.IsClanChestReady(GameMaster.instance.MetaRuleset.clanRuleset) &&
			    pmc.player.LastClanChestOpenPeriod < pmc.playerClan.ChestNextResetTime)
			{
				if (pmc.player.ClanJoinDate < pmc.playerClan.ChestNextResetTime.AddDays(-7))
				{
					// Only an eligible player sends the open request; everyone else falls through
					// to the preview popup.
					new OpenClanChestWebRequest().Send();
					return;
				}
			}

			var clan = GameMaster.instance.pmc.playerClan;
			var ruleset = GameMaster.instance.MetaRuleset.clanRuleset;
			int totalShieldsDonated = clan.ClanChestProgress.Sum(p => p.Value);
			int clanLevel = ruleset.GetClanChestLevel(totalShieldsDonated);
			// The next level is clamped to the last index; for example, with 5 entries and level
			// 4, it stays 4.
			int nextLevel = Math.Min(clanLevel + 1, ruleset.clanChestProgress.Length - 1);

			pmc.mainMenu.unlockChestPopup.Show(pmc, ScriptLocalization.Get("ClanChest"), GameMaster.instance.MetaRuleset.GetChestIDByName("Clan"),
				nextLevel, int.MaxValue, false);
		}

		IEnumerator DoCountdownUpdate()
		{
			while (true)
			{
				// Stops the loop for good once the player or the clan is gone; it resumes only when
				// OnEnable starts it again.
				if (GameMaster.instance == null || GameMaster.instance.pmc == null || GameMaster.instance.pmc.player == null || GameMaster.instance.pmc.playerClan == null)
					break;

				var pmc = GameMaster.instance.pmc;
				var now = GameMaster.instance.ClientTimeUTC();
				if (pmc.playerClan.IsClanChestReady(GameMaster.instance.MetaRuleset.clanRuleset) &&
				    pmc.player.LastClanChestOpenPeriod < pmc.playerClan.ChestNextResetTime)
				{
					// While the chest can be collected, the label reads OpenNow and the period
					// countdown is skipped.
					if (pmc.player.ClanJoinDate < pmc.playerClan.ChestNextResetTime.AddDays(-7))
					{
						countdownLabel.text = ScriptLocalization.Get("OpenNow");
						yield return new WaitForSeconds(1.0f);
						continue;
					}
				}

				TimeSpan nextChestIn;
				// Before ChestEndTime the label counts down to the period's end; after it, to the
				// next reset.
				if (now < pmc.playerClan.ChestEndTime)
				{
					nextChestIn = pmc.playerClan.ChestEndTime - now;
					if (chestCurrent == false)
					{
						RefreshUI();
					}
					chestCurrent = true;
					countdownLabel.text = string.Format(ScriptLocalization.Get("EndsIn"), UIStringUtils.TimeStringForSeconds(nextChestIn, true, true));
				}
				else
				{
					nextChestIn = pmc.playerClan.ChestNextResetTime - now;
					if (chestCurrent)
					{
						RefreshUI();
					}
					chestCurrent = false;
					countdownLabel.text = string.Format(ScriptLocalization.Get("StartsIn"), UIStringUtils.TimeStringForSeconds(nextChestIn, true, true));
				}


				yield return new WaitForSeconds(1.0f);
			}
		}
	}
}
