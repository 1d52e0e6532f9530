/*
 * Shows a one-time challenge reward on a progress divider, plus a popup that describes that
 * reward. Initialize stores the reward and its state, then picks the divider icon from the first
 * award kind that is present, checked in a fixed order: cards, chests, gems, gold, dust. An Earned
 * reward glows, plays its effect and opens the popup right away. OnRewardPress fills and animates
 * the popup using the same order, and LateUpdate closes it on a later mouse release or touch end.
 * OnPopupPress opens card or chest detail panels for rewards that are not Earned.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;
using TMPro;
using DG.Tweening;
using I2.Loc;

using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Handles the milestone divider reward visual behavior.
	/// </summary>
	public class ChallengeProgressDivider : MonoBehaviour {
		/// <summary>
		/// Hidden hides the reward container, Collected shows a check icon, and Earned adds a glow
		/// and opens the popup during Initialize.
		/// </summary>
		public enum RewardState {
			Hidden,
			Unearned,
			Earned,
			Collected
		}

		public GameObject dividerIcon;
		public GameObject dividerOneTimeContainer;

		public GameObject rewardDisplayPopup;
		public RectTransform rewardDisplayRect;
		public GameObject rewardArtContainer;
		public GameObject glow;
		public ParticleSystem earnRewardEffect;

		public Image dividerRewardIcon;
		public Image rewardDisplayIcon;
		public ChestUI rewardChestPopup;

		public TextMeshProUGUI rewardAmountLabel;
		public TextMeshProUGUI chestAmountLabel;
		public TextMeshProUGUI collectLabel;
		public TextMeshProUGUI nameLabel;

		OneTimeChallengeRewardRule oneTimeReward;
		bool isUnlockable;

		/// <summary>
		/// Static, so once set it applies to every divider initialized afterwards, which then
		/// disables the Canvas on its reward container.
		/// </summary>
		public static bool DisableRendering;

		/// <summary>
		/// Set by OnRewardPress and cleared at the end of each LateUpdate, so the release that
		/// opened the popup is not taken as a close. Starting true also skips the first frame.
		/// </summary>
		bool popupEnabledTrigger = true;

		public RewardState rewardState {
			get; set;
		}

		public void LateUpdate() {
			// Closes the popup only when it is open and was not opened during this frame.
			if (rewardDisplayPopup.activeInHierarchy && !popupEnabledTrigger) {
				if (Input.GetMouseButtonUp(0) ||
					(Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Ended)) {
					ChallengesUI.instance.challengeProgressUI.rewardPopupVisible = false;
					rewardDisplayPopup.SetActive(false);
				}
			}
			popupEnabledTrigger = false;
		}

		/// <summary>
		/// Must run before OnRewardPress or OnPopupPress, since both read the reward stored here.
		/// </summary>
		public void Initialize(bool showDivider, OneTimeChallengeRewardRule oneTimeReward, int popupOffset, RewardState rewardState) {
			this.oneTimeReward = oneTimeReward;
			this.rewardState = rewardState;

			dividerIcon.SetActive(showDivider);

			// Hides the reward visuals for a Hidden state or a missing reward; the
			// DisableRendering check at the end still runs.
			if(rewardState == RewardState.Hidden || oneTimeReward == null)
			{
				dividerOneTimeContainer.SetActive(false);
				glow.SetActive(false);
			}
			else
			{
				dividerOneTimeContainer.SetActive(true);

				//Set popup position
				var rect = rewardDisplayPopup.GetComponent<RectTransform>();
				// Shifts the popup 24 units per offset step and keeps its y, so an offset of 3
				// puts it at x = 72.
				rect.anchoredPosition = new Vector2(24 * popupOffset, rect.anchoredPosition.y);

				//Set divider icon
				dividerRewardIcon.color = Color.white;

				if (rewardState == RewardState.Collected) {
					dividerRewardIcon.sprite = SpriteManager.instance.checkIcon;
					glow.SetActive(false);
				}
				else {
					// Only the first pair enumerated from CardAward decides the icon; any other
					// cards are ignored here.
					if (oneTimeReward.CardAward != null && oneTimeReward.CardAward.Count > 0) {
						var cardId = CardId.None;
						foreach (var kvp in oneTimeReward.CardAward) {
							cardId = kvp.Key;
							break;
						}
						// The rule is fetched for every card, but only the non-universal branch
						// uses it, to index the rarity tint by the rarity's integer value.
						var rule = GameMaster.instance.MetaRuleset.GetCardRule(cardId);

						// Universal ids get their own sprite, and a universal id with no case
						// below leaves the sprite as it was.
						if (SharedConstants.IsUniversalCardId(cardId)) {
							dividerRewardIcon.color = Color.white;
							switch (cardId) {
								case CardId.UniversalCommon:
									dividerRewardIcon.sprite = SpriteManager.instance.universalCommon;
									break;
								case CardId.UniversalUncommon:
									dividerRewardIcon.sprite = SpriteManager.instance.universalUncommon;
									break;
								case CardId.UniversalRare:
									dividerRewardIcon.sprite = SpriteManager.instance.universalRare;
									break;
								case CardId.UniversalTitan:
									dividerRewardIcon.sprite = SpriteManager.instance.universalTitan;
									break;
								case CardId.UniversalHeroic:
									dividerRewardIcon.sprite = SpriteManager.instance.universalHeroic;
									break;
							}
						}
						else {
							dividerRewardIcon.sprite = SpriteManager.instance.cardIcon;
							dividerRewardIcon.color = SpriteManager.instance.cardRarityColor[(int)rule.Rarity];
						}
					}
					else if (oneTimeReward.ChestAwards != null && oneTimeReward.ChestAwards.Count > 0) {
						dividerRewardIcon.sprite = SpriteManager.instance.chestIcon;
					}
					else if (oneTimeReward.GemAward > 0) {
						dividerRewardIcon.sprite = SpriteManager.instance.gemIcon;
					}
					else if (oneTimeReward.GoldAward > 0) {
						dividerRewardIcon.sprite = SpriteManager.instance.goldIcon;
					}
					else if (oneTimeReward.DustAward > 0) {
						dividerRewardIcon.sprite = SpriteManager.instance.dustIcon;
					}

					// Earned rewards open the popup immediately instead of waiting for a press.
					if (rewardState == RewardState.Earned) {
						glow.SetActive(true);
						earnRewardEffect.Play();

						//Show the reward
						OnRewardPress();
					}
					else {
						glow.SetActive(false);
					}
				}
			}

			if (DisableRendering) {
				dividerOneTimeContainer.GetComponent<Canvas>().enabled = false;
			}
		}

		/// <summary>
		/// Hides the chest and the icon first, so only the branch that matches the reward kind
		/// shows its art again. If no award matches, the popup opens with both hidden and the
		/// labels keep their earlier text. oneTimeReward is read without a null check, so
		/// Initialize must have stored a reward.
		/// </summary>
		public void OnRewardPress() {
			rewardChestPopup.gameObject.SetActive(false);
			rewardDisplayIcon.gameObject.SetActive(false);

			if (oneTimeReward.CardAward != null && oneTimeReward.CardAward.Count > 0) {
				var cardId = CardId.None;
				foreach (var kvp in oneTimeReward.CardAward) {
					cardId = kvp.Key;
					break;
				}

				if (SharedConstants.IsUniversalCardId(cardId)) {
					switch (cardId) {
						case CardId.UniversalCommon:
							rewardDisplayIcon.sprite = SpriteManager.instance.universalCommon;
							break;
						case CardId.UniversalUncommon:
							rewardDisplayIcon.sprite = SpriteManager.instance.universalUncommon;
							break;
						case CardId.UniversalRare:
							rewardDisplayIcon.sprite = SpriteManager.instance.universalRare;
							break;
						case CardId.UniversalTitan:
							rewardDisplayIcon.sprite = SpriteManager.instance.universalTitan;
							break;
						case CardId.UniversalHeroic:
							rewardDisplayIcon.sprite = SpriteManager.instance.universalHeroic;
							break;
					}
					//Display rarity version of name
					nameLabel.text = ScriptLocalization.Get($"{cardId}_NameRarity");
				}
				else {
					rewardDisplayIcon.sprite = SpriteManager.instance.cardSprites[(int)cardId];
					nameLabel.text = ScriptLocalization.Get($"{cardId}_Name");
				}
				rewardDisplayIcon.gameObject.SetActive(true);

				// N0 adds group separators and no decimals, so 1500 shows as "x1,500" under a
				// culture that uses commas.
				rewardAmountLabel.text = $"x{oneTimeReward.CardAward[cardId].ToString("N0")}";
				rewardArtContainer.SetActive(true);
			}
			else if (oneTimeReward.ChestAwards != null && oneTimeReward.ChestAwards.Count > 0) {
				// The returned chest UI replaces the stored reference, and only the first chest
				// entry's id is shown. The parent is activated because the chest object itself was
				// deactivated above.
				rewardChestPopup = SpriteManager.instance.ReplaceChestUI(oneTimeReward.ChestAwards[0].ChestId, 0,
					rewardChestPopup);
				rewardChestPopup.transform.parent.gameObject.SetActive(true);

				rewardArtContainer.SetActive(false);
				// Shows a count only when there is more than one chest entry; for example, three
				// entries give "x3".
				chestAmountLabel.text = oneTimeReward.ChestAwards.Count > 1 ? $"x{oneTimeReward.ChestAwards.Count}" : string.Empty;
				nameLabel.text = ScriptLocalization.Get($"{oneTimeReward.ChestAwards[0].ChestId}_Name");
			}
			else if (oneTimeReward.GemAward > 0) {
				rewardDisplayIcon.sprite = SpriteManager.instance.gemCardSprite;
				rewardAmountLabel.text = $"x{oneTimeReward.GemAward.ToString("N0")}";
				rewardDisplayIcon.gameObject.SetActive(true);
				rewardArtContainer.SetActive(true);
				nameLabel.text = ScriptLocalization.Get("Gems");
			}
			else if (oneTimeReward.GoldAward > 0) {
				rewardDisplayIcon.sprite = SpriteManager.instance.goldCardSprite;
				rewardAmountLabel.text = $"x{oneTimeReward.GoldAward.ToString("N0")}";
				rewardDisplayIcon.gameObject.SetActive(true);
				rewardArtContainer.SetActive(true);
				nameLabel.text = ScriptLocalization.Get("Gold");
			}
			else if (oneTimeReward.DustAward > 0) {
				rewardDisplayIcon.sprite = SpriteManager.instance.dustCardSprite;
				rewardAmountLabel.text = $"x{oneTimeReward.DustAward.ToString("N0")}";
				rewardDisplayIcon.gameObject.SetActive(true);
				rewardArtContainer.SetActive(true);
				nameLabel.text = ScriptLocalization.Get("Dust");
			}

			// The collect label appears only while the reward is Earned.
			collectLabel.gameObject.SetActive(rewardState == RewardState.Earned);
			rewardDisplayPopup.SetActive(true);
			// Starts at half scale and tweens to full size over 0.3 seconds with an overshooting
			// ease.
			rewardDisplayRect.localScale = Vector3.one * 0.5f;
			rewardDisplayRect.DOScale(1f, .3f).SetEase(Ease.OutBack);

			//trigger popup visible to listen for inputs
			ChallengesUI.instance.challengeProgressUI.rewardPopupVisible = true;
			// Makes this frame's LateUpdate skip the close check.
			popupEnabledTrigger = true;
		}

		public void OnPopupPress() {
			// Earned rewards and a divider with no reward do nothing here, and gems, gold and dust
			// have no branch below.
			if (rewardState == RewardState.Earned || oneTimeReward == null) {
				return;
			}

			var pmc = GameMaster.instance.pmc;

			if (oneTimeReward.CardAward != null && oneTimeReward.CardAward.Count > 0) {
				var cardId = CardId.None;
				foreach (var kvp in oneTimeReward.CardAward) {
					cardId = kvp.Key;
					break;
				}

				// Opens the info panel for the first card id at level 0.
				var card = new PublicCard() {
					CardId = cardId,
					Level = 0
				};

				pmc.mainMenu.infoPanel.InitializeCardUI(card, false);
			}

			else if (oneTimeReward.ChestAwards != null && oneTimeReward.ChestAwards.Count > 0) {
				// The title comes from the chest rule's ChestName, while OnRewardPress localizes
				// the chest id directly.
				string title = ScriptLocalization.Get($"{GameMaster.instance.MetaRuleset.GetChestById(oneTimeReward.ChestAwards[0].ChestId).ChestName}_Name");
				// The player's tier is capped at 8 and used only when the entry asks for it; a
				// player at tier 11 gets a tier-8 chest.
				int playerTier = Mathf.Min(pmc.player.PlayerProgress.Tier, 8);
				int chestTier = oneTimeReward.ChestAwards[0].UsePlayerTier ? playerTier : 
					oneTimeReward.ChestAwards[0].ChestTier;

				pmc.mainMenu.unlockChestPopup.Show(pmc, title, oneTimeReward.ChestAwards[0].ChestId,
					chestTier, int.MaxValue, false, false);
			}
		}
	}
}
