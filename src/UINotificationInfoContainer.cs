/*
 * Shows a carousel of notification popups. DisplayPopupsForEvents flattens the per-event lists and
 * downloads their asset bundles behind a loading timer; once every download callback has arrived,
 * it instantiates the first popup. Next and previous navigation instantiate the neighbouring popup
 * and slide both popups over 0.25 seconds, then destroy the old one and refresh the arrows.
 * _indexOfCurrentPopup indexes two parallel lists built in the same order, _currentPopupPrefabObj
 * is the popup on screen, and _previousPopupPrefabObj is the one being replaced. _transitioning
 * blocks navigation during a slide, and closing quits the HUD menu and updates the notification
 * proxy's count.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UINotificationInfoContainer : MonoBehaviour
{
    public UIButton NextPopupArrow;
    public UIButton PreviousPopupArrow;

    private GameObject _previousPopupPrefabObj;
    private GameObject _currentPopupPrefabObj;

    private List<string> _listOfPopupAssetNames;
    private List<NotificationVO> _listOfPopupAssetData;
    private Dictionary<NotificationEventType, List<NotificationVO>> _notificationAssetsDictionary;

    private int _indexOfCurrentPopup;
    private int _totalPopupsLoaded;

    private bool _transitioning;
    private const float DURATION_OF_SLIDE = .25f;
    /// <summary>
    /// Horizontal offset of 800 used to place a popup just off screen on one side before or after a
    /// slide.
    /// </summary>
    private static Vector2 POPUP_LEFT_SLIDE_POSITION = new Vector2(-800f, 0);
    private static Vector2 POPUP_RIGHT_SLIDE_POSITION = new Vector2(800f, 0);

    private void Start()
    {
    }

    public void DisplayPopupsForEvents(Dictionary<NotificationEventType, List<NotificationVO>> notificationAssetsDictionary)
    {
        // Resets the index and the download counter so a repeated call starts from the first
        // popup.
        _indexOfCurrentPopup = 0;
        _totalPopupsLoaded = 0;
        _notificationAssetsDictionary = notificationAssetsDictionary;

        GetAssetNamesAndData();
        // OnNotificationPopupsDownloaded is called back per bundle and counts arrivals until the
        // whole list is in.
        GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfTheseBundles(OnNotificationPopupsDownloaded, null, _listOfPopupAssetNames, false);
        GameFlow.HUDWindow.OpenLoadingTimer(true);
    }

    public void ShowNextPopupOrClose()
    {
        // The next arrow's visibility serves as the "more popups" flag. Both arrows are hidden
        // whenever the activity hub and map are not visible, and in that case this always closes.
        if (NextPopupArrow.GetDisplay())
        {
            ShowNextPopupForDisplay();
        }        
        else
        {
            Close();
        }
    }

    public void OnNotificationPopupsDownloaded(string popupAssetName, object data)
    {
        _totalPopupsLoaded++;

        // Example: with 3 asset names, the third callback hides the loading timer and shows popup
        // 0.
        if (_totalPopupsLoaded >= _listOfPopupAssetNames.Count)
        {
            GameFlow.HUDWindow.OpenLoadingTimer(false);
            ShowPopupForDisplay(true);
        }
    }

    /// <summary>
    /// The popup argument is ignored; any quit request closes the whole container.
    /// </summary>
    void QuitMenu(string popup)
    {
        Close();
    }

    public static void Close()
    {
        GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.NotificationInfoContainer);
        // After quitting the menu, the notification proxy is told to leave permanent notification
        // types out of its count.
        GameFlow.HUDWindow.NotificationProxy.IgnorePermanentNotificationTypesInCount();
    }

    void AcceptButtonClick()
    {
        UIEventPopup eventPopup = _currentPopupPrefabObj.GetComponent<UIEventPopup>();
        if (eventPopup != null)
        {
            // An EventId of 0 is treated as unset and is looked up from the prefab name, which
            // InitializeCurrentPopupPrefab set to the asset name.
            if (eventPopup.EventId == 0)
            {
                eventPopup.EventId = GameFlow.EventPrefabsXML.GetEventFromPrefabName(_currentPopupPrefabObj.name);
            }

            Analytics.Notification.OnClick(_currentPopupPrefabObj.name);
        }
        Close();
    }

    private void ShowPopupForDisplay(bool firstPopup)
    {
        // Only the first call instantiates here; during navigation the new popup was already
        // instantiated before the slide started.
        if (firstPopup)
        {
            InitializeCurrentPopupPrefab();
        }
        // Destroys the popup that was slid out, so the old popup disappears only after its slide
        // has had time to finish.
        DestroyPreviousPopup();

        // When the activity hub and map are hidden, both arrows are hidden, which turns
        // ShowNextPopupOrClose into a plain close.
        if (!GameFlow.HUDWindow.IsActivityHubAndMapVisible())
        {
            NextPopupArrow.SetDisplay(false);
            PreviousPopupArrow.SetDisplay(false);
            return;
        }

        // Example: with 3 popups at index 1 both arrows show; at index 2 only the previous arrow
        // shows; at index 0 only the next arrow shows.
        if (_indexOfCurrentPopup == _listOfPopupAssetNames.Count - 1)
        {
            NextPopupArrow.SetDisplay(false);
        }
        else
        {
            NextPopupArrow.SetDisplay(true);
        }

        if (_indexOfCurrentPopup == 0)
        {
            PreviousPopupArrow.SetDisplay(false);
        }
        else
        {
            PreviousPopupArrow.SetDisplay(true);
        }
    }

    private void ShowNextPopupForDisplay()
    {   
        if (_transitioning)
        {
            return;
        }

        // The new popup enters from the right while the old one leaves to the left. With the
        // container at x = 0, the old popup's slide is given (0, -800) and the new one's (800, 0).
        _indexOfCurrentPopup++;
        _previousPopupPrefabObj = _currentPopupPrefabObj;
        InitializeCurrentPopupPrefab();

        SlidePopupToRight(_previousPopupPrefabObj);
        SlidePopupToLeft(_currentPopupPrefabObj, true);

        StartCoroutine(WaitForTransitionAndShowNextPopup());
    }

    private void ShowPreviousPopupForDisplay()
    {
        if (_transitioning)
        {
            return;
        }

        // The mirror of ShowNextPopupForDisplay: the old popup's slide is given (0, 800) and the
        // new one's (-800, 0).
        _indexOfCurrentPopup--;
        _previousPopupPrefabObj = _currentPopupPrefabObj;
        InitializeCurrentPopupPrefab();

        SlidePopupToLeft(_previousPopupPrefabObj);
        SlidePopupToRight(_currentPopupPrefabObj, true);

        StartCoroutine(WaitForTransitionAndShowNextPopup());
    }

    IEnumerator WaitForTransitionAndShowNextPopup()
    {
        _transitioning = true;
        // Waits the slide duration, then clears the flag and lets ShowPopupForDisplay destroy the
        // outgoing popup and update the arrows.
        yield return new WaitForSeconds(DURATION_OF_SLIDE);

        _transitioning = false;
        ShowPopupForDisplay(false);
    }

    private void InitializeCurrentPopupPrefab()
    {
        // An index outside the lists instantiates nothing.
        if (_indexOfCurrentPopup < _listOfPopupAssetNames.Count && _indexOfCurrentPopup >= 0)
        {
            string currentPopupName = _listOfPopupAssetNames[_indexOfCurrentPopup];
            AssetBundleDownload assetBundle;
            // Only a popup whose bundle is present in AssetBundleObjects is instantiated.
            if (GameFlow.SceneData.AssetBundleObjects.TryGetValue(currentPopupName, out assetBundle))
            {
                PrefabInfo prefabInfo = GameFlow.SceneData.LevelData.PrefabLibs.GetPrefabByName(currentPopupName);
                // The main asset is taken from the bundle stored under the name found in the
                // prefab library for this popup.
                AssetBundleDownload prefabAssetBundle = GameFlow.SceneData.AssetBundleObjects[prefabInfo.Name];
                GameObject currentPopupAsset = (GameObject)prefabAssetBundle.GetMainAsset();
                
                if (currentPopupAsset != null)
                {
                    _currentPopupPrefabObj = (GameObject)Instantiate(currentPopupAsset);
                    _currentPopupPrefabObj.name = currentPopupName;      // So we can cleanly destroy it
					GameObject containerGameObject = GameFlow.HUDWindow.NotificationInfoContainer.Menu;
					_currentPopupPrefabObj.transform.parent = containerGameObject.transform;

                    UIContainer parentContainer = containerGameObject.GetComponent<UIContainer>();
                    // The container is shown before its children are updated.
                    parentContainer.SetDisplay(true);     // Be sure to show the UI, otherwise it won't update  

                    parentContainer.UpdateChilds();

                    // Fill in popup's data
                    UIContainer popupContainerInstance = _currentPopupPrefabObj.GetComponent<UIContainer>();
                    // Data is copied only when the notification carries some, so a popup without
                    // data keeps the prefab's own.
                    if (_listOfPopupAssetData[_indexOfCurrentPopup].Data != null)
                    {
                        popupContainerInstance.Data = _listOfPopupAssetData[_indexOfCurrentPopup].Data;
                    }

                    // Ensure proper window options for popup
                    popupContainerInstance.RenderWindow.WindowOptions.FixedXPosition = UIBase.UIFixedXPosition.Center;
                    popupContainerInstance.RenderWindow.WindowOptions.FixedYPosition = UIBase.UIFixedYPosition.Center;

                    popupContainerInstance.enabled = true;
                    popupContainerInstance.SetDisplay(true);     // Be sure to show the UI, otherwise it won't update
                    popupContainerInstance.ApplyWindowOptions();

                    // An impression is recorded on every instantiation, so returning to a popup
                    // with the previous arrow records it again.
                    Analytics.Notification.OnImpression(currentPopupName);
                }
            }
        }
    }

    private void DestroyPreviousPopup()
    {
        // Empty container
        if (_previousPopupPrefabObj != null)
        {
            Destroy(_previousPopupPrefabObj);
        }
    }
    
    private void SlidePopupToLeft(GameObject popupGameObject, bool startOffScreen = false)
    {
        UITransitionHandler transHandler = SetupTransitionHandler(popupGameObject);
        Vector2 finalPosition = popupGameObject.GetComponent<UIContainer>().GetPosition();
        // SlidePopupToLeft uses start = final - (-800, 0), i.e. 800 to the right. startOffScreen
        // true passes (x + 800, x); false passes (x, x + 800).
        Vector2 startPosition = finalPosition - POPUP_LEFT_SLIDE_POSITION;

        if (startOffScreen)
        {
            transHandler.SetTransitionSlide(startPosition, finalPosition);
        }
        else
        {
            transHandler.SetTransitionSlide(finalPosition, startPosition);
        }
    }

    private void SlidePopupToRight(GameObject popupGameObject, bool startOffScreen = false)
    {
        UITransitionHandler transHandler = SetupTransitionHandler(popupGameObject);
        Vector2 finalPosition = popupGameObject.GetComponent<UIContainer>().GetPosition();
        // SlidePopupToRight uses start = final - (800, 0). startOffScreen true passes (x - 800,
        // x); false passes (x, x - 800).
        Vector2 startPosition = finalPosition - POPUP_RIGHT_SLIDE_POSITION;

        if (startOffScreen)
        {
            transHandler.SetTransitionSlide(startPosition, finalPosition);
        }
        else
        {
            transHandler.SetTransitionSlide(finalPosition, startPosition);
        }
    }

    private UITransitionHandler SetupTransitionHandler(GameObject popupGameObject)
    {
        // Reuses an existing transition handler and adds one only when missing, so repeated slides
        // do not stack components.
        UITransitionHandler transHandler = popupGameObject.GetComponent<UITransitionHandler>();
        if (transHandler == null)
        {
            transHandler = popupGameObject.AddComponent<UITransitionHandler>();
        }

        transHandler.Slide = true;
        transHandler.Duration = DURATION_OF_SLIDE;

        return transHandler;
    }

    private void GetAssetNamesAndData()
    {
        _listOfPopupAssetNames = new List<string>();
        _listOfPopupAssetData = new List<NotificationVO>();

        // Names and notifications are appended at the same index, so index i in one list matches
        // index i in the other. The order follows the dictionary's enumeration.
        foreach (KeyValuePair<NotificationEventType, List<NotificationVO>> kvp in _notificationAssetsDictionary)
        {
            List<NotificationVO> assets = kvp.Value;
            for (int i = 0; i < assets.Count; ++i)
            {
                _listOfPopupAssetNames.Add(assets[i].AssetName);
                _listOfPopupAssetData.Add(assets[i]);
            }
        }
    }
}
