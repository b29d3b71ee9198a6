/*
 * Runs the world map window: one tab per tribe plus a dream tab, each with its own background,
 * path texture, portal container and portal list. The portal lists are filled from outside through
 * AddPortalsInDictionary. Awake builds the empty lists, Start finds child elements and arms a
 * one-frame delay, and Update then calls Initialization once. Initialization hides all portal
 * containers, runs the cloud discovery effects and opens either the dream tab or the player's
 * tribe tab. ChangeTab swaps textures, buttons and containers, refreshes the tab's portals and
 * forces every indicator to reposition. Fast travel takes two steps: FastTravelClicked opens a
 * confirmation window carrying the PortalInfos, and OnConfirmation travels on acceptance and then
 * closes the window.
 */
using UnityEngine;
using System.Collections.Generic;
using A2m.Server;

/// <summary>
/// User interface world map. Used for fast traveling, or informations about weyyaks, dream ...
/// </summary>
public class UIWorldMap : TutorialElement, IInspectable
{
    public enum PortalTextureVersion
    {
        Normal = 0,
        NormalHighlighted,
    }

    public UnityEngine.Texture2D[] PortalTextures;

    public UIButton[] TabButton;

    public UIButton[] TribeRegionButton;

    public UIContainer[] TribePortalContainer;

    public UILabel[] TribeCloudLabel;

    public UnityEngine.Vector2[] TribePathPosition;

    UIContainer _tribeCouldsContainer;
    UIContainer _tribeRegionsContainer;
    UILabel _background;
    UILabel _pathTexture;
    UILabel _legendImage;
    bool _skipCloud = false;

    /// <summary>
    /// float.MaxValue keeps Update from initializing before Start. Start stores the current time,
    /// and Initialization puts MaxValue back so initialization runs once.
    /// </summary>
    float _waitOneFrame = float.MaxValue;
    /// <summary>
    /// Index into TabButton, TribePortalContainer and _portals. ChangeTab deselects the tab at this
    /// index before switching, so those arrays need an entry at TribeType.Unknown's value from the
    /// start.
    /// </summary>
    int _currentlySelectedTribe = (int)TribeType.Unknown;

    /// <summary>
    /// Portal lists keyed by tribe value. GetCurrentTribePortals reads the list of the selected
    /// tab.
    /// </summary>
    Dictionary<int, List<WorldMapPortalPointInfo>> _portals = new Dictionary<int, List<WorldMapPortalPointInfo>>();
    List<UIWorldMapIndicator> _indicatorList = new List<UIWorldMapIndicator>();

    string _fastTravelAccept = "UI_FastTravel_Accept";

    public void Awake()
    {
        // Portals dictionary init (every tribe value of TribeType)
        for (int i = 0; i < (int)TribeType.Count; ++i)
        {
            // Each tribe value gets a list; AddPortalsInDictionary throws for any other value.
            _portals.Add(i, new List<WorldMapPortalPointInfo>());
        }
    }

    public void Start()
    {
        GameGlobals.LocalizationHandler.GetUIText(_fastTravelAccept, out _fastTravelAccept);

        _background = transform.FindChild("Background").GetComponent<UILabel>();
        _pathTexture = transform.FindChild("PathTexture").GetComponent<UILabel>();
        _legendImage = transform.FindChild("LegendImage").GetComponent<UILabel>();
        _tribeCouldsContainer = transform.FindChild("TribeClouds").GetComponent<UIContainer>();
        _tribeRegionsContainer = transform.FindChild("TribeRegions").GetComponent<UIContainer>();
        UIWorldMapIndicator[] indicators = transform.FindChild("MapIndicators").GetComponentsInChildren<UIWorldMapIndicator>();
        foreach (UIWorldMapIndicator indicator in indicators)
        {
            _indicatorList.Add(indicator);
        }

        // Once the time is stored, the check in Update passes on the first later frame whose time
        // is greater.
        _waitOneFrame = UnityEngine.Time.time;
        if (!GameFlow.Subscribe)
        {
            // Non-members see the membership button and a disabled fast travel icon.
            transform.FindChild("BecomeMember").GetComponent<UIButton>().SetDisplay(true);
            transform.FindChild("FastTravelIcon").GetComponent<UIButton>().SetEnableUI(false);
            Omniture.LogOmniture("MQStats.trackMapPopup");
        }
    }

