/*
 * Runs the clan hub screen. It shows a virtual scrolling list of clan chat, activity, donation
 * request, replay and friendly-battle entries, along with the clan header, the clan chest banner
 * and the chat, donate and friendly-battle controls. Each received-message handler wraps a
 * SiegeMessage in an entry-data object and keeps it in a per-kind list. It then either adds the
 * entry to the shown list straight away through AddData, when readyForNewMessages is set, or
 * buffers it in messageData, which SetReadyForMessages passes to Initialize once loading ends. The
 * static recievedMessageIds list runs oldest-first: historical messages go in at the front and
 * live ones at the end, and its first id is the cursor sent when the user drags past the top to
 * load older history. Three coroutines refresh timestamps, remeasure queued chat rows and tick the
 * chest countdown; they run while the object is enabled and are restarted after StopAllCoroutines
 * when some message kinds arrive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using DG.Tweening;
using I2.Loc;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Relies on the inherited scrollRect, entryData, entryUIs, disabledPrefabs, entrySpacing and
	/// disableOnScroll members. UiPrefabIndex picks the prefab slot for each entry: 0 is an own
	/// chat row, 1 a member chat row, 2 an activity row, 3 a donation request, 4 a replay and 5 a
	/// friendly battle.
	/// </summary>
	public class ClanHubUI : VirtualListScroller
	{
		/// <summary>
		/// Set while the chat accept button is held down. OnGUI reads it so that the input field
		/// losing focus because of that press sends the message instead of closing the chat box.
		/// </summary>
		private bool chatAcceptPressed;

		public ClanMessageUI memberMessagePrefab;

		public ClanMessageUI playerMessagePrefab;

		public ClanJoinLeaveMessageUI joinLeaveMessagePrefab;

		public DonationRequestMessageUI donationRequestPrefab;

		public ClanReplayMessageUI replayMessagePrefab;

		public FriendlyBattleMessageUI friendlyBattleMessagePrefab;

		public RectTransform clansTab;

		public RectTransform clansTabForeground;

		public RectTransform messageContainer;

		public Image clanIcon;

		public Image clanBorder;

		public Image clanBackground;

		public Image donateButtonImage;

		public Image donateButtonIcon;

		public Image buttonBackground;

		public Text clanNameLabel;

		public InputField battleChallengeText;

		public TextMeshProUGUI clanScoreLabel;

		public TextMeshProUGUI onlineMembersLabel;

		public TextMeshProUGUI friendlyBannerMembersLabel;

		public InputField messageInputField;

		public ScrollRect chatScroll;

		public GameObject openChatButton;

		public GameObject requestButton;

		public GameObject messageSpacer;

		public GameObject chatView;

		public GameObject headerContainer;

		public GameObject friendlyBattleBanner;

		public GameObject friendlyBattleButton;

		public GameObject cancelBattleButton;

		public GameObject friendlyBattlePopup;

		public GameObject clanChestBanner;

		public GameObject clanChestInfoIcon;

		public Button messageAcceptButton;

		public DonationSelectionUI donationSelectionUI;

		public ClanReplayPopupUI replayPopup;

		public Image loadingImage;

		public CanvasGroup chatBoxCanvasGroup;

		public LayoutElement footerSpacerLayout;

		public Slider currentShieldSlider;

		public Image sliderBackground;

		public TextMeshProUGUI currentShieldProgress;

		public TextMeshProUGUI totalShieldProgress;

		public TextMeshProUGUI currentChestLevel;

		public TextMeshProUGUI countdownLabel;

		public Sprite collectSprite;

		public Sprite inProgressSprite;

		public Color collectColor;

		public Color inProgressColor;

		/// <summary>
		/// Used twice: as the anchored y position set in Show, and subtracted from the footer
		/// spacer height in InitializeSize. Because the value is negative, subtracting it makes the
		/// spacer taller.
		/// </summary>
		public float heightOffset = -82f;

		public float footerButtonsAspectRatio = 6.07f;

		/// <summary>
		/// Seconds of real time between the timestamp refreshes done by UIStateUpdater.
		/// </summary>
		public float timestampRefreshRate = 60f;

		/// <summary>
		/// The fixed row heights given to non-chat entries. Chat rows differ in height with their
		/// text, so those are measured instead.
		/// </summary>
		public float donationRequestEntryHeight;

		public float clanActivityEntryHeight;

		public float clanReplayEntryHeight;

		public float friendlyBattleEntryHeight;

		public float messageTweenDuration = 0.25f;

		public AnimationCurve messageEase;

		/// <summary>
		/// Static, so the list outlives this component and is shared by every instance; only
		/// ClearOldMessages replaces it. It serves as the record of ids already handled and,
		/// through its first element, as the oldest-message cursor for history loads.
		/// </summary>
		private static List<string> recievedMessageIds;

		/// <summary>
		/// Static record of whether this class has disabled the ButtonLimiter server buttons. It
		/// lets SetDonateButtonInteractability call Disable and Enable only when the state actually
		/// changes.
		/// </summary>
		private static bool serverButtonsDisabled;

		/// <summary>
		/// One list per message kind. The handlers use them to spot repeated ids and to find an
		/// earlier entry again when an update for it arrives.
		/// </summary>
		private List<ChatMessageEntryData> chatMessageData = new List<ChatMessageEntryData>();

		private List<ClanActivityEntryData> clanActivityData = new List<ClanActivityEntryData>();

		private List<DonationRequestEntryData> donationRequestData = new List<DonationRequestEntryData>();

		private List<ReplayMessageEntryData> replayData = new List<ReplayMessageEntryData>();

		private List<FriendlyBattleEntryData> friendlyBattleData = new List<FriendlyBattleEntryData>();

		/// <summary>
		/// Buffer of every entry in display order. SetReadyForMessages hands it to Initialize, so
		/// entries that arrive while loading still appear once the list is rebuilt.
		/// </summary>
		private List<VirtualEntryData> messageData = new List<VirtualEntryData>();

		/// <summary>
		/// Chat rows that measured zero height when they arrived. Each one is kept alive, paired
		/// with its data, until ProcessRenderQueue measures it again on a later frame.
		/// </summary>
		private Dictionary<ChatMessageEntryData, ClanMessageUI> renderQueue = new Dictionary<ChatMessageEntryData, ClanMessageUI>();

		/// <summary>
		/// These slot indexes must match both UiPrefabIndex and the indexes into disabledPrefabs.
		/// </summary>
		private const int donationPrefabIndex = 3;

		private const int replayPrefabIndex = 4;

		private const int friendlyBattlePrefabIndex = 5;

		/// <summary>
		/// Once this many ids have been recorded, dragging past the top shows a message instead of
		/// asking for older history.
		/// </summary>
		private const int maxMessageHistory = 750;

		/// <summary>
		/// How far, in pixels, the content must be pulled down past its top before older history is
		/// requested. SetReadyForMessages subtracts the same amount when it restores the scroll
		/// position.
		/// </summary>
		private const float loadHistoryDragHeight = 200f;

		/// <summary>
		/// Content height at the moment a history load was requested. If it was 3000 and the
		/// content is 4500 after reloading, the view is placed at 4500 - 3000 - 200 = 1300.
		/// </summary>
		private float oldContentHeight;

		/// <summary>
		/// The player's own open challenge, as returned by the server. Cancelling sends this same
		/// object back with its header changed to "cancel".
		/// </summary>
		private SiegeMessage loadedChallengeMessage;

		private Sequence openSequence;

		/// <summary>
		/// The oldest id at the time of the last history request. If it has not changed when
		/// loading ends, no older messages came back.
		/// </summary>
		private string lastOldestMessageId = string.Empty;

		/// <summary>
		/// When the player last changed clan, read from the PlayerPrefs key LatestClanJoinTime2.
		/// The donation cooldown counts from this time.
		/// </summary>
		private DateTime clanChangeTime = DateTime.MinValue;

		/// <summary>
		/// Whether the countdown last found the chest window open. Each change of this value
		/// triggers RefreshClanBanner.
		/// </summary>
		private bool chestCurrent;

		private TouchScreenKeyboard currentMobileKeyboard;

		/// <summary>
		/// While false, incoming entries are only buffered in messageData and not added to the
		/// shown list.
		/// </summary>
		public bool readyForNewMessages { get; set; }

		public bool inputFieldCanceled { get; set; }

		public bool waitingForFriendlyBattle { get; set; }

		/// <summary>
		/// When this is true at the next SetReadyForMessages(true), the view is put back near where
		/// it was before a history load instead of jumping to the bottom; SetReadyForMessages then
		/// clears it.
		/// </summary>
		public bool snapToTopFlag { get; set; }

		/// <summary>
		/// Walks up to the root transform, which must carry the Canvas. Sets the footer spacer to
		/// the canvas width divided by footerButtonsAspectRatio, minus heightOffset: a 1080-wide
		/// canvas gives 1080 / 6.07 ≈ 177.9, plus 82, so about 259.9.
		/// </summary>
		private void InitializeSize()
		{
			Transform root = transform;
			while (root.parent != null)
			{
				root = root.parent;
			}
			Canvas rootCanvas = root.GetComponent<Canvas>();
			RectTransform canvasRect = rootCanvas.GetComponent<RectTransform>();
			footerSpacerLayout.preferredHeight = canvasRect.sizeDelta.x / footerButtonsAspectRatio - heightOffset;
		}

		/// <summary>
		/// Opens the hub and fills the header from the cached pmc.playerClan while GetUpdatedClan
		/// asks for fresh data. The online count stays hidden until UpdateOnlineLabel runs. If the
		/// clan name differs from the one shown last time, the current time is recorded as the clan
		/// change time.
		/// </summary>
		public void Show()
		{
			InitializeSize();
			PlayerModelCoordinator pmc = GameMaster.instance.pmc;
			gameObject.SetActive(true);
			RectTransform rectTransform = GetComponent<RectTransform>();
			rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, heightOffset);
			clanNameLabel.text = pmc.playerClan.Name;
			clanScoreLabel.text = pmc.playerClan.Score.ToString("N0");
			// Each icon index is clamped to the range 1..Count-1, so a value of 0 or anything past
			// the end shows slot 1 or the last sprite.
			clanIcon.sprite = SpriteManager.instance.clanIcons[Mathf.Clamp(pmc.playerClan.Icon, 1, SpriteManager.instance.clanIcons.Count - 1)];
			clanBorder.sprite = SpriteManager.instance.clanBorders[Mathf.Clamp(pmc.playerClan.Border, 1, SpriteManager.instance.clanBorders.Count - 1)];
			clanBackground.sprite = SpriteManager.instance.clanBackgrounds[Mathf.Clamp(pmc.playerClan.Background, 1, SpriteManager.instance.clanBackgrounds.Count - 1)];
			onlineMembersLabel.transform.parent.gameObject.SetActive(false);
			pmc.GetUpdatedClan();
			// The default value is the current clan name, so the very first showing does not count
			// as a clan change. Both sides turn a null name into an empty string so that null and
			// empty compare equal.
			string previousClanName = PlayerPrefs.GetString("PreviousDisplayedClan", pmc.player.ClanName ?? string.Empty);
			if (previousClanName != (pmc.player.ClanName ?? string.Empty))
			{
				PlayerPrefs.SetString("LatestClanJoinTime2", GameMaster.instance.ClientTimeUTC().ToString("u"));
			}
			PlayerPrefs.SetString("PreviousDisplayedClan", pmc.player.ClanName ?? string.Empty);
			// A key that was never written gives DateTime.MinValue, which leaves the cooldown long
			// expired. A value that fails to parse, or lies a day or more in the future, is
			// replaced below.
			if (!DateTime.TryParseExact(PlayerPrefs.GetString("LatestClanJoinTime2", DateTime.MinValue.ToString("u")), "u", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out clanChangeTime) || (clanChangeTime - GameMaster.instance.ClientTimeUTC()).TotalDays >= 1.0)
			{
				// Set to one day ago, so any clan-change cooldown of up to 24 hours is already
				// over.
				clanChangeTime = GameMaster.instance.ClientTimeUTC().AddDays(-1.0);
				PlayerPrefs.SetString("LatestClanJoinTime2", clanChangeTime.ToString("u"));
			}
			RefreshClanBanner();
			// The chat box starts invisible; something else has to raise this alpha.
			chatBoxCanvasGroup.alpha = 0f;
		}

		/// <summary>
		/// Shows the banner only when the clan has chest progress and was created more than seven
		/// days before the next reset. Within that, the player must either be able to collect the
		/// chest, or the chest window must still be open and the player must have joined no later
		/// than seven days before the reset.
		/// </summary>
		public void RefreshClanBanner()
		{
			PlayerModelCoordinator pmc = GameMaster.instance.pmc;
			if (pmc.playerClan.ClanChestProgress != null && pmc.playerClan.CreationDate < pmc.playerClan.ChestNextResetTime.AddDays(-7.0))
			{
				// This is the collectable test, which ShowClanBanner, OnClanBannerPress and
				// DoCountdownUpdate repeat: the chest is ready, the player has not opened it since
				// the current period, and the player joined strictly more than seven days before
				// the reset.
				if (pmc.playerClan.IsClanChestReady(GameMaster.instance.MetaRuleset.clanRuleset) && pmc.player.LastClanChestOpenPeriod < pmc.playerClan.ChestNextResetTime && pmc.player.ClanJoinDate < pmc.playerClan.ChestNextResetTime.AddDays(-7.0))
				{
					ShowClanBanner();
				}
				else if (GameMaster.instance.ClientTimeUTC() < pmc.playerClan.ChestEndTime && pmc.player.ClanJoinDate <= pmc.playerClan.ChestNextResetTime.AddDays(-7.0))
				{
					ShowClanBanner();
				}
				else
				{
					clanChestBanner.SetActive(false);
				}
			}
			else
			{
				clanChestBanner.SetActive(false);
			}
		}

		/// <summary>
		/// Adds up all shields donated across ClanChestProgress to find the chest level and fills
		/// the progress text, slider and colours. The sprite, slider colour and countdown colour
		/// change depending on whether the chest can be collected.
		/// </summary>
		private void ShowClanBanner()
		{
			PlayerModelCoordinator pmc = GameMaster.instance.pmc;
			Clan playerClan = pmc.playerClan;
			clanChestBanner.SetActive(true);
			ClanRuleset clanRuleset = GameMaster.instance.MetaRuleset.clanRuleset;
			int totalShieldsDonated = playerClan.ClanChestProgress.Sum(p => p.Value);
			int clanLevel = clanRuleset.GetClanChestLevel(totalShieldsDonated);
			bool chestReady = playerClan.IsClanChestReady(clanRuleset) && pmc.player.LastClanChestOpenPeriod < playerClan.ChestNextResetTime && pmc.player.ClanJoinDate < playerClan.ChestNextResetTime.AddDays(-7.0);
			// The last index of clanChestProgress counts as the top level, which shows max/max and
			// a full slider.
			if (clanLevel == clanRuleset.clanChestProgress.Length - 1)
			{
				string maxString = clanRuleset.clanChestProgress[clanRuleset.clanChestProgress.Length - 1].ToString("N0");
				currentShieldProgress.text = $"{maxString}/{maxString}";
				currentShieldSlider.normalizedValue = 1f;
			}
			else
			{
				currentShieldProgress.text = $"{clanRuleset.GetCurrentLevelShieldProgress(totalShieldsDonated).ToString("N0")}/{clanRuleset.GetCurrentLevelShieldMax(totalShieldsDonated).ToString("N0")}";
				// Progress within the current level: 120 shields toward a level needing 400 shows
				// "120/400" and sets the slider to 0.3.
				currentShieldSlider.normalizedValue = (float)clanRuleset.GetCurrentLevelShieldProgress(totalShieldsDonated) / clanRuleset.GetCurrentLevelShieldMax(totalShieldsDonated);
			}
			clanChestInfoIcon.SetActive(!chestReady);
			buttonBackground.sprite = chestReady ? collectSprite : inProgressSprite;
			sliderBackground.color = chestReady ? collectColor : inProgressColor;
			countdownLabel.color = chestReady ? Color.white : collectColor;
			// Shows the display level out of the number of chest thresholds.
			currentChestLevel.text = $"{clanRuleset.GetClanChestDisplayLevel(totalShieldsDonated).ToString("N0")}/{clanRuleset.clanChestProgress.Length.ToString("N0")}";
		}

		/// <summary>
		/// If the chest can be collected, sends the open request and stops there. Otherwise it
		/// previews the next level's chest, capped at the last index: with 5 thresholds, level 2
		/// previews 3, and level 4 stays at 4.
		/// </summary>
		public void OnClanBannerPress()
		{
			PlayerModelCoordinator pmc = GameMaster.instance.pmc;
			if (pmc.playerClan.IsClanChestReady(GameMaster.instance.MetaRuleset.clanRuleset) && pmc.player.LastClanChestOpenPeriod < pmc.playerClan.ChestNextResetTime && pmc.player.ClanJoinDate < pmc.playerClan.ChestNextResetTime.AddDays(-7.0))
			{
				new OpenClanChestWebRequest().Send();
				return;
			}
			Clan playerClan = pmc.playerClan;
			ClanRuleset clanRuleset = GameMaster.instance.MetaRuleset.clanRuleset;
			int totalShieldsDonated = playerClan.ClanChestProgress.Sum(p => p.Value);
			int clanLevel = clanRuleset.GetClanChestLevel(totalShieldsDonated);
			int levelToDisplay = Math.Min(clanLevel + 1, clanRuleset.clanChestProgress.Length - 1);
			pmc.mainMenu.unlockChestPopup.Show(pmc, ScriptLocalization.Get("ClanChest"), GameMaster.instance.MetaRuleset.GetChestIDByName("Clan"), levelToDisplay);
		}

		/// <summary>
		/// Stops all three update loops; OnEnable starts them again and refreshes the list.
		/// </summary>
		public void OnDisable()
		{
			StopAllCoroutines();
		}

		public void OnEnable()
		{
			StartUpdateLoops();
			ForceDisplayRefresh();
		}

		/// <summary>
		/// Starts the three loops; also used after StopAllCoroutines when a message arrives.
		/// </summary>
		private void StartUpdateLoops()
		{
			// Callers must stop the running coroutines first, or a second copy of each loop would
			// run alongside the first.
			StartCoroutine(UIStateUpdater());
			StartCoroutine(ProcessRenderQueue());
			StartCoroutine(DoCountdownUpdate());
		}

		/// <summary>
		/// Waits one frame so the layout can settle, then measures each queued chat row again. It
		/// copies the height into the entry data and into any matching shown entries, destroys the
		/// temporary row, and refreshes the display if any rows were handled.
		/// </summary>
		private IEnumerator ProcessRenderQueue()
		{
			yield return null;
			Canvas.ForceUpdateCanvases();
			bool needRefresh = false;
			foreach (KeyValuePair<ChatMessageEntryData, ClanMessageUI> item in renderQueue)
			{
				// Parenting under the viewport at unit scale gives the row the same width as a
				// list row, so the measured height matches what the list will draw.
				item.Value.transform.SetParent(scrollRect.viewport);
				item.Value.transform.localScale = Vector3.one;
				item.Value.SetupItemData(item.Key);
				Canvas.ForceUpdateCanvases();
				float height = item.Value.GetComponent<RectTransform>().sizeDelta.y;
				item.Key.EntryHeight = height;
				Destroy(item.Value.gameObject);
				needRefresh = true;
				foreach (VirtualEntryData entryDatum in entryData)
				{
					if (entryDatum != null && entryDatum == item.Key)
					{
						entryDatum.EntryHeight = height;
					}
				}
			}
			// The queue is emptied only after the loop, because changing a Dictionary during
			// foreach throws.
			renderQueue = new Dictionary<ChatMessageEntryData, ClanMessageUI>();
			if (needRefresh)
			{
				ForceDisplayRefresh();
			}
		}

		/// <summary>
		/// Fills the header the same way Show does, but from a fetched payload, with the same icon
		/// index clamping, then rechecks the chest banner.
		/// </summary>
		public void RefreshInfo(ClanInfoPayload payload)
		{
			clanNameLabel.text = payload.clan.Name;
			clanScoreLabel.text = payload.clan.Score.ToString("N0");
			clanIcon.sprite = SpriteManager.instance.clanIcons[Mathf.Clamp(payload.clan.Icon, 1, SpriteManager.instance.clanIcons.Count - 1)];
			clanBorder.sprite = SpriteManager.instance.clanBorders[Mathf.Clamp(payload.clan.Border, 1, SpriteManager.instance.clanBorders.Count - 1)];
			clanBackground.sprite = SpriteManager.instance.clanBackgrounds[Mathf.Clamp(payload.clan.Background, 1, SpriteManager.instance.clanBackgrounds.Count - 1)];
			RefreshClanBanner();
		}

		public void UpdateOnlineLabel(ClanInfoPayload clanInfo)
		{
			// The online count is capped at the member count: 12 online with 10 members shows
			// "10/10".
			onlineMembersLabel.text = $"{Mathf.Min(clanInfo.onlineCount, clanInfo.members.Count)}/{clanInfo.members.Count}";
			friendlyBannerMembersLabel.text = $"{Mathf.Min(clanInfo.onlineCount, clanInfo.members.Count)}/{clanInfo.members.Count}";
			onlineMembersLabel.transform.parent.gameObject.SetActive(true);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}

		/// <summary>
		/// The order of these checks matters. Escape closes the input and sets inputFieldCanceled,
		/// which Update clears on the next frame. Return sends the message. Losing focus while
		/// accept is held also sends. A finished touch keyboard that was not cancelled has its text
		/// copied in and sent. Losing focus in any other case closes the input.
		/// </summary>
		public void OnGUI()
		{
			if (messageInputField.isFocused && Input.GetKeyDown(KeyCode.Escape))
			{
				ResetChatCanvas();
				inputFieldCanceled = true;
			}
			else if (messageInputField.isFocused && Input.GetKeyDown(KeyCode.Return))
			{
				SendClanMessage();
			}
			else if (messageInputField.gameObject.activeInHierarchy && !messageInputField.isFocused && chatAcceptPressed)
			{
				SendClanMessage();
			}
			else if (!messageInputField.isFocused && currentMobileKeyboard != null && currentMobileKeyboard.done && !currentMobileKeyboard.wasCanceled)
			{
				// The touch keyboard's text replaces the field's text before sending, and the
				// keyboard reference is then dropped so it is sent only once.
				messageInputField.text = currentMobileKeyboard.text;
				SendClanMessage();
				currentMobileKeyboard = null;
			}
			else if (messageInputField.gameObject.activeInHierarchy && !messageInputField.isFocused && !chatAcceptPressed)
			{
				ResetChatCanvas();
			}
		}

		/// <summary>
		/// Each frame it keeps the chat button in step with whether chat is available, greys out
		/// the donate button while a cooldown runs, and starts a history load when the list is
		/// pulled past its top.
		/// </summary>
		public void Update()
		{
			if (GameMaster.instance == null || GameMaster.instance.pmc == null)
			{
				return;
			}
			PlayerModelCoordinator pmc = GameMaster.instance.pmc;
			// When chat is available but neither the open button nor the input field is showing,
			// ResetChatCanvas brings the button back.
			if (pmc.ClanChatIsAvailable() && !openChatButton.activeInHierarchy && !messageInputField.gameObject.activeInHierarchy)
			{
				ResetChatCanvas();
			}
			else if (!pmc.ClanChatIsAvailable() && openChatButton.activeInHierarchy)
			{
				openChatButton.SetActive(false);
			}
			// inputFieldCanceled therefore lasts only from an Escape press in OnGUI until the next
			// Update.
			inputFieldCanceled = false;
			TimeSpan requestCooldown = pmc.player.NextDonationRequestTime - GameMaster.instance.ClientTimeUTC();
			TimeSpan clanChangeCooldown = clanChangeTime + TimeSpan.FromHours(GameMaster.instance.MetaRuleset.clanRuleset.ClanChangeDonationCooldown) - GameMaster.instance.ClientTimeUTC();
			// The cooldown is whichever ends later. A request allowed again in 10 minutes, with a
			// 24-hour clan-change cooldown from a change 2 hours ago, gives 22 hours.
			TimeSpan donationCooldown = requestCooldown > clanChangeCooldown ? requestCooldown : clanChangeCooldown;
			if (donationCooldown.TotalSeconds > 0.0)
			{
				// A missing material or texture is read as "not greyed yet", so the grey material
				// is applied, and the icon's bounce and scale effects reset, only once per
				// cooldown.
				if (donateButtonImage.material == null || donateButtonImage.material.mainTexture == null)
				{
					donateButtonImage.material = SpriteManager.instance.grayscaleMat;
					donateButtonIcon.material = SpriteManager.instance.grayscaleMat;
					donateButtonIcon.GetComponent<UIBouncer>().Reset();
					donateButtonIcon.GetComponent<UIScaler>().Reset();
				}
			}
			else if (donationCooldown.TotalSeconds <= 0.0 && donateButtonImage.material != null)
			{
				donateButtonImage.material = null;
				donateButtonIcon.material = null;
				donateButtonIcon.GetComponent<UIBouncer>().Play();
				donateButtonIcon.GetComponent<UIScaler>().Play();
			}
			// A negative anchored y means the content has been pulled down past its top. Beyond
			// 200 pixels, older history is requested.
			if (scrollRect.content.anchoredPosition.y < -loadHistoryDragHeight)
			{
				// The first recorded id is the oldest held, and it is sent as the point to load
				// history from. With no ids it is an empty string.
				string oldestMessageId = recievedMessageIds != null && recievedMessageIds.Count > 0 ? recievedMessageIds[0] : string.Empty;
				if (recievedMessageIds == null || recievedMessageIds.Count < maxMessageHistory)
				{
					SiegeMessage message = new SiegeMessage
					{
						messageType = SiegeMessageType.LoadMoreChatHistory,
						targetSiegeMessageId = oldestMessageId
					};
					pmc.SendClanMessage(message);
					// Switching to the loading state hides the chat view, and new entries only go
					// into the buffer until SetReadyForMessages(true).
					SetReadyForMessages(false);
				}
				else
				{
					pmc.mainMenu.ShowFloatingText(ScriptLocalization.Get("CantLoadMessages"));
				}
				if (EventSystem.current != null && EventSystem.current.currentInputModule != null)
				{
					// Calls the input module's non-public ClearSelection through reflection, so
					// the current pointer selection is dropped when the list jumps.
					MethodInfo method = EventSystem.current.currentInputModule.GetType().GetMethod("ClearSelection", BindingFlags.Instance | BindingFlags.NonPublic);
					method.Invoke(EventSystem.current.currentInputModule, new object[0]);
				}
				// Jumps to the top and saves the height and oldest id, which SetReadyForMessages
				// compares against after the reload.
				scrollRect.verticalNormalizedPosition = 1f;
				oldContentHeight = scrollRect.content.sizeDelta.y;
				lastOldestMessageId = oldestMessageId;
			}
		}

		/// <summary>
		/// Sets the static DonationButtonsActive flag, switches the ButtonLimiter server buttons
		/// only when the state changes, and updates both the visible donation rows and the pooled
		/// donation rows in slot 3.
		/// </summary>
		public void SetDonateButtonInteractability(bool isInteractable)
		{
			DonationRequestMessageUI.DonationButtonsActive = isInteractable;
			if (!isInteractable && !serverButtonsDisabled)
			{
				ButtonLimiter.DisableServerButtons(string.Empty);
				serverButtonsDisabled = true;
			}
			else if (isInteractable && serverButtonsDisabled)
			{
				ButtonLimiter.EnableServerButtons();
				serverButtonsDisabled = false;
			}
			foreach (VirtualListEntry entryUI in entryUIs)
			{
				DonationRequestMessageUI donationRequestMessageUI = entryUI as DonationRequestMessageUI;
				if (donationRequestMessageUI != null)
				{
					donationRequestMessageUI.SetButtonInteractible(isInteractable);
				}
			}
			// Stops here if the pool has no slot 3, so only visible rows are updated.
			if (disabledPrefabs == null || disabledPrefabs.Count <= donationPrefabIndex || disabledPrefabs[donationPrefabIndex] == null)
			{
				return;
			}
			foreach (VirtualListEntry item in disabledPrefabs[donationPrefabIndex])
			{
				DonationRequestMessageUI donationRequestMessageUI = item as DonationRequestMessageUI;
				if (donationRequestMessageUI != null)
				{
					donationRequestMessageUI.SetButtonInteractible(isInteractable);
				}
			}
		}

		public void OnChatAcceptPressDown()
		{
			chatAcceptPressed = true;
		}

		public void OnChatAcceptPressUp()
		{
			chatAcceptPressed = false;
		}

		/// <summary>
		/// Refreshes the timestamps at once, then waits timestampRefreshRate seconds of real time,
		/// which ignores timeScale. It then starts a new copy of itself only if the object is still
		/// active; StopAllCoroutines ends the chain.
		/// </summary>
		public IEnumerator UIStateUpdater()
		{
			UpdateChatMessageTimestamps();
			yield return new WaitForSecondsRealtime(timestampRefreshRate);
			if (gameObject.activeInHierarchy)
			{
				StartCoroutine(UIStateUpdater());
			}
		}

		/// <summary>
		/// Repeated chat ids are dropped. The row is measured by building a throwaway prefab, then
		/// the entry is either added to the shown list or buffered, depending on
		/// readyForNewMessages and whether its id is already recorded.
		/// </summary>
		public void ClanMessageReceived(SiegeMessage message)
		{
			if (GameMaster.instance == null || GameMaster.instance.pmc == null)
			{
				return;
			}
			PlayerModelCoordinator pmc = GameMaster.instance.pmc;
			foreach (ChatMessageEntryData chatMessageDatum in chatMessageData)
			{
				if (chatMessageDatum != null && chatMessageDatum.Message != null && chatMessageDatum.Message.id == message.id)
				{
					return;
				}
			}
			bool isOwnMessage = pmc.player.PublicProfileID == message.InitiatingPlayer;
			// A message sent by this player uses the player prefab and UiPrefabIndex 0; anyone
			// else's uses the member prefab and index 1.
			ClanMessageUI measuredRow = Instantiate(isOwnMessage ? playerMessagePrefab : memberMessagePrefab);
			ChatMessageEntryData chatMessageEntryData = new ChatMessageEntryData
			{
				Message = message,
				UiPrefabIndex = isOwnMessage ? 0 : 1
			};
			// The chat view is switched on briefly because an inactive hierarchy has no layout to
			// measure, then switched back off.
			bool chatViewHidden = !chatView.activeInHierarchy;
			if (chatViewHidden)
			{
				chatView.SetActive(true);
			}
			measuredRow.transform.SetParent(scrollRect.viewport);
			measuredRow.transform.localScale = Vector3.one;
			measuredRow.SetupItemData(chatMessageEntryData);
			Canvas.ForceUpdateCanvases();
			float height = measuredRow.GetComponent<RectTransform>().sizeDelta.y;
			chatMessageEntryData.EntryHeight = height;
			if (chatViewHidden)
			{
				chatView.SetActive(false);
			}
			// A zero height means the layout has not resolved yet, so the row is kept for
			// ProcessRenderQueue. Otherwise it has done its job and is destroyed.
			if (height == 0f)
			{
				renderQueue.Add(chatMessageEntryData, measuredRow);
			}
			else
			{
				Destroy(measuredRow.gameObject);
			}
			// Historical messages go at the front of every list because history arrives older than
			// what is already held.
			if (message.isHistoricalMessage)
			{
				chatMessageData.Insert(0, chatMessageEntryData);
			}
			else
			{
				chatMessageData.Add(chatMessageEntryData);
			}
			if (recievedMessageIds == null)
			{
				recievedMessageIds = new List<string>();
			}
			// There are three outcomes. A new id while ready is shown now. A new id while loading
			// is buffered and recorded. An id already recorded is buffered without being recorded
			// again.
			if (readyForNewMessages && !recievedMessageIds.Contains(message.id))
			{
				AddData(chatMessageEntryData, message.isHistoricalMessage);
				if (!message.isHistoricalMessage)
				{
					if (isOwnMessage)
					{
						ScrollToBottom(false);
					}
					else
					{
						// For another player's message, the content is raised by the new row's
						// height plus spacing, and TweenInClanMessage then lowers it by the same
						// amount and tweens it back up.
						scrollRect.content.localPosition += Vector3.up * (height + entrySpacing);
					}
					TweenInClanMessage(chatMessageEntryData);
				}
				// Restarting the loops starts a fresh ProcessRenderQueue, so a row queued above
				// gets measured, and also refreshes the timestamps.
				StopAllCoroutines();
				if (gameObject.activeInHierarchy)
				{
					StartUpdateLoops();
				}
				// Unless currentTierPage is 3, the unread count stored in PlayerPrefs goes up by
				// one and is shown on pill 3.
				if (pmc.mainMenu.currentTierPage != 3)
				{
					int unreadMessages = PlayerPrefs.GetInt("UnreadClanMessages", 0);
					unreadMessages++;
					pmc.mainMenu.pillLabels[3].text = unreadMessages.ToString();
					pmc.mainMenu.pills[3].gameObject.SetActive(true);
					PlayerPrefs.SetInt("UnreadClanMessages", unreadMessages);
				}
				if (message.isHistoricalMessage)
				{
					recievedMessageIds.Insert(0, message.id);
				}
				else
				{
					recievedMessageIds.Add(message.id);
				}
			}
			else if (!recievedMessageIds.Contains(message.id))
			{
				if (message.isHistoricalMessage)
				{
					recievedMessageIds.Insert(0, message.id);
					messageData.Insert(0, chatMessageEntryData);
				}
				else
				{
					recievedMessageIds.Add(message.id);
					messageData.Add(chatMessageEntryData);
				}
			}
			else if (message.isHistoricalMessage)
			{
				messageData.Insert(0, chatMessageEntryData);
			}
			else
			{
				messageData.Add(chatMessageEntryData);
			}
		}

		/// <summary>
		/// Resets the shown list, the buffer, the static id list and the chat, activity, donation
		/// and replay lists, then clears the shown rows.
		/// </summary>
		public void ClearOldMessages()
		{
			entryData = new List<VirtualEntryData>();
			chatMessageData = new List<ChatMessageEntryData>();
			clanActivityData = new List<ClanActivityEntryData>();
			donationRequestData = new List<DonationRequestEntryData>();
			replayData = new List<ReplayMessageEntryData>();
			messageData = new List<VirtualEntryData>();
			recievedMessageIds = new List<string>();
			ClearContents(null);
		}

		/// <summary>
		/// The parameter hides the messageData field. It lowers the content by the row's height
		/// plus spacing. If the content is at least as tall as the viewport, it shrinks the row to
		/// zero size and quarter scale and tweens both back while tweening the content up by the
		/// same amount.
		/// </summary>
		public void TweenInClanMessage(VirtualEntryData messageData)
		{
			scrollRect.content.localPosition -= Vector3.up * (messageData.EntryHeight + entrySpacing);
			if (CalculateContentHeight() < scrollRect.viewport.rect.height)
			{
				return;
			}
			RectTransform entryRect = null;
			foreach (VirtualListEntry entryUI in entryUIs)
			{
				if (entryUI.data == messageData)
				{
					entryRect = entryUI.GetComponent<RectTransform>();
				}
			}
			if (entryRect != null)
			{
				// List updates on scroll stay off until the size tween completes, so the row being
				// animated is not recycled partway through.
				disableOnScroll = true;
				Vector2 sizeDelta = entryRect.sizeDelta;
				entryRect.sizeDelta = Vector2.zero;
				entryRect.localScale = Vector3.one * 0.25f;
				// The layout is forced so it sees the zero size before the tween starts from it.
				Canvas.ForceUpdateCanvases();
				entryRect.DOSizeDelta(sizeDelta, messageTweenDuration).SetEase(messageEase).OnComplete(() => disableOnScroll = false);
				entryRect.DOScale(Vector3.one, messageTweenDuration).SetEase(messageEase);
			}
			scrollRect.content.DOLocalMoveY(messageData.EntryHeight + entrySpacing, messageTweenDuration).SetEase(messageEase).SetRelative();
		}

		/// <summary>
		/// Works like ClanMessageReceived, except that activity rows have a fixed height and prefab
		/// slot 2, so nothing is measured. A live entry always scrolls to the bottom, and the
		/// coroutines are not restarted.
		/// </summary>
		public void ClanActivityMessageReceived(SiegeMessage message)
		{
			if (GameMaster.instance == null || GameMaster.instance.pmc == null)
			{
				return;
			}
			PlayerModelCoordinator pmc = GameMaster.instance.pmc;
			foreach (ClanActivityEntryData clanActivityDatum in clanActivityData)
			{
				if (clanActivityDatum != null && clanActivityDatum.Message != null && clanActivityDatum.Message.id == message.id)
				{
					return;
				}
			}
			ClanActivityEntryData clanActivityEntryData = new ClanActivityEntryData
			{
				Message = message,
				UiPrefabIndex = 2,
				EntryHeight = clanActivityEntryHeight
			};
			if (message.isHistoricalMessage)
			{
				clanActivityData.Insert(0, clanActivityEntryData);
			}
			else
			{
				clanActivityData.Add(clanActivityEntryData);
			}
			if (recievedMessageIds == null)
			{
				recievedMessageIds = new List<string>();
			}
			if (readyForNewMessages && !recievedMessageIds.Contains(message.id))
			{
				AddData(clanActivityEntryData, message.isHistoricalMessage);
				if (!message.isHistoricalMessage)
				{
					ScrollToBottom(false);
					TweenInClanMessage(clanActivityEntryData);
				}
				if (pmc.mainMenu.currentTierPage != 3)
				{
					int unreadMessages = PlayerPrefs.GetInt("UnreadClanMessages", 0);
					unreadMessages++;
					pmc.mainMenu.pillLabels[3].text = unreadMessages.ToString();
					pmc.mainMenu.pills[3].gameObject.SetActive(true);
					PlayerPrefs.SetInt("UnreadClanMessages", unreadMessages);
				}
				if (message.isHistoricalMessage)
				{
					recievedMessageIds.Insert(0, message.id);
				}
				else
				{
					recievedMessageIds.Add(message.id);
				}
			}
			else if (!recievedMessageIds.Contains(message.id))
			{
				if (message.isHistoricalMessage)
				{
					recievedMessageIds.Insert(0, message.id);
					messageData.Insert(0, clanActivityEntryData);
				}
				else
				{
					recievedMessageIds.Add(message.id);
					messageData.Add(clanActivityEntryData);
				}
			}
			else if (message.isHistoricalMessage)
			{
				messageData.Insert(0, clanActivityEntryData);
			}
			else
			{
				messageData.Add(clanActivityEntryData);
			}
		}

		public void ClanReplayMessageReceived(SiegeMessage message)
		{
			if (GameMaster.instance == null || GameMaster.instance.pmc == null)
			{
				return;
			}
			PlayerModelCoordinator pmc = GameMaster.instance.pmc;
			// A replay is skipped if its message id is already held, or if another entry already
			// shares a non-empty ReplayID, so the same match appears only once.
			foreach (ReplayMessageEntryData replayDatum in replayData)
			{
				if (replayDatum != null && replayDatum.Message != null && replayDatum.Message.id == message.id)
				{
					return;
				}
				if (replayDatum != null && replayDatum.Message != null && !string.IsNullOrEmpty(replayDatum.Message.ReplayID) && replayDatum.Message.ReplayID == message.ReplayID)
				{
					return;
				}
			}
			ReplayMessageEntryData replayMessageEntryData = new ReplayMessageEntryData
			{
				Message = message,
				UiPrefabIndex = replayPrefabIndex,
				EntryHeight = clanReplayEntryHeight
			};
			if (message.isHistoricalMessage)
			{
				replayData.Insert(0, replayMessageEntryData);
			}
			else
			{
				replayData.Add(replayMessageEntryData);
			}
			if (recievedMessageIds == null)
			{
				recievedMessageIds = new List<string>();
			}
			if (readyForNewMessages && !recievedMessageIds.Contains(message.id))
			{
				AddData(replayMessageEntryData, message.isHistoricalMessage);
				if (!message.isHistoricalMessage)
				{
					ScrollToBottom(false);
					TweenInClanMessage(replayMessageEntryData);
				}
				if (pmc.mainMenu.currentTierPage != 3)
				{
					int unreadMessages = PlayerPrefs.GetInt("UnreadClanMessages", 0);
					unreadMessages++;
					pmc.mainMenu.pillLabels[3].text = unreadMessages.ToString();
					pmc.mainMenu.pills[3].gameObject.SetActive(true);
					PlayerPrefs.SetInt("UnreadClanMessages", unreadMessages);
				}
				if (message.isHistoricalMessage)
				{
					recievedMessageIds.Insert(0, message.id);
				}
				else
				{
					recievedMessageIds.Add(message.id);
				}
			}
			else if (!recievedMessageIds.Contains(message.id))
			{
				if (message.isHistoricalMessage)
				{
					recievedMessageIds.Insert(0, message.id);
					messageData.Insert(0, replayMessageEntryData);
				}
				else
				{
					messageData.Add(replayMessageEntryData);
					recievedMessageIds.Add(message.id);
				}
			}
			else if (message.isHistoricalMessage)
			{
				messageData.Insert(0, replayMessageEntryData);
			}
			else
			{
				messageData.Add(replayMessageEntryData);
			}
			// Runs after every stored replay, so the battle screen's share buttons reflect the
			// updated replayData.
			GameMaster.instance.pmc.mainMenu.battleScreen.replayPopup.RefreshShareButtons();
		}

		/// <summary>
		/// An update to a known request id replaces that entry, animates a visible row from its old
		/// total, and removes a full request that is not on screen. A new live, unfilled request
		/// from a player disables that player's earlier requests. A request that arrives already
		/// full is not added.
		/// </summary>
		public void DonationSentMessageReceived(SiegeMessage message)
		{
			// A live message is ignored when string.Compare, which is culture-aware by default,
			// sorts its id after the first recorded id.
			if (GameMaster.instance == null || GameMaster.instance.pmc == null || (!message.isHistoricalMessage && recievedMessageIds != null && recievedMessageIds.Count > 0 && string.Compare(message.id, recievedMessageIds[0]) > 0))
			{
				return;
			}
			bool disabledEarlierRequest = false;
			PlayerModelCoordinator pmc = GameMaster.instance.pmc;
			DonationRequestEntryData donationRequestEntryData = new DonationRequestEntryData
			{
				Message = message,
				AnimateIncrease = false,
				Clan = pmc.playerClan,
				UiPrefabIndex = donationPrefabIndex,
				EntryHeight = donationRequestEntryHeight
			};
			bool rowOnScreen = false;
			bool removedFull = false;
			for (int i = 0; i < donationRequestData.Count; i++)
			{
				if (donationRequestData[i] == null)
				{
					continue;
				}
				if (donationRequestData[i].Message.id == message.id)
				{
					foreach (VirtualListEntry entryUI in entryUIs)
					{
						DonationRequestEntryData shownEntry = entryUI.data as DonationRequestEntryData;
						if (shownEntry != null && shownEntry.Message.id == message.id)
						{
							donationRequestEntryData.AnimateIncrease = true;
							// The visible row's current total becomes the starting point for the
							// increase animation.
							donationRequestEntryData.previousDonationCount = shownEntry.Message.TotalDonated;
							rowOnScreen = true;
						}
					}
					if (!rowOnScreen && message.TotalDonated >= message.TotalAllowed)
					{
						RemoveDonationMessage(message.id);
						removedFull = true;
					}
					// The buffered copy is replaced too, so the next Initialize from messageData
					// shows the new totals.
					for (int j = 0; j < messageData.Count; j++)
					{
						DonationRequestEntryData bufferedEntry = messageData[j] as DonationRequestEntryData;
						if (bufferedEntry != null && bufferedEntry.Message.id == message.id)
						{
							messageData[j] = donationRequestEntryData;
							break;
						}
					}
					if (!removedFull)
					{
						donationRequestData[i] = donationRequestEntryData;
					}
					ForceDisplayRefresh();
					return;
				}
				// The same entry object sits in entryData, messageData and donationRequestData, so
				// each of the three lookups below finds it and flags it disabled.
				if (donationRequestData[i].Message.InitiatingPlayer == message.InitiatingPlayer && message.TotalDonated < message.TotalAllowed && !message.isHistoricalMessage)
				{
					int entryIndex = entryData.IndexOf(donationRequestData[i]);
					if (entryIndex >= 0 && entryIndex < entryData.Count)
					{
						entryData[entryIndex].enabled = false;
					}
					int messageIndex = messageData.IndexOf(donationRequestData[i]);
					if (messageIndex >= 0 && messageIndex < messageData.Count)
					{
						messageData[messageIndex].enabled = false;
					}
					int requestIndex = donationRequestData.IndexOf(donationRequestData[i]);
					if (requestIndex >= 0 && requestIndex < donationRequestData.Count)
					{
						donationRequestData[requestIndex].enabled = false;
					}
					disabledEarlierRequest = true;
				}
				else if (message.isHistoricalMessage)
				{
					donationRequestEntryData.enabled = false;
				}
			}
			// A request that is exactly full when first seen is not stored. The display is
			// refreshed only if an earlier request was disabled along the way.
			if (message.TotalDonated == message.TotalAllowed)
			{
				if (disabledEarlierRequest)
				{
					ForceDisplayRefresh();
				}
				return;
			}
			if (!removedFull)
			{
				if (message.isHistoricalMessage)
				{
					donationRequestData.Insert(0, donationRequestEntryData);
				}
				else
				{
					donationRequestData.Add(donationRequestEntryData);
				}
			}
			if (recievedMessageIds == null)
			{
				recievedMessageIds = new List<string>();
			}
			if (readyForNewMessages && !recievedMessageIds.Contains(message.id))
			{
				AddData(donationRequestEntryData, message.isHistoricalMessage);
				if (!message.isHistoricalMessage)
				{
					ScrollToBottom(false);
					TweenInClanMessage(donationRequestEntryData);
				}
				StopAllCoroutines();
				if (gameObject.activeInHierarchy)
				{
					StartUpdateLoops();
				}
				if (pmc.mainMenu.currentTierPage != 3)
				{
					int unreadMessages = PlayerPrefs.GetInt("UnreadClanMessages", 0);
					unreadMessages++;
					pmc.mainMenu.pillLabels[3].text = unreadMessages.ToString();
					pmc.mainMenu.pills[3].gameObject.SetActive(true);
					PlayerPrefs.SetInt("UnreadClanMessages", unreadMessages);
				}
				if (message.isHistoricalMessage)
				{
					recievedMessageIds.Insert(0, message.id);
				}
				else
				{
					recievedMessageIds.Add(message.id);
				}
			}
			else if (!recievedMessageIds.Contains(message.id))
			{
				if (message.isHistoricalMessage)
				{
					recievedMessageIds.Insert(0, message.id);
				}
				else
				{
					recievedMessageIds.Add(message.id);
				}
				if (!removedFull)
				{
					if (message.isHistoricalMessage)
					{
						messageData.Insert(0, donationRequestEntryData);
					}
					else
					{
						messageData.Add(donationRequestEntryData);
					}
				}
			}
			else if (!removedFull)
			{
				if (message.isHistoricalMessage)
				{
					messageData.Insert(0, donationRequestEntryData);
				}
				else
				{
					messageData.Add(donationRequestEntryData);
				}
			}
			if (disabledEarlierRequest)
			{
				ForceDisplayRefresh();
			}
		}

		/// <summary>
		/// Removes the first request with this id from the buffer, the shown list and the request
		/// list, and re-enables that player's latest remaining shown request. Returns whether the
		/// id was found, and refreshes the display either way.
		/// </summary>
		public bool RemoveDonationMessage(string id)
		{
			for (int i = 0; i < donationRequestData.Count; i++)
			{
				if (donationRequestData[i].Message.id == id)
				{
					messageData.Remove(donationRequestData[i]);
					entryData.Remove(donationRequestData[i]);
					// Runs after the removal from entryData, so the search finds an earlier
					// request rather than the one being removed.
					EnablePlayersPreviousDonation(donationRequestData[i].Message.InitiatingPlayer);
					donationRequestData.Remove(donationRequestData[i]);
					ForceDisplayRefresh();
					return true;
				}
			}
			ForceDisplayRefresh();
			return false;
		}

		/// <summary>
		/// Scans entryData from the end, so only the most recent matching request by that player is
		/// enabled again.
		/// </summary>
		private void EnablePlayersPreviousDonation(string playerId)
		{
			for (int i = entryData.Count - 1; i >= 0; i--)
			{
				DonationRequestEntryData donationRequestEntryData = entryData[i] as DonationRequestEntryData;
				if (donationRequestEntryData != null && donationRequestEntryData.Message.InitiatingPlayer == playerId)
				{
					donationRequestEntryData.enabled = true;
					break;
				}
			}
		}

		/// <summary>
		/// The header decides the action. "create" adds a challenge entry, or for an own challenge
		/// either stores it or answers it with a cancel. "cancel" resets the waiting state if it
		/// matches the loaded challenge, then removes the first matching entry from the buffer, the
		/// battle list and the shown list, matched by targetSiegeMessageId.
		/// </summary>
		public void JoinFriendlyBattleReceived(SiegeMessage message)
		{
			if (GameMaster.instance == null || GameMaster.instance.pmc == null)
			{
				return;
			}
			PlayerModelCoordinator pmc = GameMaster.instance.pmc;
			if (message.MessageHeader == "create")
			{
				bool isOwnChallenge = message.InitiatingPlayer == pmc.player.PublicProfileID;
				// An own challenge arriving while not waiting for a battle is answered with a
				// cancel, made by changing the header of the received message in place.
				if (isOwnChallenge && !waitingForFriendlyBattle)
				{
					message.MessageHeader = "cancel";
					GameMaster.instance.pmc.SendClanMessage(message);
					loadedChallengeMessage = null;
				}
				else
				{
					if (isOwnChallenge)
					{
						// An own challenge that arrives while waiting is kept, so a later cancel
						// press can send it back.
						loadedChallengeMessage = message;
					}
					FriendlyBattleEntryData friendlyBattleEntryData = new FriendlyBattleEntryData
					{
						Message = message,
						UiPrefabIndex = friendlyBattlePrefabIndex,
						EntryHeight = friendlyBattleEntryHeight
					};
					if (message.isHistoricalMessage)
					{
						friendlyBattleData.Insert(0, friendlyBattleEntryData);
					}
					else
					{
						friendlyBattleData.Add(friendlyBattleEntryData);
					}
					if (recievedMessageIds == null)
					{
						recievedMessageIds = new List<string>();
					}
					if (readyForNewMessages && !recievedMessageIds.Contains(message.id))
					{
						AddData(friendlyBattleEntryData, message.isHistoricalMessage);
						if (!message.isHistoricalMessage)
						{
							ScrollToBottom(false);
							TweenInClanMessage(friendlyBattleEntryData);
						}
						StopAllCoroutines();
						if (gameObject.activeInHierarchy)
						{
							StartUpdateLoops();
						}
						if (pmc.mainMenu.currentTierPage != 3)
						{
							int unreadMessages = PlayerPrefs.GetInt("UnreadClanMessages", 0);
							unreadMessages++;
							pmc.mainMenu.pillLabels[3].text = unreadMessages.ToString();
							pmc.mainMenu.pills[3].gameObject.SetActive(true);
							PlayerPrefs.SetInt("UnreadClanMessages", unreadMessages);
						}
						if (message.isHistoricalMessage)
						{
							recievedMessageIds.Insert(0, message.id);
						}
						else
						{
							recievedMessageIds.Add(message.id);
						}
					}
					else if (!recievedMessageIds.Contains(message.id))
					{
						if (message.isHistoricalMessage)
						{
							recievedMessageIds.Insert(0, message.id);
							messageData.Insert(0, friendlyBattleEntryData);
						}
						else
						{
							recievedMessageIds.Add(message.id);
							messageData.Add(friendlyBattleEntryData);
						}
					}
					else if (message.isHistoricalMessage)
					{
						messageData.Insert(0, friendlyBattleEntryData);
					}
					else
					{
						messageData.Add(friendlyBattleEntryData);
					}
				}
			}
			else if (message.MessageHeader == "cancel")
			{
				if (loadedChallengeMessage != null && loadedChallengeMessage.targetSiegeMessageId == message.targetSiegeMessageId)
				{
					OnFriendlyBattleCancel();
					loadedChallengeMessage = null;
				}
				for (int i = 0; i < messageData.Count; i++)
				{
					FriendlyBattleEntryData bufferedEntry = messageData[i] as FriendlyBattleEntryData;
					if (bufferedEntry != null && bufferedEntry.Message.targetSiegeMessageId == message.targetSiegeMessageId)
					{
						messageData.RemoveAt(i);
						break;
					}
				}
				for (int j = 0; j < friendlyBattleData.Count; j++)
				{
					if (friendlyBattleData[j] != null && friendlyBattleData[j].Message.targetSiegeMessageId == message.targetSiegeMessageId)
					{
						friendlyBattleData.RemoveAt(j);
						break;
					}
				}
				for (int k = 0; k < entryData.Count; k++)
				{
					FriendlyBattleEntryData shownEntry = entryData[k] as FriendlyBattleEntryData;
					if (shownEntry != null && shownEntry.Message.targetSiegeMessageId == message.targetSiegeMessageId)
					{
						entryData.RemoveAt(k);
						break;
					}
				}
				ForceDisplayRefresh();
			}
		}

		/// <summary>
		/// Sends non-empty text as a chat message and clears the field. The input is closed in
		/// every case, even when nothing was sent.
		/// </summary>
		public void SendClanMessage()
		{
			if (GameMaster.instance == null || GameMaster.instance.pmc == null)
			{
				return;
			}
			PlayerModelCoordinator pmc = GameMaster.instance.pmc;
			if (!string.IsNullOrEmpty(messageInputField.text))
			{
				SiegeMessage message = new SiegeMessage
				{
					messageType = SiegeMessageType.Chat,
					MessageText = messageInputField.text
				};
				pmc.SendClanMessage(message);
				messageInputField.text = string.Empty;
			}
			ResetChatCanvas();
		}

		/// <summary>
		/// Touches only the rows currently in entryUIs; pooled rows get their time when they are
		/// next set up.
		/// </summary>
		public void UpdateChatMessageTimestamps()
		{
			foreach (VirtualListEntry entryUI in entryUIs)
			{
				ClanMessageUI clanMessageUI = entryUI as ClanMessageUI;
				if (clanMessageUI != null)
				{
					clanMessageUI.UpdateTime();
				}
				DonationRequestMessageUI donationRequestMessageUI = entryUI as DonationRequestMessageUI;
				if (donationRequestMessageUI != null)
				{
					donationRequestMessageUI.UpdateTimeStamp();
				}
				ClanReplayMessageUI clanReplayMessageUI = entryUI as ClanReplayMessageUI;
				if (clanReplayMessageUI != null)
				{
					clanReplayMessageUI.UpdateTime();
				}
				FriendlyBattleMessageUI friendlyBattleMessageUI = entryUI as FriendlyBattleMessageUI;
				if (friendlyBattleMessageUI != null)
				{
					friendlyBattleMessageUI.UpdateTime();
				}
			}
		}

		public void RefreshRemainingDonations()
		{
			foreach (VirtualListEntry entryUI in entryUIs)
			{
				DonationRequestMessageUI donationRequestMessageUI = entryUI as DonationRequestMessageUI;
				if (donationRequestMessageUI != null)
				{
					donationRequestMessageUI.RefreshUI();
				}
			}
		}

		/// <summary>
		/// Each processed action plays its gold and XP reward on the visible donation row whose
		/// request id matches. A request that is off screen gets no animation.
		/// </summary>
		public void AnimateDonationRewards(List<ProcessedAction> processedActions)
		{
			foreach (ProcessedAction processedAction in processedActions)
			{
				foreach (VirtualListEntry entryUI in entryUIs)
				{
					DonationRequestMessageUI donationRequestMessageUI = entryUI as DonationRequestMessageUI;
					if (donationRequestMessageUI == null)
					{
						continue;
					}
					DonationRequestEntryData donationRequestEntryData = donationRequestMessageUI.data as DonationRequestEntryData;
					if (donationRequestEntryData != null && donationRequestEntryData.Message.id == processedAction.donationRequestID)
					{
						donationRequestMessageUI.AnimateReward(processedAction.donationGoldReward, processedAction.donationXPReward);
					}
				}
			}
		}

		public void OnShowMoreButtonClick()
		{
			if (GameMaster.instance != null && GameMaster.instance.pmc != null)
			{
				PlayerModelCoordinator pmc = GameMaster.instance.pmc;
				// The clan screen opens only once the clan info request calls back with its
				// payload.
				new ClanInfoWebRequest().Send(pmc.playerClan.id, clanInfoPayload =>
				{
					pmc.mainMenu.clanScreen.ShowClanInfo(clanInfoPayload);
				});
			}
		}

		public void OnBrowseClick()
		{
			if (GameMaster.instance != null && GameMaster.instance.pmc != null)
			{
				// Browsing other clans is blocked while waiting for a friendly battle.
				if (waitingForFriendlyBattle)
				{
					GameMaster.instance.pmc.mainMenu.ShowFloatingText(ScriptLocalization.Get("FriendlyBattleWaitingError"), Color.white);
					return;
				}
				PlayerModelCoordinator pmc = GameMaster.instance.pmc;
				pmc.mainMenu.clanScreen.ShowClanBrowser();
			}
		}

		public void OnChatButtonPress()
		{
			messageInputField.transform.parent.gameObject.SetActive(true);
			openChatButton.gameObject.SetActive(false);
			requestButton.gameObject.SetActive(false);
			messageInputField.ActivateInputField();
			messageInputField.Select();
			TouchScreenKeyboard.hideInput = false;
			// The keyboard is kept so that OnGUI can pick up its finished text and send it.
			currentMobileKeyboard = TouchScreenKeyboard.Open(string.Empty);
		}

		/// <summary>
		/// Does nothing, not even updating the flag, when chatScroll is null. On the change from
		/// not ready to ready, it rebuilds the list from messageData, restores the scroll position
		/// or goes to the bottom, refreshes the share buttons and turns the donate buttons back on.
		/// </summary>
		public void SetReadyForMessages(bool isReady)
		{
			if (chatScroll != null)
			{
				if (isReady)
				{
					loadingImage.gameObject.SetActive(false);
					chatView.SetActive(true);
				}
				else
				{
					loadingImage.gameObject.SetActive(true);
					chatView.SetActive(false);
				}
				if (!readyForNewMessages && isReady)
				{
					disableOnScroll = false;
					Initialize(messageData);
					if (snapToTopFlag)
					{
						string oldestMessageId = ((recievedMessageIds != null && recievedMessageIds.Count > 0) ? recievedMessageIds[0] : string.Empty);
						snapToTopFlag = false;
						// Places the view so the rows seen before the load stay near the top: the
						// new height minus the old height minus the drag threshold, never below 0.
						float y = Mathf.Max(scrollRect.content.sizeDelta.y - oldContentHeight - loadHistoryDragHeight, 0f);
						scrollRect.content.anchoredPosition = new Vector2(scrollRect.content.anchoredPosition.x, y);
						if (oldestMessageId == lastOldestMessageId && GameMaster.instance != null && GameMaster.instance.pmc != null)
						{
							GameMaster.instance.pmc.mainMenu.ShowFloatingText(ScriptLocalization.Get("CantLoadMessages"));
						}
					}
					else
					{
						ScrollToBottom(true);
					}
					GameMaster.instance.pmc.mainMenu.battleScreen.replayPopup.RefreshShareButtons();
					SetDonateButtonInteractability(true);
				}
				// The flag is set last so that the check above sees the previous value.
				readyForNewMessages = isReady;
			}
		}

		public void ResetChatCanvas()
		{
			messageInputField.transform.parent.gameObject.SetActive(false);
			openChatButton.gameObject.SetActive(true);
			requestButton.gameObject.SetActive(true);
		}

		/// <summary>
		/// Reads the clan change time again, with the same repair as Show, and works out the same
		/// cooldown as Update. It shows the time remaining, or opens donation selection once the
		/// cooldown is over.
		/// </summary>
		public void OnDonateCardsPress()
		{
			if (GameMaster.instance == null || GameMaster.instance.pmc == null)
			{
				return;
			}
			PlayerModelCoordinator pmc = GameMaster.instance.pmc;
			TimeSpan requestCooldown = pmc.player.NextDonationRequestTime - GameMaster.instance.ClientTimeUTC();
			if (!DateTime.TryParseExact(PlayerPrefs.GetString("LatestClanJoinTime2", DateTime.MinValue.ToString("u")), "u", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out clanChangeTime) || (clanChangeTime - GameMaster.instance.ClientTimeUTC()).TotalDays >= 1.0)
			{
				clanChangeTime = GameMaster.instance.ClientTimeUTC().AddDays(-1.0);
				PlayerPrefs.SetString("LatestClanJoinTime2", clanChangeTime.ToString("u"));
			}
			TimeSpan clanChangeCooldown = clanChangeTime + TimeSpan.FromHours(GameMaster.instance.MetaRuleset.clanRuleset.ClanChangeDonationCooldown) - GameMaster.instance.ClientTimeUTC();
			TimeSpan donationCooldown = requestCooldown > clanChangeCooldown ? requestCooldown : clanChangeCooldown;
			if (donationCooldown.TotalSeconds > 0.0)
			{
				pmc.mainMenu.ShowFloatingText(string.Format(ScriptLocalization.Get("NextRequestAvailable"), UIStringUtils.TimeStringForSeconds(donationCooldown)), Color.white);
			}
			else
			{
				donationSelectionUI.Show(pmc);
			}
		}

		/// <summary>
		/// Returns true when any stored replay entry's ReplayID equals matchGUID.
		/// </summary>
		public bool HasSharedReplay(string matchGUID)
		{
			if (replayData != null)
			{
				foreach (ReplayMessageEntryData replayDatum in replayData)
				{
					if (replayData != null && replayDatum.Message.ReplayID == matchGUID)
					{
						return true;
					}
				}
			}
			return false;
		}

		public void OnFriendlyBattleButtonPress()
		{
			friendlyBattlePopup.SetActive(true);
			battleChallengeText.text = ScriptLocalization.Get("LetsFight");
			// Any open animation still running is killed first, so pressing again does not leave
			// two sequences fighting over the same properties.
			if (openSequence != null)
			{
				openSequence.Kill();
				openSequence = null;
			}
			openSequence = DOTween.Sequence();
			Image popupImage = friendlyBattlePopup.GetComponent<Image>();
			Transform popupContent = friendlyBattlePopup.transform.GetChild(0);
			Color color = popupImage.color;
			color.a = 0f;
			popupImage.color = color;
			// The backdrop fades from 0 to 0.75 alpha over 0.5 seconds while, through Join, the
			// content scales from 0.85 to 1 over 0.25 seconds.
			openSequence.Append(popupImage.DOFade(0.75f, 0.5f).SetEase(Ease.OutQuint));
			popupContent.localScale = Vector3.one * 0.85f;
			openSequence.Join(popupContent.DOScale(Vector3.one, 0.25f).SetEase(Ease.OutBack));
			openSequence.Play();
		}

		public void OnChallengePopupCancelPress()
		{
			friendlyBattlePopup.SetActive(false);
		}

		/// <summary>
		/// Sends the challenge as a JSON payload and switches the header to the waiting banner. It
		/// also locks main menu scrolling and greys out the battle buttons. loadedChallengeMessage
		/// is filled in later, when this player's "create" comes back through
		/// JoinFriendlyBattleReceived.
		/// </summary>
		public void OnChallengePopupSendPress()
		{
			Player player = GameMaster.instance.pmc.player;
			FriendlyBattleMessagePayload payload = new FriendlyBattleMessagePayload
			{
				InitiatorVictoryPoints = player.PlayerProgress.VictoryPoints,
				InitiatorTier = player.PlayerProgress.Tier,
				ChallengeText = battleChallengeText.text
			};
			string json = JsonConvert.SerializeObject(payload);
			new CreateFriendlyBattleQueuedWebRequest().Send(json);
			headerContainer.SetActive(false);
			friendlyBattleBanner.SetActive(true);
			friendlyBattleButton.SetActive(false);
			cancelBattleButton.SetActive(true);
			FriendlyBattleButtonLimiter.OnStartFriendlyBattleSearching();
			waitingForFriendlyBattle = true;
			friendlyBattlePopup.SetActive(false);
			PlayerModelCoordinator pmc = GameMaster.instance.pmc;
			pmc.mainMenu.SetScrollLock(true, -50);
			SetFriendlyBattleButtonsGreyscale(true);
		}

		/// <summary>
		/// The UI returns to idle first. A cancel is sent only if the server's copy of the
		/// challenge has already arrived.
		/// </summary>
		public void OnFriendlyBattleCancelPress()
		{
			OnFriendlyBattleCancel();
			if (loadedChallengeMessage != null)
			{
				loadedChallengeMessage.MessageHeader = "cancel";
				GameMaster.instance.pmc.SendClanMessage(loadedChallengeMessage);
				loadedChallengeMessage = null;
			}
		}

		/// <summary>
		/// Undoes the waiting state set in OnChallengePopupSendPress, without sending anything to
		/// the server.
		/// </summary>
		public void OnFriendlyBattleCancel()
		{
			headerContainer.SetActive(true);
			friendlyBattleBanner.SetActive(false);
			friendlyBattleButton.SetActive(true);
			cancelBattleButton.SetActive(false);
			FriendlyBattleButtonLimiter.OnStopFriendlyBattleSearching();
			waitingForFriendlyBattle = false;
			PlayerModelCoordinator pmc = GameMaster.instance.pmc;
			pmc.mainMenu.SetScrollLock(false, -50);
			SetFriendlyBattleButtonsGreyscale(false);
		}

		/// <summary>
		/// Applies the grey state to visible replay and battle rows, to the pooled rows in slots 4
		/// and 5, and to the replay popup, so recycled rows match when they are shown.
		/// </summary>
		public void SetFriendlyBattleButtonsGreyscale(bool isGreyscale)
		{
			foreach (VirtualListEntry entryUI in entryUIs)
			{
				ClanReplayMessageUI clanReplayMessageUI = entryUI as ClanReplayMessageUI;
				if (clanReplayMessageUI != null)
				{
					clanReplayMessageUI.SetButtonGreyscale(isGreyscale);
				}
				FriendlyBattleMessageUI friendlyBattleMessageUI = entryUI as FriendlyBattleMessageUI;
				if (friendlyBattleMessageUI != null)
				{
					friendlyBattleMessageUI.SetButtonGreyscale(isGreyscale);
				}
			}
			if (disabledPrefabs != null && disabledPrefabs.Count > 3 && disabledPrefabs[replayPrefabIndex] != null)
			{
				foreach (VirtualListEntry item in disabledPrefabs[replayPrefabIndex])
				{
					ClanReplayMessageUI clanReplayMessageUI = item as ClanReplayMessageUI;
					if (clanReplayMessageUI != null)
					{
						clanReplayMessageUI.SetButtonGreyscale(isGreyscale);
					}
				}
			}
			if (disabledPrefabs != null && disabledPrefabs.Count > 3 && disabledPrefabs[friendlyBattlePrefabIndex] != null)
			{
				foreach (VirtualListEntry item in disabledPrefabs[friendlyBattlePrefabIndex])
				{
					FriendlyBattleMessageUI friendlyBattleMessageUI = item as FriendlyBattleMessageUI;
					if (friendlyBattleMessageUI != null)
					{
						friendlyBattleMessageUI.SetButtonGreyscale(isGreyscale);
					}
				}
			}
			replayPopup.SetButtonGreyscale(isGreyscale);
		}

		/// <summary>
		/// Ticks once per second of scaled game time while GameMaster, pmc and player exist. It
		/// shows "OpenNow" when the chest can be collected, otherwise the time until the chest
		/// window ends or, once it has ended, the time until the next reset.
		/// </summary>
		private IEnumerator DoCountdownUpdate()
		{
			while (GameMaster.instance != null && GameMaster.instance.pmc != null && GameMaster.instance.pmc.player != null)
			{
				PlayerModelCoordinator pmc = GameMaster.instance.pmc;
				DateTime now = GameMaster.instance.ClientTimeUTC();
				if (pmc.playerClan.IsClanChestReady(GameMaster.instance.MetaRuleset.clanRuleset) && pmc.player.LastClanChestOpenPeriod < pmc.playerClan.ChestNextResetTime && pmc.player.ClanJoinDate < pmc.playerClan.ChestNextResetTime.AddDays(-7.0))
				{
					countdownLabel.text = ScriptLocalization.Get("OpenNow");
				}
				else
				{
					TimeSpan nextChestIn;
					if (now < pmc.playerClan.ChestEndTime)
					{
						nextChestIn = pmc.playerClan.ChestEndTime - now;
						// RefreshClanBanner runs only when the window flips between open and
						// closed, not on every tick.
						if (!chestCurrent)
						{
							RefreshClanBanner();
						}
						chestCurrent = true;
						countdownLabel.text = string.Format(ScriptLocalization.Get("EndsIn"), UIStringUtils.TimeStringForSeconds(nextChestIn));
					}
					else
					{
						nextChestIn = pmc.playerClan.ChestNextResetTime - now;
						if (chestCurrent)
						{
							RefreshClanBanner();
						}
						chestCurrent = false;
						countdownLabel.text = string.Format(ScriptLocalization.Get("StartsIn"), UIStringUtils.TimeStringForSeconds(nextChestIn));
					}
				}
				yield return new WaitForSeconds(1f);
			}
		}
	}
}
