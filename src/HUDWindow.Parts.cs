using System;
using System.Collections.Generic;
using A2m.Server;
using OverheadStatsDefines;
using UnityEngine;

// The HUD's own pieces: quick slots (hotkeys), meters, overhead numbers, the event icons, the menu
// bars and the windows the game opens through the HUD.
public partial class HUDWindow
{
	public enum HotKeys { SPECIAL_ABILITY_HOT_KEY = 3 }

	// Effect icons: EffectIconType[i] is the effect that EffectIconList[i] shows. Equipment slots:
	// EquipementSlotSubCategory[i] is the item sub-category worn in slot i (EquipementSlotIcon/Name).
	public ItemEffectType[] EffectIconType = new ItemEffectType[0];
	public ItemSubCategory[] EquipementSlotSubCategory = new ItemSubCategory[0];
	public Color[] QuestTypeColor = new Color[0];
	public GameObject OverheadStatsPrefab;
	public UIBaseComponent BecomeMemberButton, SettingsButton;

	private UIHotkey[] _hotkeys;
	private UINotificationManager _eventIcons;
	private UIWaitingRespawn _waitingRespawn;
	private Transform _meterAttach;
	private bool _hotkeysShown = true, _tradeAvailable = true;
	private string _lostFocusMsg = "UI_LOST_FOCUS";

	public void Start()
	{
		if (GameGlobals.ZoneControlHandler != null)
			GameGlobals.ZoneControlHandler.OnTradeServiceStatus += OnTradeServiceStatus;
	}

	public void OnDestroy()
	{
		if (GameGlobals.ZoneControlHandler != null)
			GameGlobals.ZoneControlHandler.OnTradeServiceStatus -= OnTradeServiceStatus;
	}

	private void OnTradeServiceStatus(int status)
	{
		_tradeAvailable = status == 1;
	}

	// Whether the live tools left player trade open (the server's trade service status).
	public bool GetTradeAvailable { get { return _tradeAvailable; } }

	private static void Display(Component part, bool show)
	{
		UIBaseComponent ui = part == null ? null : (part as UIBaseComponent ?? part.GetComponent<UIBaseComponent>());
		if (ui != null)
			ui.SetDisplay(show);
	}

	private static bool Displayed(Component part)
	{
		UIBaseComponent ui = part == null ? null : (part as UIBaseComponent ?? part.GetComponent<UIBaseComponent>());
		return ui != null && ui.GetDisplay();
	}

	private T Part<T>(ref T cache) where T : Component
	{
		if (cache == null)
		{
			T[] found = GetComponentsInChildren<T>(true);
			cache = found.Length > 0 ? found[0] : null;
		}
		return cache;
	}

	// Opens the menu and runs the action on its component T once the menu is there.
	private void OpenMenuThen<T>(UIMenu menu, object data, Action<T> action) where T : Component
	{
		MenuInstantiateEventHandler handler = null;
		handler = delegate(string menuName, object menuData)
		{
			if (menuName != menu.MenuName)
				return;
			MenuInstantiateDone -= handler;
			T part = menu.Menu != null ? menu.Menu.GetComponentInChildren<T>() : null;
			if (part != null)
				action(part);
		};
		MenuInstantiateDone += handler;
		if (!OpenMenu(menu, data))
			MenuInstantiateDone -= handler;
	}

	// ---- Quick slots ----
	private UIHotkey[] Hotkeys
	{
		get
		{
			if (_hotkeys == null || _hotkeys.Length == 0)
			{
				_hotkeys = (CombatQuickSlot != null ? CombatQuickSlot : gameObject).GetComponentsInChildren<UIHotkey>(true);
				Array.Sort(_hotkeys, (a, b) => a.HotkeyIndex.CompareTo(b.HotkeyIndex));
			}
			return _hotkeys;
		}
	}

	public int NumberOfHotkeys() { return Hotkeys.Length; }

	public UIHotkey GetUIHotKey(int index)
	{
		foreach (UIHotkey hotkey in Hotkeys)
			if (hotkey.HotkeyIndex == index)
				return hotkey;
		return null;
	}

	public void ShowHotkeys(bool show)
	{
		_hotkeysShown = show;
		if (CombatQuickSlot != null)
			Display(CombatQuickSlot.transform, show);
	}

	// A morph puts its own abilities (and their icons) in the quick slots, slot by slot; slots it
	// has none for stay empty until ResetQuickSlots gives the hotbar back.
	public void SwapQuickSlots(GameObject[] abilities, Texture2D[] icons)
	{
		foreach (UIHotkey hotkey in Hotkeys)
		{
			int i = hotkey.HotkeyIndex;
			hotkey.SetSwapItem(null, abilities != null && i < abilities.Length ? abilities[i] : null, 0f, icons != null && i < icons.Length ? icons[i] : null);
		}
	}

