/*
 * Opens a contextual popup prefab either inside the HUD's ContextualPopupMenu or inside a
 * container the caller supplies, then downloads the prefab's asset bundle and wires it into that
 * menu. Each Open entry point takes the default prefab name from the prefab selector and records
 * whether the popup lives in the HUD popup menu, which IsShowingHudWindowPopup reports back. Most
 * of them also log an impression. On the HUD path, Open subscribes OnHudWindowMenuOpen to
 * MenuInstantiateDone and opens or queues the menu with the prefab name as its data; that callback
 * starts the download. OnMenuDownloaded instantiates the bundle's main asset under the menu and
 * points its exit and goto buttons at that menu.
 */
using UnityEngine;
using A2m.Server;

public class ContextualPopup
{
    /// <summary>
    /// True when the popup sits in the HUD's ContextualPopupMenu and false when it is placed in
    /// another container. UIContextualPopup reads it to decide how to close the popup.
    /// </summary>
    bool _showingHudWindowPopup = true;

    public bool IsShowingHudWindowPopup()
    {
        return _showingHudWindowPopup;
    }

    /// <summary>
    /// Logs no impression. The HUD flag defaults to false here, unlike most other entry points.
    /// </summary>
    public void OpenDefault(bool showingFromHudWindowPopup = false)
    {
        string prefabName = GameFlow.PrefabSelectorsXML.GetDefaultPrefab();
        _showingHudWindowPopup = showingFromHudWindowPopup;
        Open(prefabName, false);
    }

    /// <summary>
    /// The only entry point that bypasses the HUD menu: the prefab downloads straight into
    /// menuContainer, so closing it later hides that container.
    /// </summary>
    public void OpenAvatar(GameObject menuContainer)
    {
        string prefabName = GameFlow.PrefabSelectorsXML.GetDefaultPrefab();
        _showingHudWindowPopup = false;
        Open(prefabName, menuContainer);
        Analytics.ContextualUpsell.OnImpression("Avatar", prefabName);
    }

    public void OpenEmote()
    {
        string prefabName = GameFlow.PrefabSelectorsXML.GetDefaultPrefab();
        _showingHudWindowPopup = true;
        Open(prefabName, false);
        Analytics.ContextualUpsell.OnImpression("Emote", prefabName);
    }

    /// <summary>
    /// The impression is logged only when calledFrom is non-empty, and its text is used as the
    /// source label.
    /// </summary>
    public void OpenHud(string calledFrom = null, bool showingFromHudWindowPopup = true, bool queueMenuToOpen = false)
    {
        string prefabName = GameFlow.PrefabSelectorsXML.GetDefaultPrefab();
        _showingHudWindowPopup = showingFromHudWindowPopup;
        Open(prefabName, queueMenuToOpen);
        if (!string.IsNullOrEmpty(calledFrom))
            Analytics.ContextualUpsell.OnImpression(calledFrom, prefabName);
    }

    public void OpenInstantRevive()
    {
        string prefabName = GameFlow.PrefabSelectorsXML.GetDefaultPrefab();
        _showingHudWindowPopup = true;
        Open(prefabName, false);
        Analytics.ContextualUpsell.OnImpression("InstantRevive", prefabName);
    }

    public void OpenItem(ItemDescription item, bool isFromInventory = false)
    {
        string prefabName = GameFlow.PrefabSelectorsXML.GetDefaultPrefab();
        _showingHudWindowPopup = true;
        Open(prefabName, false);
        Analytics.ContextualUpsell.OnImpression("Item", prefabName);
    }

    /// <summary>
    /// Tracks through Omniture with the map membership link, not through a ContextualUpsell
    /// impression.
    /// </summary>
    public void OpenMap()
    {
        string prefabName = GameFlow.PrefabSelectorsXML.GetDefaultPrefab();
        _showingHudWindowPopup = true;
        Open(prefabName, false);
        Omniture.LogOmniture("MQStats.linkMapMembership");
    }

    /// <summary>
    /// Queued rather than opened immediately, which also makes the menu non-modal; no impression is
    /// logged.
    /// </summary>
    public void OpenMinigameLimitedPlay()
    {
        string prefabName = GameFlow.PrefabSelectorsXML.GetDefaultPrefab();
        _showingHudWindowPopup = true;
        Open(prefabName, true);
    }

    public void OpenPortal(PortalInfos portal)
    {
        string prefabName = GameFlow.PrefabSelectorsXML.GetDefaultPrefab();
        _showingHudWindowPopup = true;
        Open(prefabName, false);
        Analytics.ContextualUpsell.OnImpression("Portal", prefabName);
    }

