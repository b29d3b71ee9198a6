using System;
using System.Collections.Generic;
using System.Reflection;
using A2m.Server;
using UnityEngine;

// The game's HUD: the root of the in-game interface. It owns the menus (UIMenu fields, one per
// window, also found by name in Menus): opening one instantiates its prefab (a hidden child of the
// HUD of that name, or the asset bundle of that name) under the main window, closing one destroys
// it again; buttons open and close menus by name with the messages OpenMenu / QuitMenu.
public partial class HUDWindow : MonoBehaviour
{
	public delegate void MenuInstantiateEventHandler(string menuName, object data);
	public delegate void CollectIdolEventHandler();

	public enum PrefabLoadMode { Equipped, SetEquipped, Inventory }

	// How item prefabs are loaded (GlobalSettings.PrefabModes; a debug setting, 0 = full).
	[NonSerialized] public int PrefabMode = GlobalSettings.PrefabModes.full;

	public event MenuInstantiateEventHandler MenuInstantiateDone;
	public event MenuInstantiateEventHandler MenuDestroyedDone;
	public event CollectIdolEventHandler CollectIdol;

	// ---- Menus ----
	public UIMenu AbuseReport, AchievementCompleteNotification, AchievementShowCase, AchievementWindow,
		ActivityHubQuestTrackerRollOver, AutoGroupGamesMenu, BadgeCompletedPopup, BugReport, CashShop,
		ChangeAllegianceMenu, Chat, ChatTrade, ClosingNotificationMenu, CompanionDialog, ConfirmationMsg,
		ContextualPopupMenu, DialogBox, EightBitMode, EmotesWheel, EventPopupMenu, FailableQuestMenu, GameBoard,
		GiftCardMenu, GiftReceiving, GuestPassExpired, Hands, InspectMenu, InstantMembershipBuy, InstantPassBuy,
		InteractionButtons, Inventory, Launcher, LeaderBoard, LevelUpMenu, LevelsSelectionMenu, LootZone,
		LoyaltyMenu, Mail, Message, Meter, MigrationNotificationMenu, MonkeyBlastHud, NcMallPurchaseConfirmationMenu,
		NewCashShopItemMenu, NotificationInfoContainer, OptionsMenu, PetBattleArena, PetBattleArenaMatchMaking,
		PetBattlePetsCardMenu, PopupMsg, PowerJewelMenu, Quantity, QuestDescription, QuestPending, QuestTurnIn,
		ReadyDelayedItemNotificationMenu, RecipeBook, RegisterFromPremium, RegisterFromPurchase, ServerShard,
		ShoppingGridMenu, SocialContextualMenu, SocialContextualMenuV2, SocialEventsNotificationMenu,
		SocialNoteBook, SocialNoteBookV2, SpecialItemDisplay, TallyScreen, ToasterEventNotification, Trade2NPC,
		TradeP2P, TribeSelectionReminder, TutorialBank, TutorialDialog, TutorialNavigator, WaterMeter,
		WelcomePackMenu, WorldMap, ZenveLin, ZoneControl, ZoneTitle;

	public Dictionary<string, UIMenu> Menus = new Dictionary<string, UIMenu>();

	// ---- Parts of the HUD ----
	public UIContainer MainWindow;
	public UIBaseComponent LoadingTimerWindow;
	public InputController InputController;
	public ConfirmationManager ConfirmationManager;
	public UIInteractionKey InteractionKey;
	// The inspector window (the tooltip of the inspected object).
	public UIScreenObjectInfos Inspector;
	public UIObjectiveTrackingZone ObjectiveTracker;
	public UIQuestTracker QuestTracker;
	public UIParty GroupParty;
	public UIBananaZone BananaZone;
	public UIGiftZone GiftZone;
	public UICountdown Countdown;
	public UIMouseEventsHandler MouseEventsHandler;
	public UIScreenInteractionController ScreenInteractionController;
	public UISocialEventCountDown SocialEventCountDown;
	public UIActivityHubQuestTracker UIActivityHubQuestTracker;
	public UILevelUp UILevelUp;
	public UISpecialItemDisplay UISpecialItemDisplay;
	public WheelOfLootManager WheelOfLootManager;
	public NotificationProxy NotificationProxy;
	public ToasterEventsProxy ToasterEventsProxy = new ToasterEventsProxy();
	public TimedSocialEventNotifier TimedSocialEventNotifier;
	public FullScreenButton FullScreenButtonHud;
	public UIContainer ExperienceBarContainer, MapAndNotificationContainer, PortalInfosContainer, InGameUIPlane0, InGameUIPlane1;
	public GameObject CombatQuickSlot;
	public UIMenuBar SideMenuBar, ActivityHubBar;
	public SoundController UISoundController;