	public void ResetQuickSlots()
	{
		foreach (UIHotkey hotkey in Hotkeys)
		{
			hotkey.ResetSwapItem();
			hotkey.EnableUI(true);
		}
	}

	public void ClearTargeting()
	{
		TargetTracking = TargetAcquired = false;
		if (Targetee != null)
			Targetee.SetColor(new Color(1f, 1f, 1f));
		Targetee = null;
		Target = null;
	}

	// ---- Icons, colours and slots ----
	// The 1-based place of the effect's icon in EffectIconList, 0 when it has none.
	public int ConvertEffectTypeToIconIndex(ItemEffectType effectType)
	{
		return Array.IndexOf(EffectIconType, effectType) + 1;
	}

	public EquipmentSlots ConvertSubCategoryToEquipmentSlot(ItemSubCategory subCategory)
	{
		int slot = Array.IndexOf(EquipementSlotSubCategory, subCategory);
		return slot > 0 ? (EquipmentSlots)slot : EquipmentSlots.None;
	}

	public Color GetQuestTypeColor(QuestType questType)
	{
		int i = (int)questType;
		return i >= 0 && i < QuestTypeColor.Length ? QuestTypeColor[i] : Color.white;
	}

	// ---- Numbers, bars and meters over the world ----
	// A number rising over the object (damage, healing, reputation, bananas) for three seconds.
	public void UseOverheadStats(Transform attachTo, OverheadStatsTypes statsType, int stats, float upOffset = 0f, float rightOffset = 0f)
	{
		if (OverheadStatsPrefab == null || attachTo == null)
			return;
		UIContainer plane = InGameUIPlane0 != null ? InGameUIPlane0 : MainWindow;
		GameObject label = (GameObject)Instantiate(OverheadStatsPrefab);
		label.transform.parent = plane != null ? plane.transform : transform;
		label.GetComponent<UIOverheadStats>().InitializeUI(attachTo, statsType, stats, upOffset, rightOffset);
		if (plane != null)
			plane.UpdateChilds();
		Destroy(label, 3f);
	}

	// Life bars of the objects at the back (plane 1) are drawn under those at the front (plane 0).
	public void AddLifeBar(int plane, GameObject lifeBar)
	{
		UIContainer container = plane == 1 && InGameUIPlane1 != null ? InGameUIPlane1 : InGameUIPlane0;
		if (container == null || lifeBar == null)
			return;
		lifeBar.transform.parent = container.transform;
		container.UpdateChilds();
	}

	// The gathering meter over the object until endTime.
	public void ShowMeter(float endTime, Transform attachTo, Vector2 offset = default(Vector2))
	{
		_meterAttach = attachTo;
		OpenMenuThen<UIMeter>(Meter, null, meter => meter.ShowMeter(endTime, attachTo, offset));
	}

	// A chest that goes away takes its gathering meter with it.
	public void RemoveChestTimer(string chestName)
	{
		for (Transform t = _meterAttach; t != null; t = t.parent)
			if (t.name == chestName)
			{
				_meterAttach = null;
				QuitMenu(Meter);
				return;
			}
	}

	public void ShowWaterMeter(bool show)
	{
		if (show)
		{
			if (GameFlow.Player != null)
				OpenMenuThen<UIWaterMeter>(WaterMeter, null, meter => meter.ShowWaterMeter(true, GameFlow.Player.transform));
		}
		else if (WaterMeter.Menu != null)
		{
			UIWaterMeter meter = WaterMeter.Menu.GetComponentInChildren<UIWaterMeter>();
			if (meter != null)
				meter.ShowWaterMeter(false, null);
		}
	}

	// ---- The player ----
	public void PlayerDeath()
	{
		ClearTargeting();
		if (Part(ref _waitingRespawn) != null)
			_waitingRespawn.OnPlayerDead();
	}

	public void PlayerWasHealed()
	{
		if (Part(ref _waitingRespawn) != null)
			_waitingRespawn.PlayerWasHealed();
	}

	// Invitations (friend, group, trade, pet battle) are declined as "busy" meanwhile.
	public bool IsPlayerBusyForSocialInteraction()
	{
		WorldGraphDefines.LevelInfo level = GameFlow.WorldGraph != null ? GameFlow.WorldGraph.GetInfoLevel(GameFlow.LevelName) : null;
		return GameFlow.IsLoadingScreenEnable() || (level != null && level.IsAMiniGame()) || TutorialData.IsTutorialInProgress()
			|| IsInNpcInteraction || IsMenuOpen(CompanionDialog) || IsMenuOpen(TradeP2P) || IsMenuOpen(Trade2NPC)
			|| IsMenuOpen(PetBattleArena) || IsMenuOpen(TallyScreen);
	}

