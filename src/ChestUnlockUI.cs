/*
 * Shows one chest slot's state and refreshes it once per second. Initialize binds the coordinator,
 * slot and slot index, swaps in the rarity's chest visual, and restarts the DoChestUpdate
 * coroutine if the object is active. On each tick, UpdateChest works out isUnlocking and
 * isUnlocked from the slot and the client clock, fills the labels, and starts or stops the looping
 * DOTween sequences. SetAllDynamicElements then toggles the three object groups to match those
 * flags. Each sequence field changes together with its *Playing flag, because the Play and Stop
 * methods always set both.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using TMPro;
using UnityEngine.UI;

using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using System;


public class ChestUnlockUI : MonoBehaviour
{
	/// <summary>
	/// The three groups show a chest waiting in its slot, a countdown in progress, and a chest
	/// ready to open; SetAllDynamicElements decides which group is active.
	/// </summary>
	public GameObject[] enableOnChestInSlot;
	public GameObject[] enableOnChestCountdown;
	public GameObject[] enableOnChestUnlocked;

	public TextMeshProUGUI countdownTimerLabel;
	public TextMeshProUGUI gemsToUnlockLabel;
	public TextMeshProUGUI timeToOpenLabel;

	public ChestUI chestUI;
	public Image countdownMask;
	public ParticleSystem dustEffect;
	public string recieveChestSound;
	public Sequence chestOpenBounceSequence;
	public Sequence chestOpenSequence;
	public Sequence tabOpenSequence;
	public Sequence tabOpenContainerSequence;

	public AnimationCurve chestBounceEase;
	public AnimationCurve openChestTabEase;
	public AnimationCurve startChestCountdownTabPunch;

	public RectTransform countdownInProgressFlash;
	public RectTransform chestParent;

	Sequence countdownSequence;

	public ChestSlot chestSlot;
	/// <summary>
	/// Slot position passed to the coordinator when asking for this chest's time to open.
	/// </summary>
	int index;
	private PlayerModelCoordinator pmc;
	private Coroutine chestUpdateCoroutine;
	private bool countdownSequencePlaying;
	private bool chestOpenSequencePlaying;
	private Vector2 chestStartPos;
	private Vector3 chestStartScale;
	private RectTransform chestTabRect;
	/// <summary>
	/// After each tick this mirrors chestSlot.IsUnlocking; both flags are cleared when there is no
	/// slot.
	/// </summary>
	private bool isUnlocked;
	private bool isUnlocking;

	void Awake()
	{
		// The open animation moves and scales chestParent with relative tweens, so the resting
		// values are captured once here and Initialize restores them.
		chestStartPos = chestParent.anchoredPosition;
		chestStartScale = chestParent.localScale;

		// Requires enableOnChestCountdown to have at least four elements; element 3 is the tab
		// that PlayCountdownAnim punches.
		chestTabRect = enableOnChestCountdown[3].GetComponent<RectTransform>();
	}

	public void Initialize(PlayerModelCoordinator coordinator, ChestSlot chest, int chestIndex, bool showEffects = false)
	{
		pmc = coordinator;
		chestSlot = chest;
		index = chestIndex;

		chestParent.anchoredPosition = chestStartPos;
		chestParent.localScale = chestStartScale;

		// ReplaceChestUI returns the visual to use; with no SpriteManager or no chest, the
		// existing chestUI is kept.
		if (SpriteManager.instance && chest != null)
			chestUI = SpriteManager.instance.ReplaceChestUI(chest.Rarity, 0, chestUI);

		countdownMask.sprite = chestUI.GetImageSprite();

		if (showEffects)
		{
			dustEffect.Play();
			AudioManager.instance.PlayUISound(recieveChestSound, 1f);
		}

		if (gameObject.activeInHierarchy)
		{
			// Stopping the previous loop first keeps a repeated Initialize from running two
			// refresh loops at once.
			if (chestUpdateCoroutine != null)
			{
				StopCoroutine(chestUpdateCoroutine);
			}
			chestUpdateCoroutine = StartCoroutine(DoChestUpdate());
		}
	}

	IEnumerator DoChestUpdate()
	{
		while (true)
		{
			if (chestSlot != null)
			{
				UpdateChest();
			}
			else
			{
				// With no slot, both flags are cleared so that SetAllDynamicElements turns off
				// every group.
				isUnlocking = false;
				isUnlocked = false;
				chestUI.gameObject.SetActive(false);
			}

			SetAllDynamicElements();

			yield return new WaitForSeconds(1f);
		}
	}

	void UpdateChest()
	{
		if (gameObject == null || chestSlot == null)
		{
			isUnlocked = false;
			return;
		}
		// Returning early here leaves isUnlocking and the animations as they were on the previous
		// tick.
		if (GameMaster.instance == null || GameMaster.instance.MetaRuleset == null)
		{
			isUnlocked = false;
			return;
		}

		chestUI.gameObject.SetActive(true);

		// There are three cases: not yet unlocking shows the full time to open; unlocking and
		// unlocked plays the open animation; unlocking but not finished shows the countdown and
		// the gem cost.
		if (chestSlot.IsUnlocking == true)
		{
			isUnlocking = true;
			if (chestSlot.IsUnlocked(GameMaster.instance.MetaRuleset, pmc.player, GameMaster.instance.ClientTimeUTC()))
			{
				countdownInProgressFlash.gameObject.SetActive(false);

				// isUnlocked doubles as a latch so the tutorial event fires once per unlock.
				if (isUnlocked == false)
				{
					isUnlocked = true;
					if (TutorialUI.instance != null)
						TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialFirstMetagame, TutorialUI.TutorialAction.ChestUnlocked);
				}

				StopCountdownAnim();

				// PlayChestOpenAnim kills and rebuilds its sequences, so without this guard the
				// looping animation would restart every second.
				if (!chestOpenSequencePlaying)
					PlayChestOpenAnim();
			}
			else
			{
				countdownInProgressFlash.gameObject.SetActive(true);
				if (chestOpenSequencePlaying)
					StopChestOpenAnim();

				// Without a coordinator, the labels and the countdown animation are skipped for
				// this tick.
				if (pmc == null)
					return;

				TimeSpan timeToOpen = pmc.TimeToOpenChestSlot(index);
				countdownTimerLabel.text = UIStringUtils.TimeStringForSeconds(timeToOpen, true, true);
				gemsToUnlockLabel.text = chestSlot.GemsToOpen(GameMaster.instance.MetaRuleset, pmc.player, GameMaster.instance.ClientTimeUTC()).ToString();

				if (!countdownSequencePlaying)
					PlayCountdownAnim();
			}
		}
		else
		{
			isUnlocked = false;
			countdownInProgressFlash.gameObject.SetActive(false);
			if (chestOpenSequencePlaying)
				StopChestOpenAnim();
			if (countdownSequencePlaying)
				StopCountdownAnim();

			if (pmc == null)
				return;

			timeToOpenLabel.text = UIStringUtils.TimeStringForSeconds(pmc.TimeToOpenChestSlot(index), false, true);
		}
	}

	public void PlayCountdownAnim()
	{
		// Killing first means a repeated call never leaves an older infinite loop alive.
		StopCountdownAnim();

		// The punch tweens are not stored, so StopCountdownAnim cannot cut them short; they end by
		// themselves after 0.4 s and 0.45 s.
		chestTabRect.DOPunchPosition(new Vector3(0, 10, 0), 0.4f).SetEase(startChestCountdownTabPunch);
		chestTabRect.DOPunchScale(new Vector3(0.1f, 0.1f, 0.1f), 0.45f).SetEase(startChestCountdownTabPunch);

		countdownSequence = DOTween.Sequence();

		// The flash is reset to x = 0 and slides to x = 300 over 3 s. The -1 loop count repeats it
		// forever, and each loop restarts from 0.
		countdownInProgressFlash.anchoredPosition = new Vector2(0, countdownInProgressFlash.anchoredPosition.y);
		Tweener flashTween = countdownInProgressFlash.DOAnchorPosX(300, 3f).SetEase(Ease.Linear);
		countdownSequence.Append(flashTween);

		countdownSequence.SetLoops(-1);
		countdownSequencePlaying = true;
	}

	void StopCountdownAnim()
	{
		if (countdownSequence != null)
		{
			// Kill(false) does not jump to end values, so the flash stays where it stopped;
			// UpdateChest hides it in both of the other states.
			countdownSequence.Kill(false);
			countdownSequence = null;
		}
		countdownSequencePlaying = false;
	}

	public void PlayChestOpenAnim()
	{
		StopChestOpenAnim();

		// Yoyo loops play each pass forward and then in reverse. The chest waits 0.3 s, then
		// scales toward (0.5, 1.5) over 0.25 s while rising 20 units from 0.15 s to 0.4 s, so one
		// forward pass lasts 0.7 s.
		chestOpenSequence = DOTween.Sequence().SetLoops(-1, LoopType.Yoyo);
		chestOpenBounceSequence = DOTween.Sequence();

		tabOpenContainerSequence = DOTween.Sequence().SetLoops(-1, LoopType.Yoyo);
		tabOpenSequence = DOTween.Sequence().SetLoops(-1, LoopType.Yoyo);

		// The tab waits 0.55 s, then rises 10 units in 0.15 s; this needs at least two elements in
		// enableOnChestUnlocked.
		tabOpenSequence.AppendInterval(0.55f);
		Tweener tabBounce = enableOnChestUnlocked[1].GetComponent<RectTransform>().DOAnchorPos(new Vector2(0, 10), 0.15f).SetEase(Ease.OutCubic).SetRelative();
		tabOpenSequence.Append(tabBounce);

		Tweener chestScaleUp = chestParent.DOScale(new Vector2(0.5f, 1.5f), 0.25f).SetEase(chestBounceEase);
		chestOpenBounceSequence.Append(chestScaleUp);

		Tweener chestMoveUp = chestParent.DOAnchorPos(new Vector2(0, 20), 0.25f).SetEase(Ease.OutCubic).SetRelative();
		chestOpenBounceSequence.Insert(0.15f, chestMoveUp);

		chestOpenSequence.AppendInterval(0.3f);
		chestOpenSequence.Append(chestOpenBounceSequence);

		tabOpenContainerSequence.Append(tabOpenSequence);

		chestOpenSequencePlaying = true;
	}
	/// <summary>
	/// chestOpenSequence and tabOpenContainerSequence are killed here, with the sequences they hold.
	/// </summary>
	void StopChestOpenAnim()
	{
		if (chestOpenSequence != null)
		{
			// A kill mid-bounce leaves chestParent displaced and stretched; only Initialize puts
			// it back to the captured values.
			chestOpenSequence.Kill(false);
			chestOpenSequence = null;
		}
		if (tabOpenContainerSequence != null)
		{
			tabOpenContainerSequence.Kill(false);
			tabOpenContainerSequence = null;
		}
		chestOpenSequencePlaying = false;
	}

	public void SetAllDynamicElements()
	{
		// Example: a slot that is unlocking but not yet unlocked leaves only the countdown group
		// on.
		foreach (GameObject go in enableOnChestInSlot)
			go.SetActive((chestSlot != null) && !isUnlocking);
		foreach (GameObject go in enableOnChestCountdown)
			go.SetActive((chestSlot != null) && isUnlocking && !isUnlocked);
		foreach (GameObject go in enableOnChestUnlocked)
			go.SetActive((chestSlot != null) && isUnlocking && isUnlocked);
		// This runs after the loop and overrides it, so element 0 stays visible whenever a chest
		// is present, even during the countdown or when unlocked.
		enableOnChestInSlot[0].SetActive(chestSlot != null);
	}

	void OnDestroy()
	{
		StopAllCoroutines();
	}
}