    public void Update()
    {
        if (_waitOneFrame < UnityEngine.Time.time)
        {
            Initialization();
        }

        // Indicators are asked every frame, but each one decides in RefreshUpdate whether enough
        // time has passed.
        foreach (UIWorldMapIndicator indicator in _indicatorList)
        {
            indicator.RefreshUpdate();
        }
    }

    /// <summary>
    /// Initiate world map (1 frame delay)
    /// </summary>
    void Initialization()
    {
        // Hide all container
        foreach (UIContainer tribePortalElements in TribePortalContainer)
        {
            if (tribePortalElements != null)
            {
                // GetComponentsInChildren also returns the container's own UIContainer, so the
                // parent itself is hidden too.
                UIContainer[] allTribePortalElements = tribePortalElements.GetComponentsInChildren<UIContainer>();
                foreach (UIContainer portalElement in allTribePortalElements)
                {
                    portalElement.SetDisplay(false);
                }

                // Only ChangeTab reactivates a container, and only the selected tab's.
                tribePortalElements.gameObject.active = false;
            }
        }

        // Search character dream area
        int selectedTab = StartCloud() ? (int)TribeType.Unknown : (int)GameFlow.InfoLevel.Tribe;
        // StartCloud returns true when a discovered cloud starts flashing and clouds are not
        // skipped. That opens the dream tab (Unknown); otherwise the player's own tribe tab opens.
        ChangeTab(selectedTab);

        // Setting it back to float.MaxValue stops Update from running this again.
        _waitOneFrame = float.MaxValue;
    }

    /// <summary>
    /// Change current tab
    /// </summary>
    /// <param name="tabIndexClicked">Tab index clicked</param>
    void ChangeTab(string tabIndexClicked)
    {
        // The sound plays even when the string does not parse or names the tab already open.
        GameFlow.HUDWindow.PlayUISound("OnScroll");

        int tabIndex;
        // Re-clicking the current tab, or a non-numeric value, leaves the map unchanged.
        if (int.TryParse(tabIndexClicked, out tabIndex) == true && _currentlySelectedTribe != tabIndex)
        {
            ChangeTab(tabIndex);
        }
    }

    /// <summary>
    /// Switch tab
    /// </summary>
    /// <param name="index">New tab</param>
    void ChangeTab(int index)
    {
        // Fetch map textures
        _background.ChangeNormalBackground(GameFlow.HUDWindow.WorldMapTexture[index]);
        // index must be valid for both HUD texture arrays and for TribePathPosition.
        _pathTexture.ChangeNormalBackground(GameFlow.HUDWindow.WorldPathTexture[index]);
        _pathTexture.SetScale(GameFlow.HUDWindow.WorldPathTexture[index].width, GameFlow.HUDWindow.WorldPathTexture[index].height);
        _pathTexture.SetPosition(TribePathPosition[index]);

        // Fetch button informations
        TabButton[_currentlySelectedTribe].ButtonSelection(false);
        TabButton[index].ButtonSelection(true);
        TabButton[index].ChangeNormalBackground(null);

        // Fetch new display state
        var allTribePortalElements = TribePortalContainer[_currentlySelectedTribe].GetComponentsInChildren<UIContainer>();
        foreach (UIContainer portalElement in allTribePortalElements)
        {
            portalElement.SetDisplay(false);
        }

        // The old container is deactivated after its children are hidden. The new one is activated
        // before its children are shown, because GetComponentsInChildren skips inactive objects by
        // default.
        TribePortalContainer[_currentlySelectedTribe].gameObject.active = false;
        TribePortalContainer[index].gameObject.active = true;

        UIContainer[] allTribePortalContainers = TribePortalContainer[index].GetComponentsInChildren<UIContainer>();
        foreach (UIContainer portalContainer in allTribePortalContainers)
        {
            portalContainer.SetDisplay(true);
        }

        // Stored before the portal fetch below because GetCurrentTribePortals and
        // GetCurrentSelectedTribe read this field.
        _currentlySelectedTribe = index;

        // Fetch portals infos
        foreach (WorldMapPortalPointInfo portal in GetCurrentTribePortals())
        {
            portal.FetchPortalInfo();
        }

        // Show / Hide clouds
        bool isDream = (GetCurrentSelectedTribe() == TribeType.Unknown);
        // Clouds and tribe regions are visible only on the dream tab.
        _tribeRegionsContainer.SetDisplay(isDream);
        _tribeCouldsContainer.SetDisplay(isDream);

        // If you teleport in clouds, position indicator must be updated
        foreach (UIWorldMapIndicator indicator in _indicatorList)
        {
            indicator.ForceMapIndicatorUpdate();
        }
    }