	// The player's own portrait, taken for the social menu that is open.
	public void CustomMonkeySnapShotTexture(Texture2D snapshot)
	{
		UISocialContextualMenu menu = SocialContextualMenu.Menu != null ? SocialContextualMenu.Menu.GetComponentInChildren<UISocialContextualMenu>() : null;
		UISocialContextualMenuVersion2 menu2 = SocialContextualMenuV2.Menu != null ? SocialContextualMenuV2.Menu.GetComponentInChildren<UISocialContextualMenuVersion2>() : null;
		if (menu != null && menu.PlayerIconSnapShot != null)
			menu.PlayerIconSnapShot.SetTexture(snapshot);
		if (menu2 != null && menu2.PlayerIconSnapShot != null)
			menu2.PlayerIconSnapShot.SetTexture(snapshot);
	}

	// New items make the inventory button of the side bar flash. From an inventory update, only
	// the items the player did not hold yet are new.
	public void NewItemInventory(List<Item> items, bool fromInventoryUpdate)
	{
		bool anyNew = items != null && items.Exists(item => item != null && item.Count > 0 && item.ItemDescription != null
			&& (!fromInventoryUpdate || !GameFlow.InventoryManager.IsItemInInventory(item.ItemDescription.PrefabName)));
		MenuBarItem button;
		if (anyNew && SideMenuBar != null && SideMenuBar.MenuItems.TryGetValue(UIMenuBar.Menus.MB_InventoryButton, out button))
			button.InteractionButton.StartFlashing(3, Color.white, new Color(1f, 1f, 1f, 0.3f), 0.25f, false, false, null);
	}

	public void DisplaySpecialItem(int itemId, string specialDisplayPrefab, Action close)
	{
		ItemDescription item = GameGlobals.ItemHandler.GetItemFromId(itemId);
		if (item != null && UISpecialItemDisplay != null)
			UISpecialItemDisplay.Init(item, specialDisplayPrefab, close);
	}

	// ---- Trade ----
	// The player stopped waiting for the other player's answer to a trade invitation.
	public void OnTradingConfirmation(ConfirmationDefines.ConfirmationAnswer answer)
	{
		if (!answer.IsAccepted && !string.IsNullOrEmpty(Trader))
			GameGlobals.TradeHandler.CancelTrade();
		Trader = null;
	}

	public void OpenMenuTradeDownloaded(string menuName, object data)
	{
		if (menuName != TradeP2P.MenuName)
			return;
		MenuInstantiateDone -= OpenMenuTradeDownloaded;
		UITradeP2P trade = TradeP2P.Menu.GetComponentInChildren<UITradeP2P>();
		if (trade != null)
			trade.SetAvatarFriend(TraderCharacter);
	}

	// ---- Membership and shop (sold by the web site) ----
	public void BecomeAMember(string source)
	{
		Log("Become a member: " + (string.IsNullOrEmpty(source) ? "HUD" : source));
		NCPremiumBrowserInteraction.OpenNcHubUrlWithAutoLogin(Configuration.MembershipUrl, true);
	}

	public void GetZenveLin()
	{
		NCPremiumBrowserInteraction.OpenNcHubUrlWithAutoLogin(Configuration.ZenveLinHubUrl, true);
	}

	public void ShowUnityLostFocusPopup()
	{
		GameGlobals.LocalizationHandler.GetUIText(_lostFocusMsg, out _lostFocusMsg);
		PopupMessage(_lostFocusMsg);
	}

	// Opens the key purchase window for these keys; the target is told InstantPassBuyMenuOpened,
	// and buyButtonData goes with the buy button's click.
	public void OpenInstantPassBuyMenu(List<ItemDescription> keys, GameObject target, string buyButtonData)
	{
		OpenMenuThen<UIInstantPassBuy>(InstantPassBuy, keys, delegate(UIInstantPassBuy window)
		{
			window.SetKey(keys, null);
			Transform buy = window.transform.FindChild("BuyKeyButton");
			if (buy != null && buy.GetComponent<UIButton>() != null)
				buy.GetComponent<UIButton>().MessageDataOnClick = buyButtonData;
			if (target != null)
				target.SendMessage("InstantPassBuyMenuOpened", window, SendMessageOptions.DontRequireReceiver);
		});
	}

	// Without membership, a guest pass that has ended or a tribe area (members only; not the
	// Crossroads, which the world graph reads as GuardianKnight) shows the guest pass window, its
	// data telling whether the pass has just ended.
	public bool HandleNonmembersInTribeAreas()
	{
		if (GameFlow.Subscribe)
			return false;
		CharacterData character = GameGlobals.CharacterInfos.PlayerInfos != null ? GameGlobals.CharacterInfos.PlayerInfos.Character : null;
		bool passEnded = character != null && character.ShouldExpireGuestPass;
		WorldGraphDefines.LevelInfo level = GameFlow.WorldGraph.GetInfoLevel(GameFlow.LevelName);
		if (!passEnded && (GameFlow.HasGuestPass || level == null || level.Tribe == TribeType.None || level.Tribe == TribeType.GuardianKnight))
			return false;
		if (passEnded)
			character.ShouldExpireGuestPass = false;
		OpenMenu(GuestPassExpired, passEnded);
		return true;
	}