	// ---- Textures, colours and names the windows share ----
	public GameObject[] NPCIconList;
	public Texture2D[] TargetCrosshairs, ItemRarityBackground, InspRarityBackground, TribeIcon, WorldMapTexture, WorldPathTexture;
	public Texture[] EquipementSlotIcon;
	public string[] EquipementSlotName;
	public List<Texture2D> EffectIconList = new List<Texture2D>();
	public List<Texture2D> Currency = new List<Texture2D>();
	public Color FriendColor = Color.white;
	public Color[] GroupColor;
	public Texture PaperDollTexture;
	public string TribeOrb = string.Empty;
	public Vector2 PICDefaultKeyPos, PICDefaultKeyScale;

	// ---- State the game sets and reads ----
	[NonSerialized] public bool AllowPopup = true;
	[NonSerialized] public bool TargetTracking, TargetAcquired, StartedLevel, WaitingForVO, IsInNpcInteraction, HotKeysBlocked;
	[NonSerialized] public bool PlayerInNewbZone, PlayerWasInNewbZone, PlayerInTheNewNewbZone;
	[NonSerialized] public Transform Target;
	[NonSerialized] public SlaveController Targetee;
	[NonSerialized] public string Trader;
	[NonSerialized] public CharacterLightData TraderCharacter;
	[NonSerialized] public int HotKeySwapKeyIndex = -1, QuickSlotClickedIndex = -1;
	[NonSerialized] public ItemDescription HotKeySwapKeyItem;

	private readonly List<UIMenu> _openMenus = new List<UIMenu>();
	private readonly Dictionary<UIMenu, object> _loadingMenus = new Dictionary<UIMenu, object>();
	private readonly List<KeyValuePair<UIMenu, object>> _menuQueue = new List<KeyValuePair<UIMenu, object>>();
	private readonly List<object> _hudBlockers = new List<object>();
	private readonly List<UIPopupMessage.MessageInformation> _popupMessages = new List<UIPopupMessage.MessageInformation>();
	private bool _hideAllHud;

	public void Awake()
	{
		GameFlow.HUDWindow = this;
		if (MainWindow == null)
			MainWindow = GetComponent<UIContainer>();
		if (UISoundController == null)
			UISoundController = GetComponent<SoundController>();
		foreach (FieldInfo field in typeof(HUDWindow).GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			if (field.FieldType != typeof(UIMenu))
				continue;
			UIMenu menu = (UIMenu)field.GetValue(this);
			if (menu == null)
				field.SetValue(this, menu = new UIMenu());
			if (string.IsNullOrEmpty(menu.MenuName))
				menu.MenuName = field.Name;
			menu.OriginalMenuName = menu.MenuName;
			Menus[menu.MenuName] = menu;
		}
	}

	public void Update()
	{
		if (_menuQueue.Count > 0 && !GameFlow.IsLoadingScreenEnable() && _openMenus.Find(m => m.Modal) == null)
		{
			KeyValuePair<UIMenu, object> next = _menuQueue[0];
			_menuQueue.RemoveAt(0);
			OpenMenu(next.Key, next.Value);
		}
	}

	public static void Log(string message)
	{
		GameFlow.Log(message);
	}

	// ---- Opening and closing menus ----
	public UIMenu GetMenu(string menuName)
	{
		UIMenu menu;
		if (menuName != null && Menus.TryGetValue(menuName, out menu))
			return menu;
		foreach (UIMenu m in Menus.Values)
			if (m.MenuName == menuName || (m.Menu != null && m.Menu.name == menuName))
				return m;
		return null;
	}

	public bool MenuExist(string menuName)
	{
		return GetMenu(menuName) != null;
	}

