/*
 * Runs a trigger zone that shows a companion dialog or starts a tutorial when a collider enters.
 * On entry, TriggerEnterCB looks up a companion event keyed by level id and object unique id,
 * checks the entry conditions, and sets _openMenuCompanionDialog. Update then waits for free
 * input, closed menus, finished downloads and DelayBeforeDisplay before it dispatches. A companion
 * event runs through a chain of bundle-download and MenuInstantiateDone callbacks that ends in
 * InitializeCompanion. _isActivated gates every entry: it is cleared after a dialog opens or by
 * target-zone signals, and EventUpdate can set it again.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;
using Server = A2m.Server;

[AddComponentMenu("GameObjects/Trigger/CompanionTriggerController")]
public class CompanionTriggerController : DataComponentAccessor
{
    public delegate void ExitTaskDoneDelegate();

    public enum EquipCondition
    {
        None,
        MustBeEquiped,
        MustNotBeEquiped
    }

    /// <summary>
    /// Every value after NEXT_AVAILABLE_KEY maps to a hotbar slot by its value minus one, so C is
    /// slot 0 and M is slot 4.
    /// </summary>
    public enum EquipItemOnHotKeyIndex
    {
        NEXT_AVAILABLE_KEY,
        C,
        V,
        B,
        N,
        M
    }

    public enum InventoryCondition
    {
        None,
        MustBeInInventory,
        MustNotBeInInventory
    }

    public enum MenuBarsAccessStatus
    {
        DontDoAnything,
        HideActivityHudAndMap,
        ShowActivityHudAndMap
    }

    public enum RequestingCondition
    {
        MustHaveItem,
        MustNotHaveItem
    }

    /// <summary>
    /// Holds the outcome of EventUpdate's mapping from a sync event to an activation change.
    /// </summary>
    private enum UpdateType
    {
        None,
        Activate,
        Deactivate
    }

    /// <summary>
    /// Screen offset passed with the Slave transform when the interaction key prompt is shown.
    /// </summary>
    public static Vector2 KEY_SLAVE_OFFSET = new Vector2(0.0f, 5f);
    /// <summary>
    /// Scene object id whose CameraZone is used on entry; -1 means no camera zone.
    /// </summary>
    [MQ]
    public int CameraShotId = -1;

    [MQ]
    public bool HideChameleonUI;

    [MQ]
    public bool ChatExpand;

    [MQ]
    public bool QuestTrackerExpand;

    [MQ]
    public string RequestedItemName;

    [MQ]
    public RequestingCondition ItemRequestingCondition;
    [MQ]
    public EquipItemOnHotKeyIndex EquipItemOnKeyCondition;

    [MQ]
    public EquipCondition ItemEquipCondition;

    [MQ]
    public InventoryCondition ItemInInventoryCondition;

    [MQ]
    public bool StartDeactivated;

    /// <summary>
    /// Scene object id whose MusicController theme is played on entry; -1 means none.
    /// </summary>
    [MQ]
    public int MusicChangeId = -1;

    /// <summary>
    /// Name looked up with GameObject.Find; when it resolves to a UIBaseComponent, the tutorial
    /// dialog is also opened pointing at that component.
    /// </summary>
    [MQ]
    public string PointToUIObject;

    [MQ]
    public bool EventAction_EquipRequestedItem;

    /// <summary>
    /// Scene object id of the zone that can deactivate this trigger; 0 means no target zone.
    /// </summary>
    [MQ]
    public int TargetZoneId;

    /// <summary>
    /// Seconds Update waits, counted only while nothing blocks, before dispatching; on entry it is
    /// overwritten by the camera zone's InTransTime.
    /// </summary>
    [MQ]
    public float DelayBeforeDisplay;

    [MQ]
    public KeyCode InteractionKey;

    [MQ]
    public string MenuNameToOpen;

    /// <summary>
    /// Passed to TutorialTriggerController.ValidateTutorialTriggerCondition as the zone's entry
    /// validation string.
    /// </summary>
    [MQ]
    public string EntryValidation = string.Empty;

    /// <summary>
    /// Run through TutorialManager when the dialog closes; ExitTaskDoneCB is its completion
    /// callback.
    /// </summary>
    [MQ]
    public string ExitTask = string.Empty;

    [MQ]
    public bool NeedToBeRegistered;

    /// <summary>
    /// When false, the shared CompanionDialog menu has BlockInput switched off before it opens.
    /// </summary>
    [MQ]
    public bool BlockHudOnDialogPopup = true;

    [MQ]
    public bool NewbZoneForceVideoCompleteFlag;

    /// <summary>
    /// A zero component leaves that coordinate of the dialog window unchanged.
    /// </summary>
    [MQ]
    public Vector2 DialogPopupPosition = new Vector2(0f, 0f);

    [MQ]
    public MenuBarsAccessStatus MenuBarsAccess;

    /// <summary>
    /// When not -1, entry depends only on whether this event is completed, and every check after it
    /// is skipped.
    /// </summary>
    [MQ]
    public int HasCompletedTriggerEvent = -1;
    /// <summary>
    /// Event found on the last entry; Update dispatches it, and null means nothing is shown.
    /// </summary>
    private CompanionDefines.CompanionEvent _activeCompanionEvent;

    /// <summary>
    /// Hotbar slot that got a tutorial glow, remembered so the glow can be cleared on exit or
    /// dialog close; -1 means none.
    /// </summary>
    private int _hotkeyHighlight = -1;

    /// <summary>
    /// Gate checked on enter and stay; cleared once a dialog opens, by StartDeactivated, or by
    /// target-zone signals.
    /// </summary>
    private bool _isActivated = true;

    /// <summary>
    /// Set only on the companion path and called once, after the exit task finishes.
    /// </summary>
    private CompanionDefines.OnEventCompletedDelegate _completedDelegate;
    private CameraScript _cameraScript;
    private CameraZone _cameraZone;
    private MusicController _musicController;

    /// <summary>
    /// Set on entry and cleared by Update when it dispatches, so each entry dispatches at most
    /// once.
    /// </summary>
    private bool _openMenuCompanionDialog;
    private GameObject _targetZone;
    public bool AlwaysPlayEvent;

    /// <summary>
    /// True from entry until InitializeCompanion runs; while it is set, a new entry keeps the
    /// existing MenuInstantiateDone subscription.
    /// </summary>
    private bool _companionEventPending;
    private UIBaseComponent _uiComponentToPoint;
    /// <summary>
    /// Accumulates unblocked frame time since entry and is compared against DelayBeforeDisplay.
    /// </summary>
    private float _openMenuTime;
    /// <summary>
    /// Menu that shows the companion message; chosen in Start.
    /// </summary>
    private UIMenu _menuToOpen;

    /// <summary>
    /// Receives the raw Unity trigger calls and invokes the three callbacks passed to it in Awake.
    /// </summary>
    private TriggerHandler _triggerHandler;

    public CameraZone CameraZone
    {
        get
        {
            // Looked up lazily and cached once found; if the lookup fails, it is retried on every
            // access.
            if (_cameraZone == null && CameraShotId != -1)
            {
                GameObject cameraZoneObject = GameFlow.GetSceneObject(CameraShotId.ToString());
                if (cameraZoneObject != null)
                {
                    _cameraZone = cameraZoneObject.GetComponent<CameraZone>();
                }
            }
            return _cameraZone;
        }
    }

    public MusicController MusicController
    {
        get
        {
            // Same lazy lookup as CameraZone; an unresolved id is retried on each access.
            if (_musicController == null && MusicChangeId != -1)
            {
                GameObject musicObject = GameFlow.GetSceneObject(MusicChangeId.ToString());
                if (musicObject != null)
                {
                    _musicController = musicObject.GetComponent<MusicController>();
                }
            }
            return _musicController;
        }
    }

    private void Awake()
    {
        _cameraScript = GetComponent<CameraScript>();
        // The handler must exist before any trigger callback arrives, so it is built in Awake
        // rather than in Start.
        _triggerHandler = new TriggerHandler(TriggerEnterCB, TriggerStayCB, TriggerExitCB);
    }

    /// <summary>
    /// Runs as a coroutine so it can wait for the target zone to load.
    /// </summary>
    private IEnumerator Start()
    {
        // Set the menu to open if we need to.
        if (string.IsNullOrEmpty(MenuNameToOpen) || !GameFlow.HUDWindow.MenuExist(MenuNameToOpen))
        {
            // Falls back to the shared CompanionDialog when no name is given or the HUD has no
            // menu by that name.
            _menuToOpen = GameFlow.HUDWindow.CompanionDialog;
        }
        else
        {
            _menuToOpen = GameFlow.HUDWindow.Menus[MenuNameToOpen];
        }

        if (StartDeactivated)
            _isActivated = false;

        if (TargetZoneId == 0)
        {
            yield break; // no target zone means perma-triggering.
        }

        // Polls once per frame until the target zone object exists; if it never appears, the
        // coroutine keeps waiting.
        do
        {
            _targetZone = GameFlow.GetSceneObject(TargetZoneId.ToString());
            // wait until the target zone is present, might take a frame or two.
            if (!_targetZone)
                yield return null; // let zone loading finish.
        } while (!_targetZone);

        if (_targetZone != null)
        {
            RegisterDeactivationEvent();
        }
    }

    /// <summary>
    /// Unity trigger calls are ignored while the component is disabled and otherwise go to the
    /// TriggerHandler.
    /// </summary>
    private void OnTriggerEnter(Collider hit)
    {
        if (!enabled)
            return;

        _triggerHandler.OnTriggerEnter(hit);
    }

    private void OnTriggerStay(Collider hit)
    {
        if (!enabled)
            return;

        _triggerHandler.OnTriggerStay(hit);
    }

    private void OnTriggerExit(Collider hit)
    {
        if (!enabled)
            return;

        _triggerHandler.OnTriggerExit(hit);
    }

    protected void Update()
    {
        // The handler is updated every frame, before any gating, so its trigger tracking keeps
        // running while nothing is pending.
        _triggerHandler.Update();
        if (!_isActivated ||
          _activeCompanionEvent == null ||
          !_openMenuCompanionDialog ||
          GameFlow.InputController.IsInputBlocked())
        {
            return;
        }

        if (_activeCompanionEvent.TutorialId == 41)
        {
            // Note : 
            // Do not continue in case of tutorial 41 because OpenMenuTutorialDialog is called recursivly via
            // TutorialDialogDownloaded and never let the new tutorialDialog to instantiate
            return;
        }

        // While any menu is open or a download is busy, the delay timer does not advance.
        if (GameFlow.HUDWindow.IsMenuOpen() ||
           GameFlow.HUDWindow.IsMenuOpen(_menuToOpen) ||
           GameFlow.SceneData.AssetBundleDownloadManager.Status == AssetBundleDownloadManager.DownloadStatus.Busy)
        {
            // It's telling you that you have to wait until the bundle you are downloading has been downloaded before launching the rest of the code.
            // So the menu won't flash on the screen before downloading is done
            return;
        }

        // With DelayBeforeDisplay at 1.5, the event dispatches after 1.5 seconds of unblocked
        // frames, about 90 frames at 60 fps.
        _openMenuTime += Time.deltaTime;
        if (_openMenuTime < DelayBeforeDisplay)
        {
            // Wait
            return;
        }

        // We are ready to go boyz
        _openMenuCompanionDialog = false;
        // The pending flag was cleared just above, so event actions and dispatch run once per
        // entry.
        ExecuteEventActions();
        CompanionDefines.OnEventCompletedDelegate completedDelegate =
          GameFlow.TutorialTriggerController.GetTutorialCompletionDelegate(_activeCompanionEvent);
        Debug.Log("_activeCompanionEvent : " + _activeCompanionEvent.TutorialId + " : " + _activeCompanionEvent.TutorialName);
        // A non-empty message selects the companion dialog path; the completion delegate is kept
        // until the exit task reports done.
        if (!string.IsNullOrEmpty(_activeCompanionEvent.EventMessage))
        {
            Debug.Log("THIS IS A COMPANION EVENT");
            // This is a companion event
            StartCompanionEvent();

            _completedDelegate = completedDelegate;
        }
        else
        {
            Debug.Log("THIS IS A TUTORIAL");
            // This is a tutorial (no event message)
            GameFlow.HUDWindow.GetSideMenuBar().UnfadeMenuBar();

            // This delegate lets the tutorial controller turn this trigger off through
            // OnDeactivateEvent.
            CompanionDefines.DeactivateEventDelegate deactivateEvent =
              () => { OnDeactivateEvent(); };
            // isPersistent needs to be checked. Otherwise it won't launch a trigger event the second time
            GameFlow.TutorialTriggerController.StartTutorial(_activeCompanionEvent, completedDelegate, deactivateEvent, AlwaysPlayEvent);
        }
    }

    /// <summary>
    /// Persistent events that are already completed are skipped; otherwise the menu bundle is
    /// downloaded and CompanionDialogDownloaded continues the chain.
    /// </summary>
    private void StartCompanionEvent()
    {
        if (!_activeCompanionEvent.IsPersistent ||
          !GameGlobals.CharacterInfos.IsEventCompleted(_activeCompanionEvent.EventId))
        {
            GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(
              CompanionDialogDownloaded,
              null,
              _menuToOpen.MenuName,
              false);
        }
    }

    /// <summary>
    /// Returns at the first check that decides, so the order matters: registration, NPC
    /// interaction, the completed-event override, the event's own validation, then the item rules.
    /// </summary>
    private bool CheckEntryConditions(CompanionDefines.CompanionEvent companionEvent)
    {
        if (AlwaysPlayEvent)
        {
            return true;
        }

        // Registration is read by casting the player's character data to CharacterLightData.
        if (NeedToBeRegistered && !(((A2m.Server.CharacterLightData)GameGlobals.CharacterInfos.PlayerInfos.Character).Registered))
        {
            return false;
        }

        if (GameFlow.HUDWindow.IsInNpcInteraction)
            return false;

        if (HasCompletedTriggerEvent != -1)
        {
            CompanionDefines.CompanionEvent e = GameFlow.CompanionEvents.GetCompanionEvent(HasCompletedTriggerEvent);
            bool isEventCompleted = GameGlobals.CharacterInfos.IsEventCompleted(e.EventId);
            if (isEventCompleted)
            {
                return true;
            }

            return false;
        }

        // Has a side effect: a persistent event that is already completed deactivates the trigger
        // as well as failing the check.
        if (_activeCompanionEvent != null)
        {
            // Do not do anything if the tutorial/event is supposed to occur once only and is already completed
            if (_activeCompanionEvent.IsPersistent &&
               GameGlobals.CharacterInfos.IsEventCompleted(_activeCompanionEvent.EventId))
            {
                _isActivated = false;
                return false;
            }

            bool matchedEntryValidation = false;
            if (!GameFlow.TutorialTriggerController.ValidateTutorialTriggerCondition(
                 _activeCompanionEvent.TutorialId,
                 TutorialTriggerController.TutorialTriggerType.OnTriggerZone,
                 EntryValidation,
                 out matchedEntryValidation))
            {
                return false;
            }
        }

        // Item rules apply only when a requested item name is set; hasItem counts the item as
        // present when it is in the inventory or equipped.
        if (!string.IsNullOrEmpty(RequestedItemName))
        {
            bool isItemInInventory = false;
            bool isItemEquiped = false;
            bool hasItem = false;

            isItemInInventory = GameFlow.InventoryManager.IsItemInInventory(RequestedItemName);
            isItemEquiped = GameFlow.PlayerStatus.IsItemEquiped(RequestedItemName) ||
            GameGlobals.CharacterInfos.HasItemInEquipment(RequestedItemName);
            hasItem = isItemInInventory || isItemEquiped;

            // With MustHaveItem and the item neither in the inventory nor equipped, entry fails;
            // MustNotHaveItem fails in the opposite case.
            if ((ItemRequestingCondition == RequestingCondition.MustHaveItem &&
                !(hasItem)) ||
               (ItemRequestingCondition == RequestingCondition.MustNotHaveItem &&
                hasItem))
            {
                return false;
            }

            // The equip and inventory rules are checked independently, and a None value skips its
            // rule.
            if ((ItemEquipCondition != EquipCondition.None &&
               ((ItemEquipCondition == EquipCondition.MustBeEquiped && !isItemEquiped) ||
                (ItemEquipCondition == EquipCondition.MustNotBeEquiped && isItemEquiped))) ||

               (ItemInInventoryCondition != InventoryCondition.None &&
               ((ItemInInventoryCondition == InventoryCondition.MustBeInInventory && !isItemInInventory) ||
                (ItemInInventoryCondition == InventoryCondition.MustNotBeInInventory && isItemInInventory))))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// When MustHaveItem and EventAction_EquipRequestedItem are both set, puts the requested item
    /// on a hotbar slot and makes that slot glow, if the item can go on a hotkey and is not already
    /// equipped.
    /// </summary>
    private void ExecuteEventActions()
    {
        if (ItemRequestingCondition == RequestingCondition.MustHaveItem &&
          EventAction_EquipRequestedItem)
        {
            Server.ItemDescription itemDescription = GameFlow.InventoryManager.GetItemInfoFromInventory(RequestedItemName);
            if (GameFlow.InventoryManager.IsItemUseableInHotkey(itemDescription) &&
               !GameFlow.PlayerStatus.IsItemEquiped(itemDescription.PrefabName))
            {
                int availableKeyIndex = -1;
                if (EquipItemOnKeyCondition != EquipItemOnHotKeyIndex.NEXT_AVAILABLE_KEY)
                {
                    // A fixed key maps to its slot, for example V (value 2) gives slot 1.
                    availableKeyIndex = (int)EquipItemOnKeyCondition - 1;
                }
                else
                {
                    // Takes the first empty hotbar slot; if none is empty, the index stays -1 and
                    // nothing is equipped.
                    for (int i = 0; i < GameFlow.PlayerStatus.HotbarPrefabName.Length; i++)
                    {
                        if (string.IsNullOrEmpty(GameFlow.PlayerStatus.HotbarPrefabName[i]))
                        {
                            availableKeyIndex = i;
                            break;
                        }
                    }
                }

                if (availableKeyIndex != -1)
                {
                    // Stored so TriggerExitCB and OnDialogBoxClose can remove the glow.
                    _hotkeyHighlight = availableKeyIndex;
                    GameFlow.HUDWindow.PlayUISound("OnSelect");
                    UIHotkey hotKey = GameFlow.HUDWindow.GetUIHotKey(availableKeyIndex);
                    hotKey.SetTutorialGlow(true);
                    GameGlobals.HotbarHandler.SetHotbarItem(availableKeyIndex, itemDescription.ItemId);
                }
            }
        }
    }

    /// <summary>
    /// Callback for the exit task; it calls the stored completion once and then clears it, so later
    /// calls do nothing.
    /// </summary>
    protected void ExitTaskDoneCB()
    {
        if (_completedDelegate != null)
        {
            _completedDelegate();
            _completedDelegate = null;
        }
    }

    protected void TriggerEnterCB(Collider hit)
    {
        // Ignored while deactivated, and the entry logic below is skipped while an event is
        // already waiting for Update.
        if (!_isActivated)
            return;

        ObjectUniqueId uniqueId = gameObject.GetComponent<ObjectUniqueId>();
        if (!_openMenuCompanionDialog)
        {
            // If no earlier event is still pending, a leftover menu subscription and the old event
            // are dropped before the new lookup.
            if (!_companionEventPending)
            {
                GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuCompanionDialog;
                _activeCompanionEvent = null;
            }

            int levelId = GameFlow.WorldGraph.LevelIDFromName(GameFlow.LevelName);
            // The lookup key is the level id, an underscore and the object id, for example level
            // 12 and object 345 give "12_345".
            _activeCompanionEvent = GameFlow.CompanionEvents.CompanionEventValidation(levelId + "_" + uniqueId.ObjectId, AlwaysPlayEvent);
            if (AlwaysPlayEvent || CheckEntryConditions(_activeCompanionEvent))
            {
                if (CameraZone != null)
                {
                    // The dialog delay matches the camera transition time, so the message appears
                    // after the camera has moved.
                    DelayBeforeDisplay = CameraZone.InTransTime;
                    CameraZone.StartCameraZone();
                }

                MusicController mc = MusicController;
                // Music is switched only when the zone's theme differs from the clip already
                // playing on the background channel.
                if (mc != null && mc.MusicTheme != null && mc.MusicTheme != GameFlow.MusicController.GetAudioClipPlayingOnChannel(MusicDefines.MusicChannelType.Background))
                {
                    GameFlow.MusicController.PlayMusic(
                      mc.MusicTheme,
                      MusicDefines.MusicPlayMode.Loop,
                      MusicDefines.MusicChannelType.Background,
                      MusicDefines.PlayingPriority.Highest,
                      0f);
                }
                if (NewbZoneForceVideoCompleteFlag && GameFlow.NewbZoneMusicOff)
                {
                    GameFlow.HUDWindow.OnVideoComplete(string.Empty);
                }

                // When no event was found, the camera, music and HUD effects still run but Update
                // has nothing to dispatch.
                if (_activeCompanionEvent != null)
                {
                    _companionEventPending = true;
                    _openMenuCompanionDialog = true;
                    _openMenuTime = 0f;
                }

                if (InteractionKey != KeyCode.None)
                {
                    GameFlow.HUDWindow.InteractionKey.DisplayKey(true, this, InteractionKey, GameFlow.Slave.transform, KEY_SLAVE_OFFSET);
                }

                // Hiding is skipped for newb players who have in-game quests; showing has no such
                // condition.
                if (MenuBarsAccess == MenuBarsAccessStatus.HideActivityHudAndMap && !GameFlow.QuestManager.IsNewbPlayerWithInGameQuests())
                {
                    GameFlow.HUDWindow.ToggleVisibilityOfActivityHubAndMap(false);
                }
                else if (MenuBarsAccess == MenuBarsAccessStatus.ShowActivityHudAndMap)
                {
                    GameFlow.HUDWindow.ToggleVisibilityOfActivityHubAndMap(true);
                }
            }
        }
    }

    /// <summary>
    /// While activated, each stay call goes back through OnTriggerEnter and the handler; the
    /// pending flag keeps this from queuing a second dispatch.
    /// </summary>
    protected void TriggerStayCB(Collider hit)
    {
        if (!_isActivated)
            return;

        OnTriggerEnter(hit);
    }

    /// <summary>
    /// Runs even while deactivated, undoing the camera zone, key prompt and hotkey glow started on
    /// entry.
    /// </summary>
    protected void TriggerExitCB(Collider hit)
    {
        if (CameraZone != null)
        {
            CameraZone.StopCameraZone();
        }

        GameFlow.HUDWindow.InteractionKey.DisplayKey(false, this);

        if (_hotkeyHighlight != -1)
        {
            UIHotkey hotKey = GameFlow.HUDWindow.GetUIHotKey(_hotkeyHighlight);
            hotKey.SetTutorialGlow(false);
        }
    }

    /// <summary>
    /// Download callback that ignores every bundle except the companion menu. If PointToUIObject
    /// resolves to a UI component, it downloads the tutorial dialog bundle next, which later opens
    /// the menu; otherwise it opens the menu now.
    /// </summary>
    public void CompanionDialogDownloaded(string prefabName, object data)
    {
        if (prefabName == _menuToOpen.MenuName)
        {
            bool tutorialDialogOk = false;
            if (!string.IsNullOrEmpty(PointToUIObject))
            {
                GameObject uiComponent = GameObject.Find(PointToUIObject);
                if (uiComponent != null)
                {
                    _uiComponentToPoint = uiComponent.GetComponent<UIBaseComponent>();
                    if (_uiComponentToPoint != null)
                    {
                        tutorialDialogOk = true;
                        GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(
                          TutorialDialogDownloaded,
                          null,
                          GameFlow.HUDWindow.TutorialDialog.MenuName,
                          false);
                    }
                }
            }

            if (!tutorialDialogOk)
            {
                // Removing before adding keeps a single subscription however many times this runs.
                GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuCompanionDialog;
                GameFlow.HUDWindow.MenuInstantiateDone += OpenMenuCompanionDialog;
                if (_menuToOpen == GameFlow.HUDWindow.CompanionDialog && !BlockHudOnDialogPopup && _menuToOpen.BlockInput == true)
                {
                    _menuToOpen.BlockInput = false;
                }

                GameFlow.HUDWindow.OpenMenu(_menuToOpen);
            }
        }
    }

    /// <summary>
    /// Second download step: once the tutorial dialog bundle is ready, opens the companion menu and
    /// waits for it to be instantiated.
    /// </summary>
    public void TutorialDialogDownloaded(string prefabName, object data)
    {
        if (prefabName == GameFlow.HUDWindow.TutorialDialog.MenuName)
        {
            GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuCompanionDialog;
            GameFlow.HUDWindow.MenuInstantiateDone += OpenMenuCompanionDialog;
            GameFlow.HUDWindow.OpenMenu(_menuToOpen);
        }
    }

    /// <summary>
    /// Runs when a menu finishes instantiating; it acts only for this trigger's menu, unsubscribes,
    /// fills the dialog and applies the position override.
    /// </summary>
    public void OpenMenuCompanionDialog(string menuOpened, object data)
    {
        if (menuOpened == _menuToOpen.MenuName)
        {
            GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuCompanionDialog;
            InitializeCompanion();
            if (_menuToOpen == GameFlow.HUDWindow.CompanionDialog)
            {
                if (DialogPopupPosition.x != 0f)
                {
                    GameFlow.HUDWindow.CompanionDialog.MenuContainer.RenderWindow.WindowParams.x = DialogPopupPosition.x;
                }

                if (DialogPopupPosition.y != 0f)
                {
                    GameFlow.HUDWindow.CompanionDialog.MenuContainer.RenderWindow.WindowParams.y = DialogPopupPosition.y;
                }
            }

            // When a UI target was resolved, the tutorial dialog is opened after the companion
            // menu, and OpenMenuTutorialDialog then aims it at that target.
            if (_uiComponentToPoint != null)
            {
                GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuTutorialDialog;
                GameFlow.HUDWindow.MenuInstantiateDone += OpenMenuTutorialDialog;
                GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.TutorialDialog);
            }
        }
    }

    /// <summary>
    /// Points the instantiated tutorial dialog at the target component's window rectangle, then
    /// unsubscribes.
    /// </summary>
    public void OpenMenuTutorialDialog(string menuOpened, object data)
    {
        if (menuOpened == GameFlow.HUDWindow.TutorialDialog.MenuName)
        {
            if (_uiComponentToPoint != null)
            {
                GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuTutorialDialog;

                GameFlow.HUDWindow.TutorialDialog.Menu.GetComponent<UITutorialDialog>()
                  .SetTutorialDisplay(null, _uiComponentToPoint.RenderWindow.WindowParams, false, true, false);
            }
        }
    }

    private void InitializeCompanion()
    {
        // Fills the dialog box with the event's message and event id, using the companion
        // voice-over context.
        _menuToOpen.Menu.GetComponent<UIDialogBox>().InitializeDialogBox(
          gameObject,
          null,
          _activeCompanionEvent.EventMessage,
          true,
          HideChameleonUI,
          VoiceOverController.VOContext.comp,
          _activeCompanionEvent.EventId);
        if (_cameraScript != null)
        {
            _cameraScript.StartCameraScript();
        }

        // Deactivates the trigger and hides the key prompt, so it does not fire again unless a
        // target-zone event activates it.
        CheckDeactivation();

        if (QuestTrackerExpand)
        {
            // The quest tracker is found by its child name "3_QuestTracker" under the HUD window.
            UIQuestTracker uiQuestTracker = GameFlow.HUDWindow.transform.FindChild("3_QuestTracker").GetComponent<UIQuestTracker>();
            uiQuestTracker.HideSmallQuestTracker();
        }

        if (ChatExpand)
        {
            GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.Chat);
        }

        // Clearing this lets the next entry drop stale subscriptions again.
        _companionEventPending = false;
    }

    /// <summary>
    /// Tears down everything the dialog started: glow, camera zone, tutorial dialog, subscriptions
    /// and the menu. It then runs the exit task, which ends in ExitTaskDoneCB.
    /// </summary>
    public void OnDialogBoxClose(string context)
    {
        Debug.Log("######## OnDialogBoxClose with context " + context);

        if (_hotkeyHighlight != -1)
        {
            UIHotkey hotKey = GameFlow.HUDWindow.GetUIHotKey(_hotkeyHighlight);
            hotKey.SetTutorialGlow(false);
        }

        if (CameraZone != null)
        {
            CameraZone.StopCameraZone();
        }

        // just in case
        if (GameFlow.HUDWindow.TutorialDialog.Menu != null)
        {
            GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.TutorialDialog);
        }

        // Both handlers are removed in case the dialog closed before its instantiation callbacks
        // fired.
        GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuTutorialDialog;
        GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuCompanionDialog;

        GameFlow.HUDWindow.QuitMenu(_menuToOpen);
        GameFlow.TutorialManager.ExcuteExitTask(ExitTask, ExitTaskDoneCB);
    }

    /// <summary>
    /// Uses the target zone's own entry event when it has one; otherwise it listens to sync events
    /// through an EventRelayer, adding one to the zone if none is present.
    /// </summary>
    private void RegisterDeactivationEvent()
    {
        // check for a target zone reached method first.  This method traps target zone explicitly, so it triggers faster.
        CompanionTriggerTargetZone target = _targetZone.GetComponent<CompanionTriggerTargetZone>();
        if (target != null)
        {
            // Any collider entering the target zone deactivates this trigger.
            target.TargetZoneReached += OnDeactivateEvent;
        }
        else
        {
            // this is a more 'generic' target, and relies on EventUpdate Targets to be received.
            EventRelayer _rel = _targetZone.GetComponent<EventRelayer>();
            if (_targetZone.GetComponent<EventRelayer>() == null)
            {
                _rel = _targetZone.AddComponent<EventRelayer>();
            }

            _rel.EventUpdate += EventUpdate;
        }
    }

    /// <summary>
    /// Maps a sync event on the target zone to an activation change. A TriggerReceiver event
    /// follows its Activate flag, a Trigger event inverts it, and AiHealth at zero unsubscribes and
    /// deactivates.
    /// </summary>
    public void EventUpdate(SyncEvent receivedEvent)
    {
        UpdateType updateType = UpdateType.None;

        switch (receivedEvent.Type)
        {
            case SyncEvent.EventType.TriggerReceiver:
                TriggerReceiver_SyncEvent triggerReceiverEvent = new TriggerReceiver_SyncEvent(receivedEvent);
                updateType = triggerReceiverEvent.Activate ? UpdateType.Activate : UpdateType.Deactivate;
                break;
            case SyncEvent.EventType.Trigger:
                Trigger_SyncEvent triggerEvent = new Trigger_SyncEvent(receivedEvent);
                // For example, a Trigger event with Activate true deactivates this trigger.
                updateType = triggerEvent.Activate ? UpdateType.Deactivate : UpdateType.Activate;
                break;
            case SyncEvent.EventType.AiHealth:
                AiHealth_SyncEvent healthEvent = new AiHealth_SyncEvent(receivedEvent);
                // Other health values, and any other event type, leave the activation unchanged.
                if (healthEvent.Health == 0)
                {
                    EventRelayer rel = _targetZone.GetComponent<EventRelayer>();
                    rel.EventUpdate -= EventUpdate;
                    updateType = UpdateType.Deactivate;
                }
                break;
        }

        if (updateType == UpdateType.Activate)
        {
            OnActivateEvent();
        }
        else if (updateType == UpdateType.Deactivate)
        {
            OnDeactivateEvent();
        }
    }

    /// <summary>
    /// Same effect as OnDeactivateEvent; used once a dialog has opened.
    /// </summary>
    private void CheckDeactivation()
    {
        _isActivated = false;
        GameFlow.HUDWindow.InteractionKey.DisplayKey(false, this);
    }

    private void OnActivateEvent()
    {
        _isActivated = true;
    }

    private void OnDeactivateEvent()
    {
        _isActivated = false;
        GameFlow.HUDWindow.InteractionKey.DisplayKey(false, this);
    }

    private void ActivateObject()
    {
        OnActivateEvent();
    }

    private void OnApplicationQuit()
    {
        RemoveDelegateListener();
    }

    /// <summary>
    /// The EventRelayer subscription is removed in both quit and disable.
    /// </summary>
    private void OnDisable() // Called when a scene is unloaded
    {
        RemoveDelegateListener();
    }

    /// <summary>
    /// Destroys the zone's EventRelayer along with the subscription, whether this component added
    /// it or it was there before.
    /// </summary>
    private void RemoveDelegateListener()
    {
        if (_targetZone != null)
        {
            EventRelayer rel = _targetZone.GetComponent<EventRelayer>();
            if (rel != null)
            {
                rel.EventUpdate -= EventUpdate;
                Destroy(rel);
            }
        }
    }
}