	// ---- Event icons (the notification manager of the HUD's 19_EventPopupIcon) ----
	private UINotificationManager EventIcons { get { return Part(ref _eventIcons); } }

	public void SetEventPopupIconsEvents(int mainEventId, bool showMainEventIcon, List<DescriptionHandler.SecondaryEventInfo> secondaryEvents)
	{
		if (EventIcons != null)
			EventIcons.SetEvents(mainEventId, showMainEventIcon, secondaryEvents);
	}

	public void SetEventIconsInteractionBlocked(bool blocked)
	{
		if (EventIcons != null)
			EventIcons.SetInteractionBlocked(blocked);
	}

	public void ShowEventPopupIcon(bool show)
	{
		if (EventIcons != null)
			EventIcons.ShowEventPopups(show);
	}

	public void SetLoadingScreenOn(bool isOn)
	{
		if (EventIcons != null)
			EventIcons.SetLoadingScreenOn(isOn);
	}

	public void AddNewNCMallItemsNotification(long newestReleaseDate)
	{
		if (EventIcons != null)
			EventIcons.AddNewNCMallItemsNotification(newestReleaseDate);
	}

	public void AddTribeNotification()
	{
		if (EventIcons != null)
			EventIcons.AddTribeNotification();
	}

	public void UpdateNotificationDisplay()
	{
		if (MapAndNotificationContainer != null)
			MapAndNotificationContainer.UpdateChilds();
	}

	// ---- Showing parts of the HUD ----
	public void EnabledHUD(bool enable)
	{
		ShowHUD(enable);
		if (BananaZone != null)
			BananaZone.EnableUI(enable);
	}

	// The bottom of the HUD (quick slots) is there and no open window fades it.
	public bool BottomHudDisplayed
	{
		get { return !_hideAllHud && _hotkeysShown && !_openMenus.Exists(m => m.FadeBottomHud); }
	}

	public void SetZoneTitle(string title)
	{
		if (!string.IsNullOrEmpty(title))
			OpenMenuThen<UITitle>(ZoneTitle, title, zoneTitle => zoneTitle.SetText(title));
	}

	public void ShowBecomeMemberButton(bool show) { Display(BecomeMemberButton, show); }
	public void ShowSettingsButton(bool show) { Display(SettingsButton, show); }
	public void ShowFullscreenButton(bool show) { Display(FullScreenButtonHud, show); }
	public void ShowPlayerAndGroupProfiles(bool show) { Display(GroupParty, show); }
	public void ShowActivityHub(bool show) { Display(ActivityHubBar, show); }
	public void ShowSideBar(bool show) { Display(SideMenuBar, show); }

	// With showAll false (a mini-game) the side bar keeps only the medals and the leader board.
	public void ShowOnlyMedalsAndLeaderBoard(bool showAll)
	{
		if (SideMenuBar == null)
			return;
		foreach (KeyValuePair<UIMenuBar.Menus, MenuBarItem> item in SideMenuBar.MenuItems)
			item.Value.Display(showAll || item.Key == UIMenuBar.Menus.MB_AchievementsButton
				|| item.Key == UIMenuBar.Menus.MB_BadgeButton || item.Key == UIMenuBar.Menus.MB_LeaderBoardButton);
	}

	public void ToggleVisibilityOfActivityHubAndMap(bool visible)
	{
		Display(ActivityHubBar, visible);
		Display(MapAndNotificationContainer, visible);
	}

	public bool IsActivityHubAndMapVisible()
	{
		return Displayed(ActivityHubBar) && Displayed(MapAndNotificationContainer);
	}

	// An arena fight takes the quest tracking, the event icons and the map off the screen.
	public void ArenaActivation(bool active)
	{
		if (ObjectiveTracker != null)
			ObjectiveTracker.HideTracking(active);
		ShowEventPopupIcon(!active);
		Display(MapAndNotificationContainer, !active);
	}

	// The hosting page calls this (object "HUDWindow") when its intro video has ended: the HUD
	// and the sound come back.
	public void OnVideoComplete(string result)
	{
		ShowHUD(true);
		GameFlow.MusicOff = GameFlow.SFXOff = GameFlow.VOOff = false;
		GameFlow.FireMusicOffChanged();
		GameFlow.FireSFXOffChanged();
		GameFlow.FireVOOffChanged();
	}
}