	public bool OpenMenu(string menuName)
	{
		return OpenMenu(GetMenu(menuName), null);
	}

	public bool OpenMenu(UIMenu menu)
	{
		return OpenMenu(menu, null);
	}

	// The menu is shown at once when its object exists; otherwise its prefab is loaded first.
	// MenuInstantiateDone tells the callers when the menu is there, with the data given here.
	public bool OpenMenu(UIMenu menu, object data)
	{
		if (menu == null || menu.Locked || _loadingMenus.ContainsKey(menu))
			return false;
		if (menu.Menu != null && _openMenus.Contains(menu))
		{
			if (menu.CloseOnDoubleOpen)
			{
				QuitMenu(menu);
				return false;
			}
			RaiseMenuInstantiated(menu, data);
			return true;
		}

		CloseOtherMenus(menu);
		if (menu.Menu == null)
		{
			Transform child = transform.FindChild(menu.MenuName);
			if (child == null && MainWindow != null)
				child = MainWindow.transform.FindChild(menu.MenuName);
			if (child != null)
				menu.Menu = (GameObject)Instantiate(child.gameObject);
		}
		if (menu.Menu != null)
		{
			ShowMenu(menu, data);
			return true;
		}

		_loadingMenus[menu] = data;
		if (menu.LoadingTimer)
			OpenLoadingTimer(true);
		GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnMenuPrefabReady, menu, menu.MenuName, false);
		return true;
	}

	private void OnMenuPrefabReady(string prefabName, object menuData)
	{
		UIMenu menu = (UIMenu)menuData;
		object data;
		if (!_loadingMenus.TryGetValue(menu, out data))
			return;
		_loadingMenus.Remove(menu);
		if (menu.LoadingTimer)
			OpenLoadingTimer(false);
		GameObject prefab = GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(prefabName) as GameObject;
		if (prefab == null)
		{
			Debug.LogWarning("HUDWindow: no prefab for menu " + menu.MenuName);
			return;
		}
		menu.Menu = (GameObject)Instantiate(prefab);
		ShowMenu(menu, data);
	}

	private void ShowMenu(UIMenu menu, object data)
	{
		GameObject go = menu.Menu;
		go.name = menu.MenuName;
		Transform parent = MainWindow != null ? MainWindow.transform : transform;
		if (go.transform.parent != parent)
			go.transform.parent = parent;
		go.SetActive(true);
		menu.MenuContainer = go.GetComponent<UIContainer>();
		if (!_openMenus.Contains(menu))
			_openMenus.Add(menu);
		if (menu.MenuContainer != null)
		{
			menu.MenuContainer.OpenTimeStamp = Time.time;
			menu.MenuContainer.SetDisplay(true);
		}
		if (menu.BlockInput && InputController != null)
			InputController.BlockInput(true, menu);
		if (menu.LockMenuBar && SideMenuBar != null)
			SideMenuBar.LockAllMenu(menu, true);
		if (MainWindow != null)
			MainWindow.UpdateChilds();
		// The confirmation window is filled by its manager (title, icons, buttons) before the callers hear of it.
		if (menu == ConfirmationMsg)
			ConfirmationManager.ConfirmationWindowOpened();
		RaiseMenuInstantiated(menu, data);
	}

	// The data given to OpenMenu is the menu's container Data for the menu's own scripts.
	private void RaiseMenuInstantiated(UIMenu menu, object data)
	{
		if (menu.MenuContainer != null)
			menu.MenuContainer.Data = data;
		if (MenuInstantiateDone != null)
			MenuInstantiateDone(menu.MenuName, data);
		StartCoroutine(TellMenuOpened(menu));
	}

	// The menu's own scripts hear its name (OpenMenu) once they have started and those who opened it have set it up.
	private System.Collections.IEnumerator TellMenuOpened(UIMenu menu)
	{
		yield return null;
		if (menu.Menu != null)
			menu.Menu.SendMessage("OpenMenu", menu.MenuName, SendMessageOptions.DontRequireReceiver);
	}

	// Opening a menu closes the others, except those it lists in InteractionMenu, those that may
	// stay open with any menu (InteractionMenuAll) and the HUD parts that are not menus.
	private void CloseOtherMenus(UIMenu menu)
	{
		if (menu.IsNotAMenu || menu.InteractionMenuAll)
			return;
		foreach (UIMenu open in _openMenus.ToArray())
			if (open != menu && !open.IsNotAMenu && !open.InteractionMenuAll && !menu.InteractionMenu.Contains(open.MenuName))
				QuitMenu(open);
	}

	public void QueueMenuToOpen(UIMenu menu)
	{
		QueueMenuToOpen(menu, null);
	}

	// Opened once no modal menu is open and the loading screen is gone.
	public void QueueMenuToOpen(UIMenu menu, object data)
	{
		if (menu != null && !_menuQueue.Exists(q => q.Key == menu))
			_menuQueue.Add(new KeyValuePair<UIMenu, object>(menu, data));
	}

	public void QuitMenu(string menuName)
	{
		QuitMenu(GetMenu(menuName));
	}

	public void QuitMenu(GameObject menuObject)
	{
		if (menuObject != null)
			QuitMenu(_openMenus.Find(m => m.Menu == menuObject) ?? GetMenu(menuObject.name));
	}

	public void QuitMenu(UIMenu menu)
	{
		if (menu == null)
			return;
		_loadingMenus.Remove(menu);
		_menuQueue.RemoveAll(q => q.Key == menu);
		if (!_openMenus.Remove(menu))
			return;
		if (menu.BlockInput && InputController != null)
			InputController.BlockInput(false, menu);
		if (menu.LockMenuBar && SideMenuBar != null)
			SideMenuBar.LockAllMenu(menu, false);
		if (menu.Menu != null)
		{
			// The menu's scripts hear it close (OnQuitMenu) before it goes: the paper doll sends the changed equipment, the inventory its trashed items.
			menu.Menu.BroadcastMessage("OnQuitMenu", SendMessageOptions.DontRequireReceiver);
			if (MainWindow != null && menu.MenuContainer != null)
				MainWindow.RemoveChild(menu.MenuContainer);
			Destroy(menu.Menu);
			menu.Menu = null;
			menu.MenuContainer = null;
		}
		// However it closes, the confirmation window frees its manager for the next request.
		if (menu == ConfirmationMsg)
			ConfirmationManager.ConfirmationWindowClosed();
		if (MenuDestroyedDone != null)
			MenuDestroyedDone(menu.MenuName, null);
	}

	public bool IsMenuOpen(string menuName)
	{
		return IsMenuOpen(GetMenu(menuName));
	}

	public bool IsMenuOpen(UIMenu menu)
	{
		return menu != null && _openMenus.Contains(menu);
	}

	// Whether a window (not a part of the HUD) is open.
	public bool IsMenuOpen()
	{
		return _openMenus.Exists(m => !m.IsNotAMenu);
	}

	public void CloseAllMenus()
	{
		foreach (UIMenu menu in _openMenus.ToArray())
			if (!menu.IsNotAMenu)
				QuitMenu(menu);
		_menuQueue.Clear();
	}

	public void OpenLoadingTimer(bool open)
	{
		if (LoadingTimerWindow != null)
			LoadingTimerWindow.SetDisplay(open);
	}

	// ---- Input and blocking ----
	public bool HudBusy { get { return _hudBlockers.Count > 0 || _loadingMenus.Count > 0 || _openMenus.Exists(m => m.Modal); } }

	public void BlockHud(object requester, bool block)
	{
		if (block && !_hudBlockers.Contains(requester))
			_hudBlockers.Add(requester);
		else if (!block)
			_hudBlockers.Remove(requester);
	}

	public string HudBlockInputInfos()
	{
		List<string> names = new List<string>();
		foreach (object blocker in _hudBlockers)
			names.Add(blocker == null ? "null" : blocker.ToString());
		foreach (UIMenu menu in _openMenus)
			if (menu.BlockInput)
				names.Add(menu.MenuName);
		return names.Count == 0 ? "HUD free" : "HUD blocked by " + string.Join(", ", names.ToArray());
	}

	// Whether an open menu blocks the player's input.
	// The HUD's own block (BlockPlayerInput while a server interaction is awaited) is released once no open menu blocks input.
	public bool ResolveBlockInput()
	{
		bool block = _openMenus.Exists(m => m.BlockInput);
		if (!block)
			BlockPlayerInput(false);
		return block;
	}

	public bool IsInputBlocked()
	{
		return _hudBlockers.Count > 0 || (InputController != null && InputController.IsInputBlocked());
	}

	public void BlockPlayerInput(bool block)
	{
		if (InputController != null)
			InputController.BlockInput(block, this);
	}

	// ---- Sounds and messages ----
	public SoundScript PlayUISound(string soundName)
	{
		if (string.IsNullOrEmpty(soundName) || UISoundController == null || GameFlow.SFXOff)
			return null;
		return UISoundController.PlaySound(soundName, transform, 0, false, 1.0f);
	}

	public SoundScript GetUISound(string soundName)
	{
		return PlayUISound(soundName);
	}

	public bool IsSoundPlaying(string soundName)
	{
		return UISoundController != null && UISoundController.IsSoundPlaying(soundName);
	}

	public void PopupMessage(string message)
	{
		PopupMessage(message, 0f, null);
	}

	public void PopupMessage(string message, string soundName)
	{
		PopupMessage(message, 0f, soundName);
	}

	// Messages shown one after the other in the middle of the screen by the popup message menu.
	public void PopupMessage(string message, float duration, string soundName)
	{
		if (!AllowPopup || string.IsNullOrEmpty(message))
			return;
		_popupMessages.Add(new UIPopupMessage.MessageInformation(message, duration, soundName));
		if (PopupMsg.Menu != null)
			DeliverPopupMessages();
		else
		{
			MenuInstantiateDone -= OnPopupMenuOpened;
			MenuInstantiateDone += OnPopupMenuOpened;
			OpenMenu(PopupMsg);
		}
	}

	private void OnPopupMenuOpened(string menuName, object data)
	{
		if (menuName != PopupMsg.MenuName)
			return;
		MenuInstantiateDone -= OnPopupMenuOpened;
		DeliverPopupMessages();
	}

	private void DeliverPopupMessages()
	{
		UIPopupMessage popup = PopupMsg.Menu != null ? PopupMsg.Menu.GetComponentInChildren<UIPopupMessage>() : null;
		if (popup == null)
			return;
		popup.SetMessage(new List<UIPopupMessage.MessageInformation>(_popupMessages));
		_popupMessages.Clear();
	}

	// ---- Showing parts of the HUD ----
	public bool HideAllHud
	{
		get { return _hideAllHud; }
		set { _hideAllHud = value; ShowHUD(!value); }
	}

	public void ShowHUD(bool show)
	{
		if (MainWindow != null)
			MainWindow.SetDisplay(show && !_hideAllHud);
	}

	// Hiding the HUD hides its parts, not the windows open over it (a minigame's own HUD, a popup over a
	// cutscene): while the HUD is hidden and no loading screen is up, the open windows are drawn on their own
	public void OnGUI()
	{
		if (MainWindow == null || MainWindow.GetDisplay() || GameFlow.IsLoadingScreenEnable())
			return;
		foreach (UIMenu open in _openMenus.ToArray())
			if (open.MenuContainer != null && !open.IsNotAMenu)
			{
				// and take input: a part is enabled as its own containers show it (the hidden HUD disabled them all)
				foreach (UIBaseComponent part in open.MenuContainer.GetComponentsInChildren<UIBaseComponent>())
				{
					bool shown = part.GetDisplay();
					for (Transform t = part.transform.parent; shown && t != null && t != MainWindow.transform; t = t.parent)
						shown = t.GetComponent<UIContainer>() == null || t.GetComponent<UIContainer>().GetDisplay();
					part.enabled = shown;
				}
				open.MenuContainer.DrawContainer();
			}
		// in the HUD's place among the GUI scripts: a popup's lower depth (the last window drawn) would give this script the mouse
		// presses before the game flow's click dispatch, and its windows' buttons would use them up
		GUI.depth = MainWindow.Depth;
	}

	public UIMenuBar GetSideMenuBar() { return SideMenuBar; }
	public UIMenuBar GetActivityHubBar() { return ActivityHubBar; }
	public TimedSocialEventNotifier GetTimedSocialEventNotifier { get { return TimedSocialEventNotifier; } }

	public void CollectIdolSendEvent()
	{
		if (CollectIdol != null)
			CollectIdol();
	}
}