    /// <summary>
    /// Return current tab selected
    /// </summary>
    /// <returns></returns>
    public TribeType GetCurrentSelectedTribe()
    {
        // Values outside TribeType map to Unknown, so an index with no enum member reads as the
        // dream tab.
        return System.Enum.IsDefined(typeof(TribeType), _currentlySelectedTribe) ? (TribeType)_currentlySelectedTribe : TribeType.Unknown;
    }

    /// <summary>
    /// Return a current tab portals list
    /// </summary>
    /// <returns>List of WorldMapPortalPointInfo</returns>
    public List<WorldMapPortalPointInfo> GetCurrentTribePortals()
    {
        // A missing key gives a fresh empty list, so adding to that result changes nothing stored.
        return _portals.ContainsKey(_currentlySelectedTribe) ? _portals[_currentlySelectedTribe] : new List<WorldMapPortalPointInfo>();
    }

    public void AddPortalsInDictionary(TribeType tribeType, WorldMapPortalPointInfo wmppi)
    {
        _portals[(int)tribeType].Add(wmppi);
    }

    /// <summary>
    /// Start discovered clouds flashing
    /// </summary>
    /// <returns>True if new cloud discovered</returns>
    bool StartCloud()
    {
        // Start shaking all clouds
        foreach (UILabel tribeCloudLabel in TribeCloudLabel)
        {
            if (tribeCloudLabel != null)
            {
                // Every cloud starts shaking here. Discovered ones are then switched to flashing
                // or hidden below.
                tribeCloudLabel.StartShaking(10f, 1f, 0.33f, 0f, true);
            }
        }

        bool newCloudFound = false;
        // Copies the keys into a list that both this loop and the later Contains check read.
        List<TribeType> tribeDiscovered = new List<TribeType>(GameGlobals.CharacterInfos.PlayerInfos.Character.TribesDiscovered.Keys);
        foreach (TribeType tribe in tribeDiscovered)
        {
            if (TribeCloudLabel[(int)tribe] != null && TribeRegionButton[(int)tribe] != null && TabButton[(int)tribe] != null)
            {
                // The dictionary's bool chooses flash or hide. In both cases the region button is
                // shown and the tab button's background is cleared.
                if (GameGlobals.CharacterInfos.PlayerInfos.Character.TribesDiscovered[tribe])
                {
                    // Show cloud and quit shaking
                    TribeCloudLabel[(int)tribe].StartFlashing(1, UnityEngine.Color.white, new UnityEngine.Color(1.0f, 1.0f, 1.0f, 0.0f), 1.5f, true);
                    newCloudFound = true;
                }
                else
                {
                    // Hide cloud
                    TribeCloudLabel[(int)tribe].SetDisplay(false);
                }

                // Show tribe region and enable tab's button
                TribeRegionButton[(int)tribe].SetDisplay(true);
                TabButton[(int)tribe].ChangeNormalBackground(null);
            }

            // Sent for every discovered tribe, including those whose UI elements are missing.
            GameGlobals.CharacterHandler.SendAcknowledgeTribeDiscovered(tribe);
        }

        // Enable only discovered tribe button 
        for (int i = 0; i < 10; ++i)
        {
            // Tabs of undiscovered tribes are turned off, except the Unknown tab. Indices 0 to 9
            // are checked, so TabButton needs at least ten entries.
            if (!tribeDiscovered.Contains((TribeType)i) && TabButton[i] != null && i != (int)TribeType.Unknown)
            {
                TabButton[i].enabled = false;
            }
        }


        // Don't start cloud if area discovery is disable
        return (newCloudFound && !_skipCloud);
    }