    void Open(string prefabName, bool queueMenuToOpen)
    {
        if (string.IsNullOrEmpty(prefabName))
        {
            Debug.LogError("OpenSelectedContextualPopup failed.  Prefab name is null or empty.");
            return;
        }

        // Removing the handler before adding it keeps exactly one subscription, so repeated opens
        // don't start duplicate downloads for a single menu instantiation.
        GameFlow.HUDWindow.MenuInstantiateDone -= this.OnHudWindowMenuOpen;
        GameFlow.HUDWindow.MenuInstantiateDone += this.OnHudWindowMenuOpen;

        // Queued menus are made non-modal, while immediately opened ones are modal.
        if (queueMenuToOpen)
        {
            GameFlow.HUDWindow.ContextualPopupMenu.Modal = false;
            GameFlow.HUDWindow.QueueMenuToOpen(GameFlow.HUDWindow.ContextualPopupMenu, prefabName);
        }
        else
        {
            GameFlow.HUDWindow.ContextualPopupMenu.Modal = true;
            GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.ContextualPopupMenu, prefabName);
        }
    }

    /// <summary>
    /// Container overload: no HUD menu or event is involved, and the download starts at once into
    /// the given object.
    /// </summary>
    void Open( string prefabName, GameObject menu )
    {
        if( string.IsNullOrEmpty( prefabName ) )
        {
            Debug.LogError( "OpenSelectedContextualPopup failed.  Prefab name is null or empty." );
            return;
        }

        if( Debug.isDebugBuild )
        {
            Debug.Log( string.Format( "Opening contextual popup prefab name {0} on UIMenu ContextualPopupMenu.", prefabName ) );
        }

        DownloadMenu( prefabName, menu );
    }

    /// <summary>
    /// MenuInstantiateDone is shared by every HUD menu, so other menu names are ignored; the
    /// handler stays subscribed either way.
    /// </summary>
    void OnHudWindowMenuOpen( string menuName, object data )
    {
        if( menuName != GameFlow.HUDWindow.ContextualPopupMenu.MenuName )
        {
            if( Debug.isDebugBuild )
            {
                Debug.Log( "Ignoring OnHudWindowMenuOpen.  Called with menuName: '" + menuName + "'." );
            }

            return;
        }

        if( Debug.isDebugBuild )
        {
            Debug.Log( string.Format( "Downloading prefab {0} for menu {1}", (string)data, menuName ) );
        }
        // The data is cast back to the prefab name that Open passed when it opened or queued the
        // menu.
        DownloadMenu( (string)data, GameFlow.HUDWindow.ContextualPopupMenu.Menu );
    }

    void DownloadMenu(string data, GameObject menu)
    {
        // The target menu is passed along with the callback, and OnMenuDownloaded reads it back as
        // objMenu.
        GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnMenuDownloaded, menu, data, false);
    }

    void OnMenuDownloaded(string assetName, object objMenu)
    {
        AssetBundleDownload assetBundleDownload;

        // Stops early if no bundle is registered under assetName.
        if (!GameFlow.SceneData.AssetBundleObjects.TryGetValue(assetName, out assetBundleDownload))
        {
            Debug.LogError("Could not load asset bundle " + assetName);
            return;
        }

        // The main asset is looked up by the library prefab's Name rather than by assetName
        // directly.
        PrefabInfo info = GameFlow.SceneData.LevelData.PrefabLibs.GetPrefabByName(assetName);

        GameObject prefab = (GameObject)GameFlow.SceneData.AssetBundleObjects[info.Name].GetMainAsset();

        if (prefab == null)
        {
            Debug.LogError(string.Format("Could not create prefab game object for asset name {0}, prefab name {1} ", assetName, info.Name));
            return;
        }

        // Clones the bundle's main asset; the clone, not the bundle asset, is what gets parented
        // and shown.
        prefab = (GameObject)Object.Instantiate(prefab);
        if (prefab == null)
        {
            Debug.LogError(string.Format("Could not instantiate prefab game object for asset name {0}, prefab name {1} ", assetName, info.Name));
            return;
        }
        
        GameObject menu = objMenu as GameObject;
        
        Transform exitButtonTransform = prefab.transform.FindChild("ExitButton");
        Transform gotoButtonTransform = prefab.transform.FindChild("GotoButton");

        // Parenting happens before the button checks, so a prefab without the buttons still stays
        // under the menu.
        prefab.transform.parent = menu.transform;

        if (exitButtonTransform == null || gotoButtonTransform == null)
        {
            if (exitButtonTransform == null)
                Debug.LogError("Could not find ExitButton for contextual popup " + info.Name);
            if (gotoButtonTransform == null)
                Debug.LogError("Could not find GotoButton for contextual popup " + info.Name);
            return;
        }

        UIExitButton exitButton = exitButtonTransform.GetComponent<UIExitButton>();
        UIButton gotoButton = gotoButtonTransform.GetComponent<UIButton>();

        if( menu == null )
        {
            Debug.LogError( "ContextualPopupMenu.Menu is null.  Cannot configure exit button" );
            return;
        }

        // The exit button closes the whole host menu, not just the prefab clone.
        exitButton.WindowToClose = menu;

        // Goto clicks are routed to the container instead of the parent.
        gotoButton.MessageToParent = false;
        gotoButton.MessageToContainer = true;

        UIContainer container = menu.GetComponent<UIContainer>();
        UIContainer newContainer = prefab.GetComponent<UIContainer>();

        // Shows the host container, enables the new one, refreshes the host's child list, then
        // shows the prefab's container.
        container.SetDisplay(true);
        newContainer.enabled = true;
        container.UpdateChilds();
        newContainer.SetDisplay(true);
    }
}
