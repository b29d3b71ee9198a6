/*
 * Manages a level portal. It asks the description handler for this portal's PortalInfos, keyed by
 * its unique object ID and the current level ID, and stores the reply in an added
 * PortalInfoProvider. From that data it switches between normal and premium visuals, lock icons
 * and particles. While the player stands in the trigger, it fills in the shared HUD portal info
 * box, places it over the portal and fades it in or out in Update. Quest completions, inventory
 * changes and guest pass expiry send a new request, and the listeners are removed on disable,
 * level load and quit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using A2m.Server;
using UnityEngine;

[AddComponentMenu("GameObjects/Global/Portal")]
public class PortalController : DataComponentAccessor
{
    /// <summary>
    /// Holds timed event IDs shared by all portals. Start consumes a matching entry once: it plays
    /// the on animation and removes the ID.
    /// </summary>
    public static List<string> receivedTimeEvents = new List<string>();

    // Member to manage the position and the fade of the message box
    private bool _playerIsInTrigger = false;
    /// <summary>
    /// Stays true while a fade is running; Update advances the fade until PortalMessageFadeDuration
    /// has passed.
    /// </summary>
    private bool _updateFade = false;
    private float _fadeTime = 0;
    public float PortalMessageFadeDuration = 0.5f;
    public float PortalMessageMinDistanceFromBottom = 40.0f;
    private BoxCollider _boxCollider;

    private bool _display = false;
    private float _currentBackgroundHeight = 0.0f;
    private bool _omnitureCallSentOnce = false;

    public GameObject PortalObject;
    public GameObject PremiumPortalObject;
    public Material IconLocked;
    public Material IconQuestLocked;
    public Material IconUnlocked;
    private GameObject _missingKeyLock;
    private GameObject _missingQuestLock;

    /// <summary>
    /// Reset at each trigger entry. OnTriggerStay reruns the entry logic once more than one second
    /// has passed since then.
    /// </summary>
    private float _insideTriggerTimer = Time.time;

    // Level ID portal / Monkey ID Request
    private int _levelIDPortalRequest = -1;
    /// <summary>
    /// Stores the object ID and level ID of the last request. OnPortalInfos applies only a reply
    /// that matches both.
    /// </summary>
    private string _goIDPortalRequest = string.Empty;

    // If the portal is conditional then we keep overriden state / Information
    [MQ]
    public string OverrideCondition = string.Empty;
    /// <summary>
    /// This is null until a matching reply has been accepted. IsLocked and UpdatePortalVisuals
    /// check for null first.
    /// </summary>
    public PortalInfos PortalInfos
    {
        get
        {
            return _portalInfoProvider.PortalInfos;
        }
    }

    [MQ]
    public bool LaunchMinigame;

    [MQ]
    public string timedEventId;

    [MQ]
    public string TimedEventPortalObjectName;
    [MQ]
    public string TimedEventPortalOnAnim;
    [MQ]
    public string TimedEventPortalOffAnim;

    private PortalInfoProvider _portalInfoProvider;

    private ParticlesController _particleController;

    private UIButton _instantBuyButton;
    private UILabel _portalInfosLabel;
    private UILabel _portalInfosPremiumBackground;
    private UILabel _portalInfosNormalBackground;
    private UILabel _portalInfosKeyPremium;

    /// <summary>
    /// CheckPortalConditions sets this so that the request is sent from the next Update.
    /// </summary>
    private bool fetchPortalCondition = false;

    /// <summary>
    /// These three start as localization keys. Start replaces each one with its localized text
    /// through the out argument.
    /// </summary>
    private string _buyQuestion = "UI_BuyQuestion";
    private string _learnMoreQuestion = "UI_LearnMoreQuestion";
    private string _membersOnly = "UI_MembersOnly";
    private bool _isVisible = true;

    void Awake()
    {
        // The provider is added in Awake, so the PortalInfos property already has an object to
        // read from by the time Start runs.
        _portalInfoProvider = gameObject.AddComponent<PortalInfoProvider>();
    }

    void Start()
    {
        GameGlobals.LocalizationHandler.GetUIText(_buyQuestion, out _buyQuestion);
        GameGlobals.LocalizationHandler.GetUIText(_learnMoreQuestion, out _learnMoreQuestion);
        GameGlobals.LocalizationHandler.GetUIText(_membersOnly, out _membersOnly);

        GameFlow.PortalObjects.Add(name, gameObject);

        // The normal portal is shown by default until the infos say the portal is premium or
        // members-only.
        PortalObject.SetActiveRecursively(true);
        PremiumPortalObject.SetActiveRecursively(false);

        GameFlow.OnLoadLevel += OnLoadLevel;
        GameGlobals.DescriptionHandlerInfo.OnPortalInfos += OnPortalInfos;
        
        // A child named Icon selects icon-material mode. Otherwise the lock children under
        // PremiumPortal are used, and either of them may be missing.
        Transform icon = transform.FindChild("Icon");
        if(icon != null)
        {
            _portalIcon = icon.gameObject;
        }
        else
        {
            
            Transform keyObjectLock = transform.FindChild("PremiumPortal/Icon_Lock01");

            Transform questObjectLock = transform.FindChild("PremiumPortal/Icon_LockQuest01");

            if (keyObjectLock != null)
            {
                _missingKeyLock = keyObjectLock.gameObject;
            }

            if (questObjectLock != null)
            {
                _missingQuestLock = questObjectLock.gameObject;
            }
        }

        // The HUD parts are looked up only when the container exists. If it doesn't,
        // _portalInfosLabel and _boxCollider stay null, and Update skips positioning and fading.
        if (GameFlow.HUDWindow != null && GameFlow.HUDWindow.PortalInfosContainer != null)
        {
            _portalInfosLabel = GameFlow.HUDWindow.PortalInfosContainer.transform.FindChild("PortalInfosLabel").GetComponent<UILabel>();
            _instantBuyButton = GameFlow.HUDWindow.PortalInfosContainer.transform.FindChild("InstantBuyButton").GetComponent<UIButton>();
            _portalInfosPremiumBackground = GameFlow.HUDWindow.PortalInfosContainer.transform.FindChild("PortalInfosBackgroundPremium").GetComponent<UILabel>();
            _portalInfosNormalBackground = GameFlow.HUDWindow.PortalInfosContainer.transform.FindChild("PortalInfosBackground").GetComponent<UILabel>();
            _portalInfosKeyPremium = GameFlow.HUDWindow.PortalInfosContainer.transform.FindChild("PortalInfosKeyPremium").GetComponent<UILabel>();
            _boxCollider = GetComponent<BoxCollider>();
        }

        if (LaunchMinigame)
        {
            // For minigame portals, the child InteractionKeyTrigger is set to local interaction.
            GetComponentInChildren<InteractionKeyTrigger>().LocalInteraction = true;
        }

        if (!string.IsNullOrEmpty(TimedEventPortalObjectName))
        {
            TimedEventPortalObject = GameObject.Find(TimedEventPortalObjectName);
            // If the timed event arrived before this portal started, it is applied here once.
            // Otherwise the portal starts in its off animation.
            if (!string.IsNullOrEmpty(timedEventId) && receivedTimeEvents.Contains(timedEventId))
            {
                PortalAnimationOn();
                receivedTimeEvents.Remove(timedEventId);
            }
            else
            {
                PortalAnimationOff();
            }
        }
    }

    void Update()
    {
        if (fetchPortalCondition)
        {
            // The flag is cleared after the request, so each quest completion sends one request at
            // most.
            RequestPortalInfos();
            fetchPortalCondition = false;
        }

        if (GameFlow.HUDWindow.PortalInfosContainer != null && _portalInfosLabel != null)
        {
            if (GameFlow.HUDWindow.PortalInfosContainer.GetDisplay())
            {
                // Ref world position of the object
                if (_playerIsInTrigger || _updateFade)
                {
                    // The anchor is the object position shifted by the negated collider center on
                    // x and y; z is left unchanged.
                    Vector3 objectPosition = gameObject.transform.position;
                    if (_boxCollider != null)
                    {
                        objectPosition -= new Vector3(_boxCollider.center.x, _boxCollider.center.y, 0);
                    }

                    Vector3 screenPoint = GameFlow.SceneCamera.WorldToScreenPoint(objectPosition);
                    // Screen coordinates are scaled into an 800 by 600 virtual space. For example,
                    // x 960 on a 1920-wide screen becomes 400, and the box is then centered on it
                    // using half the label width.
                    screenPoint.x *= 800f / Screen.width;
                    screenPoint.y *= 600f / Screen.height;

                    GameFlow.HUDWindow.PortalInfosContainer.RenderWindow.WindowParams.x = screenPoint.x - (_portalInfosLabel.RenderWindow.WindowParams.width / 2f);
                    // The y value is flipped because screen y grows upward and the window y grows
                    // downward, and it is centered on the label height. Math.Min then keeps the
                    // box at least PortalMessageMinDistanceFromBottom plus the background height
                    // above the bottom. With the defaults and a background 60 high, y is at most
                    // 500.
                    screenPoint.y = 600f - screenPoint.y - (_portalInfosLabel.RenderWindow.WindowParams.height / 2f);
                    // Set the position
                    GameFlow.HUDWindow.PortalInfosContainer.RenderWindow.WindowParams.y = Math.Min(screenPoint.y, 600 - PortalMessageMinDistanceFromBottom - _currentBackgroundHeight);
                }
            }

            // While the player is inside, the box follows the menu state. When IsMenuOpen equals
            // _display, a fade toward the opposite state starts, so opening a menu fades the box
            // out and closing it fades the box back in.
            if (_playerIsInTrigger && GameFlow.HUDWindow.IsMenuOpen() == _display)
            {
                FadePortalInfosContainer(!_display);
            }

            // Update fade process
            if (_updateFade)
            {
                // The fade starts from the container's current alpha, clamped to the range 0 to 1.
                float endAlpha = Mathf.Clamp(GameFlow.HUDWindow.PortalInfosContainer.GetAlpha(),0.0f,1.0f);

                if (_fadeTime < PortalMessageFadeDuration)
                {
                    if (_display)
                    {
                        // When fading in, a fade that restarted at a higher alpha jumps ahead
                        // instead of flashing back to 0. For example, alpha 0.6 with duration 0.5
                        // sets _fadeTime to 0.3.
                        float fadeRatio = (_fadeTime / PortalMessageFadeDuration);
                        if (fadeRatio < endAlpha)
                        {
                            _fadeTime = endAlpha * PortalMessageFadeDuration;
                        }
                        else
                        {
                            endAlpha = fadeRatio;
                        }
                    }
                    else
                    {
                        // Fading out works the same way with 1 minus the ratio. For example, alpha
                        // 0.4 with duration 0.5 sets _fadeTime to 0.3.
                        float fadeRatio = 1.0f - (_fadeTime / PortalMessageFadeDuration);
                        if(fadeRatio > endAlpha)
                        {
                            _fadeTime = (1.0f - endAlpha) * PortalMessageFadeDuration;
                        }
                        else
                        {
                            endAlpha = fadeRatio;
                        }
                    }

                    _fadeTime += Time.deltaTime;
                }
                else
                {
                    // When the duration has passed, the fade stops and the alpha is left where it
                    // is. A fade-out also hides the container at this point.
                    _updateFade = false;
                    if (!_display)
                    {
                        GameFlow.HUDWindow.PortalInfosContainer.SetDisplay(false);
                    }
                }

                GameFlow.HUDWindow.PortalInfosContainer.SetAlpha(endAlpha);
            }
        }
    }

    public bool IsLocked()
    {
        // Reports unlocked until infos have arrived.
        return PortalInfos != null ? PortalInfos.IsLocked : false;
    }

    /// <summary>
    /// Puts the material on the first skinned renderer under the object and returns whether it did.
    /// </summary>
    private bool SetMaterial(GameObject ToSet,Material Mat)
    {
        if(ToSet != null && Mat != null)
        {
            SkinnedMeshRenderer Test = ToSet.gameObject.GetComponentInChildren<SkinnedMeshRenderer>();

            if(Test != null)
            {
                Test.material = Mat;
                return true;
            }
        }

        return false;
    }

    GameObject _portalIcon;

    void UpdatePortalVisuals()
    {
        if (PortalInfos == null)
        {
            return;
        }

        // A missing quest counts only when the portal is locked and the required quest is not
        // completed.
        bool isMissingQuest = PortalInfos.IsLocked && !PortalInfos.PlayerHasCompletedRequiredQuest();
        bool isPremium = PortalInfos.IsPremium || PortalInfos.IsMemberOnly;

        if (PortalObject != null)
        {
            // Premium and members-only portals show PremiumPortalObject in place of PortalObject.
            PortalObject.SetActiveRecursively(!isPremium);
        }

        if (PremiumPortalObject != null)
        {
            PremiumPortalObject.SetActiveRecursively(isPremium);
        }

        if (_portalIcon != null)
        {
            SkinnedMeshRenderer render = _portalIcon.GetComponentInChildren<SkinnedMeshRenderer>();
            // The quest lock material wins over the key lock material, and an unlocked portal gets
            // IconUnlocked.
            if(isMissingQuest)
            {
                render.material = IconQuestLocked;
            }
            else if (PortalInfos.IsLocked)
            {
                render.material = IconLocked;
            }
            else
            {
                render.material = IconUnlocked;
            }
            // The icon is hidden when the chosen material has no texture or the portal is marked
            // invisible.
            render.enabled = render.material.mainTexture != null && _isVisible;
        }
        else
        {
            if (_missingQuestLock != null)
            {
                _missingQuestLock.SetActiveRecursively(isMissingQuest);
            }

            if (_missingKeyLock != null)
            {
                // The key lock shows when the portal is locked and the quest lock is not being
                // shown instead. If there is no quest lock object, a missing quest falls back to
                // the key lock.
                _missingKeyLock.SetActiveRecursively(PortalInfos.IsLocked && (!isMissingQuest || _missingQuestLock == null));
            }
        }

        if (_particleController == null)
        {
            // The lookup is lazy and is retried on every call until a ParticlesController is
            // found.
            _particleController = GetComponentInChildren<ParticlesController>();
        }

        if (_particleController != null && _isVisible)
        {
            // PrefabParticles entry 0 plays while locked and entry 1 while unlocked; the other
            // entry is stopped. Hidden portals leave their particles as they are.
            _particleController.PlayParticles(_particleController.PrefabParticles[PortalInfos.IsLocked ? 0 : 1], transform, -1, transform.position);
            _particleController.StopParticles(_particleController.PrefabParticles[PortalInfos.IsLocked ? 1 : 0], transform, -1);
        }
    }

    void OnPortalInfos(PortalInfos portalInfos)
    {
        // Replies for every portal arrive through the shared handler event, so the reply is
        // matched against this portal's last request by its object ID as a string and by level ID.
        if (portalInfos.GoID.ToString() == _goIDPortalRequest && portalInfos.LevelID == _levelIDPortalRequest)
        {
            _portalInfoProvider.PortalInfos = portalInfos;
            // If the player now has premium access and the box is up, the box fades out and the
            // interaction key is shown.
            if (PlayerHasPremiumAccess() && GameFlow.HUDWindow.PortalInfosContainer.GetDisplay())
            {
                if (_display)
                {
                    FadePortalInfosContainer(false);
                }
                ShowInteractionKey(true);
            }

            UpdatePortalVisuals();

            if (PortalInfos.RequireQuest())
            {
                // Removing the handler before adding it keeps repeated replies from stacking
                // duplicate handlers. The same pattern is used for the inventory and guest pass
                // events.
                GameFlow.QuestManager.OnQuestCompleted -= CheckPortalConditions;
                GameFlow.QuestManager.OnQuestCompleted += CheckPortalConditions;
            }

            if (PortalInfos.RequireItem())
            {
                GameGlobals.InventoryHandlerInfo.OnInventoryUpdate -= OnInventoryUpdate;
                GameGlobals.InventoryHandlerInfo.OnInventoryUpdate += OnInventoryUpdate;
            }

            if(RequiresKey().Count > 0)
            {
                GameGlobals.CharacterHandler.OnGuestPassExpire -= OnGuestPassExpire;
                GameGlobals.CharacterHandler.OnGuestPassExpire += OnGuestPassExpire;
            }

            // Look for best time if going to a minigame
            WorldGraphDefines.LevelInfo level = GameFlow.WorldGraph.GetDestinationInfoLevel(PortalInfos);
            // For a minigame destination, a best time request is queued with this portal.
            // OnBestResultForLevel stores a reported time in the provider.
            if (level.IsAMiniGame())
            {
                GameFlow.QueueBestTimeRequest(level.Name, this);
            }
        }
    }

    // Activation controller events callback
    public void ActivationController_OnVisibility(object arg)
    {
        // The argument is cast to bool, so any other type throws here.
        _isVisible = (bool)arg;
        UpdatePortalVisuals();
    }

    public void OnBestResultForLevel(float time)
    {
        _portalInfoProvider.BestTime = time;
    }

    void OnInventoryUpdate(List<Item> itemsAdded, List<Item> itemsRemoved, bool fromEquipedUpdate)
    {
        // Added and removed items are checked together, since either kind of change can affect
        // whether an item requirement is met.
        List<Item> allUpdatedItems = new List<Item>(itemsAdded);
        allUpdatedItems.AddRange(itemsRemoved);

        ValidateItems(allUpdatedItems);
    }

    void OnGuestPassExpire(long expirationTime)
    {
        // Simple fecth for the portal conditions
        RequestPortalInfos();
    }

    void ValidateItems(List<Item> items)
    {
        foreach (Item item in items)
        {
            // One relevant item is enough to trigger a request; the break keeps it to a single
            // request per update.
            if (item != null && item.ItemDescription != null && PortalInfos.IsRequiredItem(item.ItemDescription.ItemId))
            {
                // simple fecth for the portal conditions
                RequestPortalInfos();
                break;
            }
        }
    }

    void OnSyncEvent(SyncEvent receivedEvent)
    {
    }

    public void OnInitData(List<string> args)
    {
        RequestPortalInfos();
    }

    void OnApplicationQuit()
    {
        // In C#, removing a delegate that is not attached has no effect, so this can run from
        // quit, disable and level load.
        RemoveDelegateListener();
    }

    void RemoveDelegateListener()
    {
        GameGlobals.DescriptionHandlerInfo.OnPortalInfos -= OnPortalInfos;
        GameGlobals.InventoryHandlerInfo.OnInventoryUpdate -= OnInventoryUpdate;
        GameGlobals.CharacterHandler.OnGuestPassExpire -= OnGuestPassExpire;
        GameFlow.OnLoadLevel -= OnLoadLevel;
        // QuestManager is null-checked here, unlike the other sources.
        if (GameFlow.QuestManager != null)
        {
            GameFlow.QuestManager.OnQuestCompleted -= CheckPortalConditions;
        }
    }

    void OnDisable()
    {
        RemoveDelegateListener();
    }

    void OnLoadLevel(string levelName)
    {
        RemoveDelegateListener();
    }

    void CheckPortalConditions(int questId)
    {
        // Only quests that this portal requires cause a new request.
        if (PortalInfos.IsRequiredQuest(questId))
        {
            // We look for the portal infos again
            fetchPortalCondition = true;
        }
    }

    void OnTriggerEnter(Collider hit)
    {
        // This reacts only to the Player-tagged collider, only when the HUD interaction key is set
        // and no loading screen is showing.
        if (hit.gameObject.tag == "Player" && GameFlow.HUDWindow.InteractionKey && !GameFlow.IsLoadingScreenEnable())
        {
            // Resetting the timer means OnTriggerStay reruns this method about once per second
            // while the player stays inside.
            _insideTriggerTimer = Time.time;
            if (PortalInfos != null)
            {
                _playerIsInTrigger = true;

                FadePortalInfosContainer(true);

                // Premium access is required when the portal is premium or members-only and the
                // player has neither a subscription nor the required item.
                bool premiumAccesRequired = (PortalInfos.IsPremium || PortalInfos.IsMemberOnly) && !PlayerHasPremiumAccess();
                //When message is for members only, don't write transition to worldmap.
                _portalInfosLabel.SetText(PortalInfos.IsMemberOnly && premiumAccesRequired ? string.Empty : PortalInfos.Destination);
                // The buy button carries the portal's name, which is also the key it was
                // registered under in GameFlow.PortalObjects.
                _instantBuyButton.MessageDataOnClick = name;
                _instantBuyButton.SetDisplay(premiumAccesRequired);
                _instantBuyButton.SetText(PortalInfos.IsMemberOnly ? _learnMoreQuestion : _buyQuestion);

                _portalInfosPremiumBackground.SetDisplay(premiumAccesRequired);
                _portalInfosNormalBackground.SetDisplay(!premiumAccesRequired);
                // The background height is stored for the bottom clamp in Update.
                _currentBackgroundHeight = premiumAccesRequired ? _portalInfosPremiumBackground.RenderWindow.WindowParams.height : _portalInfosNormalBackground.RenderWindow.WindowParams.height;
                // On the premium background the label moves down 28 and turns black.
                _portalInfosLabel.RenderWindow.WindowParams.y = premiumAccesRequired ? 28 : 0  ;
                _portalInfosLabel.Style.normal.textColor = premiumAccesRequired ? Color.black : new Color(0.19607843f, 0.15294118f, 0.15294118f, 1);
               
                SetKeyToDisplay(premiumAccesRequired);
            }
        }
    }

    private void SetKeyToDisplay(bool displayPremiumBackground)
    {
        // The key widget is hidden first; this method only sets its image, position and scale.
        _portalInfosKeyPremium.SetDisplay(false);

        // If background show is premium background, show the key or the islands subscription thumbnail
        if (displayPremiumBackground)
        {
            Texture2D image = null;

            if (PortalInfos.IsMemberOnly)
            {
                // For members-only portals, the image is the HUD Currency entry at index 2 and the
                // inspector item is cleared. The widget takes the image size and is centered in
                // the default key rectangle. For example, a default scale of 64 by 64 and an image
                // of 48 by 48 shift it by 8 on each axis.
                image = (Texture2D)GameFlow.HUDWindow.Currency[2];
                _portalInfosKeyPremium.GetComponent<UIItemInspector>().RemoveItem();
                _portalInfosKeyPremium.SetScale(new Vector2(image.width, image.height));
                _portalInfosKeyPremium.SetPosition(GameFlow.HUDWindow.PICDefaultKeyPos + (GameFlow.HUDWindow.PICDefaultKeyScale - _portalInfosKeyPremium.GetScale()) / 2f);
                
            }
            else
            {
                // Otherwise the first required key is used. If KeyToPackConversion gives a
                // non-empty name, that icon is shown; if not, the key's own icon is shown and the
                // inspector is set to the key.
                List<ItemDescription> itemDesc = RequiresKey();
                if (itemDesc.Count > 0)
                {
                    ItemDescription key = itemDesc[0];

                    if (!string.IsNullOrEmpty(NamingConventionManager.KeyToPackConversion(key.ItemId)))
                    {
                        image = GameFlow.IconBankManager.GetItemIcon(NamingConventionManager.KeyToPackConversion(key.ItemId));
                    }
                    else
                    {
                        image = GameFlow.IconBankManager.GetItemIcon(key.PrefabName);
                        _portalInfosKeyPremium.GetComponent<UIItemInspector>().SetItem(key);
                    }
                    
                    // Omniture Message if first time alert for member only or require subscription
                    if (!_omnitureCallSentOnce)
                    {
                        // This is logged once per visit, and OnTriggerExit clears the flag. It is
                        // skipped when no key is required.
                        Omniture.LogOmniture("MQStats.trackPremiumTrailPopup", GetDestinationLevelName(), PortalInfos.IsMemberOnly);
                        _omnitureCallSentOnce = true;
                    }
                }
                // Key mode always uses the default position and scale. With no key, the image
                // stays null.
                _portalInfosKeyPremium.SetPosition(GameFlow.HUDWindow.PICDefaultKeyPos);
                _portalInfosKeyPremium.SetScale(GameFlow.HUDWindow.PICDefaultKeyScale);
                
            }
            _portalInfosKeyPremium.ChangeNormalBackground(image);
        }
    }

    void OnTriggerStay(Collider hit)
    {
        if (Time.time - _insideTriggerTimer > 1)
        {
            // Rerunning the entry logic refreshes the box after infos arrive or change while the
            // player is inside.
            OnTriggerEnter(hit);
        }
    }

    public bool PlayerHasPremiumAccess()
    {
        // A subscription grants access; otherwise the player must hold a required item.
        return GameFlow.Subscribe || (PortalInfos.RequireItem() && PortalInfos.PlayerHasRequiredItem());
    }

    public bool PlayerHasRequiredItem()
    {
        return PortalInfos.PlayerHasRequiredItem();
    }

    public List<ItemDescription> RequiresKey()
    {
        return PortalInfos.RequireKey();
    }

    public void RequestPortalInfos()
    {
        // The request identity is recorded before sending so that OnPortalInfos can match the
        // reply. The level ID comes from the current level name.
        _goIDPortalRequest = GetComponent<ObjectUniqueId>().ObjectId;
        _levelIDPortalRequest = GameFlow.WorldGraph.LevelIDFromName(GameFlow.LevelName);
        GameGlobals.DescriptionHandlerInfo.RequestPortalInfos(_goIDPortalRequest, _levelIDPortalRequest, "PortalController: " + GameFlow.LevelName, OnPortalInfos);
    }

    private void ShowInteractionKey(bool forceDisplay)
    {
        if (PortalInfos != null && forceDisplay)
        {
            // This requires a child InteractionKeyTrigger, and it does nothing unless forceDisplay
            // is set.
            GetComponentInChildren<InteractionKeyTrigger>().Display(true);
        }
    }

    void Interaction()
    {
        StartCoroutine(WaitForDownloadInitializedAndLoadMonkeyBlaster());
    }

    private IEnumerator WaitForDownloadInitializedAndLoadMonkeyBlaster()
    {
        // After a quarter-second wait, the follow camera is turned off, the HUD is hidden and the
        // MonkeyBlaster scene is loaded.
        yield return new WaitForSeconds(0.25f);

        GameFlow.CameraManager.GetFollowCam().Camera.enabled = false;
        GameFlow.HUDWindow.ShowHUD(false);
        Application.LoadLevel("MonkeyBlaster");
    }

    void OnTriggerExit(Collider hit)
    {
        if (hit.gameObject.tag == "Player" && GameFlow.HUDWindow.PortalInfosContainer != null)
        {
            FadePortalInfosContainer(false);
            _playerIsInTrigger = false;
            // Clearing this lets the next visit log the premium popup again.
            _omnitureCallSentOnce = false;
        }
    }

    void FadePortalInfosContainer(bool fadeIn)
    {
        if (fadeIn)
        {
            // A fade-in shows the container at once so the fade can be seen. A fade-out hides it
            // only when Update finishes the fade.
            GameFlow.HUDWindow.PortalInfosContainer.SetDisplay(true);
        }

        _display = fadeIn;
        // Restarting at zero is fine because Update moves _fadeTime to match the current alpha.
        _fadeTime = 0;
        _updateFade = true;
    }

    public string GetDestinationLevelName()
    {
        int goID;
        // The object ID must parse as an int; otherwise an empty string is returned.
        if (Int32.TryParse(gameObject.GetComponent<ObjectUniqueId>().ObjectId, out goID))
        {
            return GameFlow.WorldGraph.GetDestinationLevelName(PortalInfos.LevelID, goID);
        }
        return String.Empty;
    }

    // portal animation 

    public void PortalAnimationOff()
    {
        // Off looks the object up by name if it is not cached. PortalAnimationOn does not do this
        // lookup.
        if (TimedEventPortalObject == null)
        {
            TimedEventPortalObject = GameObject.Find(TimedEventPortalObjectName);
        }
        if (TimedEventPortalObject != null && TimedEventPortalObject.animation != null && !String.IsNullOrEmpty(TimedEventPortalOffAnim))
        {
            TimedEventPortalObject.animation.Play(TimedEventPortalOffAnim);
        }
        
    }

    public void PortalAnimationOn()
    {
        if (TimedEventPortalObject != null && TimedEventPortalObject.animation != null && !String.IsNullOrEmpty(TimedEventPortalOnAnim))
        {
            TimedEventPortalObject.animation.Play(TimedEventPortalOnAnim);
        }
    }
    /// <summary>
    /// Set in Start from TimedEventPortalObjectName, or later by PortalAnimationOff.
    /// </summary>
    private GameObject TimedEventPortalObject;
}
