// The host's part, not the engine: builds by hand the scene that the engine would load from its files.
// Engine-type fields left unset get a child named after the field (Fill); the rest is wired here.
using System;
using System.Collections.Generic;
using System.Reflection;
using Dalvodor.Siege.Game;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Dalvodor.Siege.Example
{
	/// <summary>
	/// Holds what Build creates. Program uses only root; the other fields are set during Build so
	/// their components can be reached without searching the tree.
	/// </summary>
	public class Scene
	{
		public GameObject root;
		public GameMaster gameMaster;
		public PlayerModelCoordinator pmc;
		public MainMenu mainMenu;
		public ClanHubUI clanHub;
		public ClanChestUI clanChest;
		public TutorialUI tutorial;
		public ChallengeProgressUI challengeProgress;
	}

	/// <summary>
	/// Add makes a child holding a component and runs Fill on it. The caller then wires what Fill
	/// cannot: game types, arrays, colours and sizes. Find later locates objects by name for
	/// Program's commands.
	/// </summary>
	public static class SceneBuilder
	{
		/// <summary>Builds the scene under an inactive root; activate the root to start it.</summary>
		public static Scene Build(string serverUrl, string playerId)
		{
			// The root is named Canvas and sized 1080 by 1920. Find looks only below it, so no
			// command can name the root itself.
			var scene = new Scene { root = new GameObject("Canvas") };
			GameObject root = scene.root;
			// Stays inactive while the fields below are wired; Program activates it right after
			// Build returns.
			root.SetActive(false);
			root.AddComponent<Canvas>();
			root.transform.sizeDelta = new Vector2(1080f, 1920f);
			// Inactive holder for the row and chest templates, so they sit in the tree without
			// being shown.
			GameObject prefabs = Child(root, "Prefabs", false);

			scene.gameMaster = Add<GameMaster>(root, "GameMaster");
			scene.gameMaster.serverUrl = serverUrl;
			scene.gameMaster.playerId = playerId;
			// Added directly rather than through Add, so Fill never runs on it. Its mainMenu is
			// set by hand below, and other code reaches it as GameMaster.instance.pmc.
			scene.pmc = scene.gameMaster.gameObject.AddComponent<PlayerModelCoordinator>();
			scene.gameMaster.pmc = scene.pmc;

			SpriteManager sprites = Add<SpriteManager>(root, "SpriteManager");
			// GetFields() with no flags lists public fields. Each one typed Sprite gets a new
			// Sprite named after the field; arrays and lists are set one by one below.
			foreach (FieldInfo field in typeof(SpriteManager).GetFields())
			{
				if (field.FieldType == typeof(Sprite))
					field.SetValue(sprites, new Sprite { name = field.Name });
			}
			sprites.grayscaleMat = new Material { name = "Grayscale", mainTexture = new Texture2D() };
			sprites.cardRarityColor = new[] { Color.white, new Color(0.3f, 0.8f, 0.3f), new Color(0.3f, 0.5f, 1f), new Color(1f, 0.6f, 0.1f), new Color(0.8f, 0.2f, 0.9f) };
			// Nine sprites, Card0 to Card8. Donation rows index this array by
			// (int)RequestedCardId, so card ids must stay within 0 to 8.
			sprites.cardSprites = Sprites("Card", 9);
			sprites.clanIcons = new List<Sprite>(Sprites("ClanIcon", 4));
			sprites.clanBorders = new List<Sprite>(Sprites("ClanBorder", 4));
			sprites.clanBackgrounds = new List<Sprite>(Sprites("ClanBackground", 4));
			// Four slots, filled at (int)chestId for each ChestId value, so every value must cast
			// to 0 to 3. Each template lives under Prefabs and is named Chest plus the value's
			// name.
			sprites.chestPrefabs = new ChestUI[4];
			foreach (Dalvodor.Siege.SharedDataDefinitions.ChestId chestId in Enum.GetValues(typeof(Dalvodor.Siege.SharedDataDefinitions.ChestId)))
				sprites.chestPrefabs[(int)chestId] = Chest(prefabs, "Chest" + chestId);

			AudioManager audio = Add<AudioManager>(root, "AudioManager");
			// The only clip is named ReceiveChest, the same name ChestSlot gives each slot's
			// recieveChestSound. PlayUISound plays nothing for a name it does not find.
			audio.uiSounds = new[] { new AudioClip { name = "ReceiveChest" } };
			scene.tutorial = Add<TutorialUI>(root, "TutorialUI");
			scene.tutorial.hintPopup.SetActive(false);
			Add<StandaloneInputModule>(root, "EventSystem").gameObject.AddComponent<EventSystem>();

			MainMenu menu = scene.mainMenu = Add<MainMenu>(root, "MainMenu");
			// Other code reaches the menu as GameMaster.instance.pmc.mainMenu, as ClanInfoUI and
			// the donation rows do, so this link must be set.
			scene.pmc.mainMenu = menu;
			menu.floatingTextLabel.gameObject.SetActive(false);
			// The limiter toggles the Button found on its own object at call time, so the Button
			// must be added to this same child.
			Add<FriendlyBattleButtonLimiter>(menu.gameObject, "BattleButton").gameObject.AddComponent<Button>();
			// Four pills under the tab bar, each with a label child at the same index; all of them
			// start hidden.
			menu.pills = new Image[4];
			menu.pillLabels = new TextMeshProUGUI[4];
			for (int i = 0; i < 4; i++)
			{
				menu.pills[i] = Add<Image>(menu.tabBar.gameObject, "Pill" + i);
				menu.pillLabels[i] = Add<TextMeshProUGUI>(menu.pills[i].gameObject, "PillLabel" + i);
				menu.pills[i].gameObject.SetActive(false);
			}
			menu.chestSlots = new ChestUnlockUI[4];
			for (int i = 0; i < 4; i++)
				menu.chestSlots[i] = ChestSlot(menu.gameObject, "ChestSlot" + i);
			BuildChallenges(scene, menu.gameObject);

			// The profile, unlock popup, info panel and battle screen all start inactive.
			menu.playerProfileUI = Add<PlayerProfileUI>(menu.gameObject, "PlayerProfile", false);
			menu.unlockChestPopup = Add<UnlockChestPopup>(menu.gameObject, "UnlockChestPopup", false);
			menu.unlockChestPopup.chestUI = Chest(Child(menu.unlockChestPopup.gameObject, "ChestContainer"), "Chest");
			menu.infoPanel = Add<InfoPanel>(menu.gameObject, "InfoPanel", false);
			menu.battleScreen = Add<BattleScreen>(menu.gameObject, "BattleScreen", false);
			menu.battleScreen.replayPopup = Add<ClanReplayPopupUI>(menu.battleScreen.gameObject, "ReplayPopup");
			// RefreshShareButtons shows the share button only while the player has a clan and the
			// hub reports this id as not yet shared.
			menu.battleScreen.replayPopup.matchGUID = "match-2";

			menu.clanScreen = Add<ClanScreen>(menu.gameObject, "ClanScreen");
			menu.clanScreen.clanInfo = Add<ClanInfoUI>(menu.clanScreen.gameObject, "ClanInfo", false);
			// Order matters here: BuildClanHub reads menu.battleScreen.replayPopup and
			// BuildClanChest reads menu.clanScreen.clanInfo, and both are set above.
			scene.clanHub = menu.clanScreen.clanHub = BuildClanHub(menu, prefabs);
			scene.clanChest = menu.clanScreen.clanChest = BuildClanChest(menu, prefabs);
			// A plain inactive object; ShowClanBrowser activates it and hides the hub.
			menu.clanScreen.clanBrowser = Child(menu.clanScreen.gameObject, "ClanBrowser", false);
			return scene;
		}

		static ClanHubUI BuildClanHub(MainMenu menu, GameObject prefabs)
		{
			GameObject hubObject = Child(menu.clanScreen.gameObject, "ClanHub", false);
			ClanHubUI hub = hubObject.AddComponent<ClanHubUI>();
			hub.chatView = Child(hubObject, "ChatView");
			// Both fields point to one ScrollRect, whose viewport is 1200 high.
			hub.scrollRect = hub.chatScroll = Scroll(hub.chatView, "ChatScroll", 1200f);
			hub.onlineMembersLabel = Add<TextMeshProUGUI>(Child(hubObject, "OnlineMembers"), "onlineMembersLabel");
			hub.messageInputField = Add<InputField>(Child(hubObject, "ChatInput", false), "messageInputField");
			hub.friendlyBattlePopup = Add<Image>(hubObject, "FriendlyBattlePopup", false).gameObject;
			Child(hub.friendlyBattlePopup, "Panel");
			hub.donateButtonIcon = Add<Image>(hubObject, "DonateButtonIcon");
			hub.donateButtonIcon.gameObject.AddComponent<UIBouncer>();
			hub.donateButtonIcon.gameObject.AddComponent<UIScaler>();
			hub.donationSelectionUI = Add<DonationSelectionUI>(hubObject, "DonationSelection", false);
			hub.replayPopup = menu.battleScreen.replayPopup;
			// Runs after the hand wiring because Fill skips fields that are not null. It creates
			// children only for the hub's remaining GameObject and engine-component fields.
			Fill(hub);
			// These two are read after Fill, so hiding them must follow it.
			hub.friendlyBattleBanner.SetActive(false);
			hub.cancelBattleButton.SetActive(false);
			// The same heights as the DonationRow, ActivityRow, ReplayRow and BattleRow templates
			// below.
			hub.donationRequestEntryHeight = 160f;
			hub.clanActivityEntryHeight = 60f;
			hub.clanReplayEntryHeight = 140f;
			hub.friendlyBattleEntryHeight = 140f;
			hub.entrySpacing = 10f;
			hub.collectColor = new Color(1f, 0.8f, 0.2f);
			hub.inProgressColor = new Color(0.4f, 0.4f, 0.4f);
			// Each template is built under the inactive Prefabs object, 1000 wide at the height
			// given.
			hub.playerMessagePrefab = Row<ClanMessageUI>(prefabs, "PlayerChatRow", 100f);
			hub.memberMessagePrefab = Row<ClanMessageUI>(prefabs, "MemberChatRow", 100f);
			hub.joinLeaveMessagePrefab = Row<ClanJoinLeaveMessageUI>(prefabs, "ActivityRow", 60f);
			hub.donationRequestPrefab = Row<DonationRequestMessageUI>(prefabs, "DonationRow", 160f);
			// Registers the template's donate button with ButtonLimiter, so DisableServerButtons
			// and EnableServerButtons toggle it.
			hub.donationRequestPrefab.donateButton.gameObject.AddComponent<ButtonLimiter>();
			hub.donationRequestPrefab.rewardPopup.SetActive(false);
			hub.replayMessagePrefab = Row<ClanReplayMessageUI>(prefabs, "ReplayRow", 140f);
			hub.friendlyBattleMessagePrefab = Row<FriendlyBattleMessageUI>(prefabs, "BattleRow", 140f);
			// Holds all six templates, in this order.
			hub.entryPrefabs = new VirtualListEntry[] { hub.playerMessagePrefab, hub.memberMessagePrefab, hub.joinLeaveMessagePrefab, hub.donationRequestPrefab, hub.replayMessagePrefab, hub.friendlyBattleMessagePrefab };
			return hub;
		}

		static ClanChestUI BuildClanChest(MainMenu menu, GameObject prefabs)
		{
			GameObject chestObject = Child(menu.clanScreen.gameObject, "ClanChest", false);
			ClanChestUI chest = chestObject.AddComponent<ClanChestUI>();
			chest.scrollRect = Scroll(chestObject, "MemberScroll", 800f);
			// Shares the ClanScreen's info page, so clanScreen.clanInfo must be set before this
			// runs.
			chest.clanInfoUI = menu.clanScreen.clanInfo;
			chest.defaultEntryHeight = 80f;
			chest.entrySpacing = 4f;
			chest.collectColor = new Color(1f, 0.8f, 0.2f);
			chest.inProgressColor = new Color(0.4f, 0.4f, 0.4f);
			// Also runs after the hand wiring, so only fields still null get children.
			Fill(chest);
			ClanChestProgressEntryUI row = Row<ClanChestProgressEntryUI>(prefabs, "MemberRow", 80f);
			row.leaderColor = new Color(1f, 0.8f, 0.2f);
			row.moderatorColor = new Color(0.5f, 0.8f, 1f);
			// A single row template, MemberRow, 80 high like defaultEntryHeight.
			chest.entryPrefabs = new VirtualListEntry[] { row };
			return chest;
		}

		static void BuildChallenges(Scene scene, GameObject menu)
		{
			ChallengesUI challenges = Add<ChallengesUI>(menu, "ChallengesUI");
			ChallengeProgressUI progress = scene.challengeProgress = challenges.challengeProgressUI = Add<ChallengeProgressUI>(challenges.gameObject, "ChallengeProgress");
			// Seven dividers named Divider1 to Divider7, so each name's number equals the
			// milestone i + 1 that ChallengeProgressUI.Show gives divider i.
			progress.dividers = new ChallengeProgressDivider[7];
			for (int i = 0; i < progress.dividers.Length; i++)
			{
				ChallengeProgressDivider divider = progress.dividers[i] = Add<ChallengeProgressDivider>(progress.gameObject, "Divider" + (i + 1));
				divider.rewardDisplayPopup.SetActive(false);
				// Each divider's reward chest sits in an inactive ChestContainer inside its hidden
				// popup.
				divider.rewardChestPopup = Chest(Child(divider.rewardDisplayPopup, "ChestContainer", false), "Chest");
			}
		}

		static ChestUnlockUI ChestSlot(GameObject parent, string name)
		{
			GameObject slotObject = Child(parent, name);
			ChestUnlockUI slot = slotObject.AddComponent<ChestUnlockUI>();
			// Three groups of children, holding two, four and two objects, all created active.
			slot.enableOnChestInSlot = new[] { Child(slotObject, "SlotFrame"), Child(slotObject, "TimeToOpenTab") };
			slot.enableOnChestCountdown = new[] { Child(slotObject, "CountdownTimer"), Child(slotObject, "GemsButton"), Child(slotObject, "CountdownFlash"), Child(slotObject, "CountdownTab") };
			slot.enableOnChestUnlocked = new[] { Child(slotObject, "OpenLabel"), Child(slotObject, "OpenTab") };
			slot.recieveChestSound = "ReceiveChest";
			Fill(slot);
			// Reads chestParent, which Fill supplies when it is unset, so this line must follow
			// Fill.
			slot.chestUI = Chest(Child(slot.chestParent.gameObject, "ChestContainer"), "Chest");
			return slot;
		}

		static ChestUI Chest(GameObject parent, string name)
		{
			// The open image starts hidden; the closed one gets an Image whose sprite carries the
			// chest's name.
			ChestUI chest = Add<ChestUI>(parent, name);
			chest.imageOpen.SetActive(false);
			chest.imageClosed.AddComponent<Image>().sprite = new Sprite { name = name };
			chest.disableWhenGray = new[] { Child(chest.gameObject, "Shine") };
			return chest;
		}

		static T Row<T>(GameObject prefabs, string name, float height) where T : VirtualListEntry, new()
		{
			// For example, Row<ClanChestProgressEntryUI>(prefabs, "MemberRow", 80f) gives a 1000
			// by 80 template under Prefabs.
			T row = Add<T>(prefabs, name);
			row.transform.sizeDelta = new Vector2(1000f, height);
			return row;
		}

		static ScrollRect Scroll(GameObject parent, string name, float viewportHeight)
		{
			ScrollRect scroll = Add<ScrollRect>(parent, name);
			// The viewport is a child of the ScrollRect and the content a child of the viewport.
			// Program's scroll command moves content.anchoredPosition.y.
			scroll.viewport = Child(scroll.gameObject, "Viewport").transform;
			scroll.viewport.sizeDelta = new Vector2(1080f, viewportHeight);
			scroll.content = Child(scroll.viewport.gameObject, "Content").transform;
			return scroll;
		}

		static Sprite[] Sprites(string name, int count)
		{
			// Named by index, so Sprites("ClanIcon", 4) gives ClanIcon0 to ClanIcon3.
			var sprites = new Sprite[count];
			for (int i = 0; i < count; i++)
				sprites[i] = new Sprite { name = name + i };
			return sprites;
		}

		static GameObject Child(GameObject parent, string name, bool active = true)
		{
			var child = new GameObject(name);
			// Parented before SetActive. An inactive child keeps its whole subtree off.
			child.transform.SetParent(parent.transform);
			child.SetActive(active);
			return child;
		}

		/// <summary>A child with the component, its own engine-type fields filled.</summary>
		static T Add<T>(GameObject parent, string name, bool active = true) where T : Component, new()
		{
			// Fill runs at once, so the caller gets the component with its unset engine-type
			// fields already given children. Game-type and array fields are left for the caller.
			T component = Child(parent, name, active).AddComponent<T>();
			Fill(component);
			return component;
		}

		/// <summary>Gives each unset GameObject or engine component field a child named after the field.</summary>
		static void Fill(Component component)
		{
			// Components whose type comes from Component's own assembly are left as they are.
			if (component.GetType().Assembly == typeof(Component).Assembly)
				return;
			// Only public instance fields; private and static ones are never touched.
			foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
			{
				Type type = field.FieldType;
				// A field that is already set is kept.
				if (field.GetValue(component) != null)
					continue;
				if (type == typeof(GameObject))
				{
					field.SetValue(component, Child(component.gameObject, field.Name));
				}
				else if (typeof(Component).IsAssignableFrom(type) && type.Assembly == typeof(Component).Assembly)
				{
					GameObject child = Child(component.gameObject, field.Name);
					field.SetValue(component, typeof(Transform).IsAssignableFrom(type) ? child.transform : typeof(GameObject).GetMethod("AddComponent").MakeGenericMethod(type).Invoke(child, null));
				}
			}
		}

		/// <summary>The GameObject of that name, or of that path of names, below root.</summary>
		public static GameObject Find(GameObject root, string path)
		{
			GameObject found = root;
			// Each segment is searched anywhere below the previous match, not just among direct
			// children. For example, "ChestSlot2/Chest" finds ChestSlot2, then the first Chest
			// anywhere inside it. The result is null as soon as a segment matches nothing.
			foreach (string name in path.Split('/'))
			{
				found = FindBelow(found, name);
				if (found == null)
					return null;
			}
			return found;
		}

		static GameObject FindBelow(GameObject parent, string name)
		{
			// The search is depth-first in child order: a child's whole subtree is searched before
			// its next sibling. With duplicate names, such as the Chest under every slot, a bare
			// name returns the first one met. Nothing checks activity, so inactive objects are
			// found too.
			for (int i = 0; i < parent.transform.childCount; i++)
			{
				GameObject child = parent.transform.GetChild(i).gameObject;
				if (child.name == name)
					return child;
				GameObject below = FindBelow(child, name);
				if (below != null)
					return below;
			}
			return null;
		}
	}
}