    /// <summary>
    /// Called when FastTravel button is clicked
    /// </summary>
    /// <param name="levelInfo"></param>
    /// <param name="portalInfos"></param>
    /// <param name="inspectImage"></param>
    public void FastTravelClicked(WorldGraphDefines.LevelInfo levelInfo, PortalInfos portalInfos, UnityEngine.Texture2D inspectImage)
    {
        List<UnityEngine.Texture> texturesToDispllay = null;
        string messageToDisplay = string.Empty;

        // _fastTravelAccept is a format string whose {0} receives the level's in-game name.
        // portalInfos travels along as confirmation data and comes back in OnConfirmation.
        GameFlow.HUDWindow.ConfirmationManager
            .OpenConfirmationWindow(
            ConfirmationDefines.ConfirmationTypes.FastTravel,
            gameObject,
                messageToDisplay + string.Format(_fastTravelAccept, levelInfo.InGameName),
            texturesToDispllay,
            portalInfos);
    }

    void OnConfirmation(ConfirmationDefines.ConfirmationAnswer answer)
    {
        // Only fast travel answers are handled. Others log a warning and return before the window
        // is closed.
        if (answer.ConfirmationType == ConfirmationDefines.ConfirmationTypes.FastTravel)
        {
            if (answer.IsAccepted && answer.ConfirmationData != null && answer.ConfirmationData is PortalInfos)
            {
                PortalInfos portalInfos = (PortalInfos)answer.ConfirmationData;
                if (portalInfos != null)
                {
                    // An accepted answer starts travel to the portal's level and object id. A
                    // declined one falls through to closing.
                    GameGlobals.ExtLevelEditor.FastTravel(portalInfos.LevelID, portalInfos.GoID);
                }
            }
        }
        else
        {
            UnityEngine.Debug.LogWarning("OnConfirmation for type " + answer.ConfirmationType + " is not handled.");
            return;
        }


        // Closes the fast travel window whether the answer was accepted or declined.
        GameFlow.HUDWindow.ConfirmationManager.CloseConfirmationWindow(answer.ConfirmationType);
    }

    /// <summary>
    /// Display legend image
    /// </summary>
    /// <param name="changedData">True display LegendImage</param>
    void SetLegendImageDisplay(UIButton.MessageHoverChangedData changedData)
    {
        // The legend shows while hovering and hides on hover out.
        _legendImage.SetDisplay(changedData.HoverOn);
    }

    /// <summary>
    /// Define the way the world map lock cloud
    /// </summary>
    /// <param name="setting">Indicate info about clound setting</param>
    /// <param name="context">not used</param>
    /// <returns></returns>
    public override bool TutorialEntrySetting(string setting, string context)
    {
        if (UnityEngine.Debug.isDebugBuild)
        {
            UnityEngine.Debug.Log("TutorialEntrySetting setting : " + setting);
        }

        // Either tutorial setup sets _skipCloud, so StartCloud returns false and the player's
        // tribe tab opens instead of the dream tab. This only takes effect if it is set before
        // Initialization runs. Any other setting returns false.
        if (setting == "Setup_WorldMapTutorial01" || setting == "Setup_WorldMapTutorial02")
        {
            _skipCloud = true;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Called before inspector set text
    /// </summary>
    /// <param name="inspectorInfos"></param>
    public void PreProcessInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
    {
        if (inspectorInfos.InspectedObject != null)
        {
            // Set portal name
            GameGlobals.LocalizationHandler.GetUIText(GameFlow.Subscribe ? "INSP_FastTravel_Member" : "INSP_FastTravel_NonMember", ref inspectorInfos.InspectedName, ref inspectorInfos.Description);
        }
        else
        {
            // With no inspected object only the name is cleared; the description is left as passed
            // in.
            inspectorInfos.InspectedName = string.Empty;
        }
    }

    /// <summary>
    /// Called after inspector set text
    /// </summary>
    /// <param name="inspectorInfos"></param>
    public void UpdateInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
    {
    }

    /// <summary>
    /// Called after inspector has been showned
    /// </summary>
    /// <param name="inspectorInfos"></param>
    public void PostProcessInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
    {
    }
}
