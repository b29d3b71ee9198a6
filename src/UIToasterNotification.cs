/*
 * Shows queued toast notifications one at a time as a HUD menu. Each frame, Update either keeps
 * the current toast up or closes it once its TTL runs out or its CanDisplay check fails. It then
 * pops the next toast from ToasterEventsProxy, or quits the menu when the queue is empty. Showing
 * a toast lays out the icon, buttons, title and progress meter, then places the container next to
 * the HUD button named by ToasterPosition. Answers are recorded on the value object and passed
 * back through HandleAcceptDenyMessages. One instance is reused for every toast, so the layout
 * steps restore cached editor positions before each use.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIToasterNotification : MonoBehaviour {

	
	#region member variables
	
	public	UIContainer NotificationContainer = null;

	public 	UIContainer AcceptDenyButtonContainer = null;
	public	UIButton ActionAcceptButton = null;
	public	UIButton ActionDenyButton = null;
	public	UILabel BackgroundLabel = null;	
	public	UIToasterBackgrounds ToasterBackgrounds = null;

	public	UILabel IconLabel = null;
	public	UILabel TitleLabel	= null;

	public	UITransitionHandler TransitionHandler = null;
    public UIToasterProgressMeter ProgressMeter = null;
    public UIButton ExitButton = null;
	
	public	string	SoundOnDisplay;

	/// <summary>
	/// Window rects as set in the editor, keyed by GameObject name and captured in Awake, so that
	/// layout changes made for one toast can be undone for the next.
	/// </summary>
	private	Dictionary<string, Rect> _originalWindowParams = new Dictionary<string, Rect>();
	
	private	const	string	ACTION_ACCEPT = "accept";
	private	const	string	ACTION_DENY = "deny";
	private	const	string	ACTION_DISMISS = "dismiss";
    private const string ACTION_IGNORE = "ignore";

	/// <summary>
	/// A TTL of exactly 0 never expires; such a toast closes only through an action or a failing
	/// CanDisplay check.
	/// </summary>
	public const float INDEFINITE_TTL_SECONDS = 0f;

	
	private	ToasterOrientation _orientationOfToaster = ToasterOrientation.DOWN;
	private	ToasterSize _sizeOfToaster = ToasterSize.SMALL;
	private	ToasterValueObject _currentToasterValueObject = null;
	/// <summary>
	/// Holds an absolute Time.time deadline rather than a duration: a toast shown at 5 s with a 10
	/// s TTL stores 15.
	/// </summary>
	private	float _totalNotificationDisplayTime = 0f;

	/// <summary>
	/// Set by OnAction and by a failing CanDisplay check; Update reads it on the next frame and
	/// closes the toast.
	/// </summary>
	private bool _closeNotification = false;
	private static readonly Vector3 TRANSITION_INITIAL_OFFSET_FOR_SIDE_BAR = new Vector3(200, 0, 0);
    private static readonly Vector3 TRANSITION_INITIAL_OFFSET_FOR_ACTIVITY_HUB = new Vector3(0, -100, 0);
    private static readonly Vector3 TRANSITION_INITIAL_OFFSET_FOR_NOTIFICATION_MAIL = new Vector3(0, 100, 0);
	private bool _forceExpiry = false;
	/// <summary>
	/// True from a successful ShowNotification until Update closes the toast; while it is false,
	/// Update goes straight to the queue.
	/// </summary>
	private bool _showingNotification = false;
	
	private enum ToasterOrientation {
		DOWN,
		LEFT
	}
	
	private enum ToasterSize {
		SMALL,
		LARGE
	}

	#endregion
	
	#region member functions

	/// <summary>
	/// Runs before any toast is laid out. Dictionary.Add throws if two of these components share a
	/// GameObject name.
	/// </summary>
	public void Awake() {
		_originalWindowParams.Add(AcceptDenyButtonContainer.name, AcceptDenyButtonContainer.RenderWindow.WindowParams);
		_originalWindowParams.Add(ActionAcceptButton.name, ActionAcceptButton.RenderWindow.WindowParams);
		_originalWindowParams.Add(ActionDenyButton.name, ActionDenyButton.RenderWindow.WindowParams);
		_originalWindowParams.Add(TitleLabel.name, TitleLabel.RenderWindow.WindowParams);
	}

    /// <summary>
    /// Closes the current toast with the DISMISS action, which lets the next Update move on to the
    /// queue.
    /// </summary>
    public void ShowNext() {
        OnAction(ACTION_DISMISS);
    }

    public ToasterValueObject GetCurrentNotification()
    {
        // Returns null between toasts, even though the last value object is still held.
        if( _showingNotification )
            return _currentToasterValueObject;
        else
            return null;
    }
    private void Update() {

        if (_showingNotification) {
            // Example: for a toast shown at 5 s with a 10 s TTL, the first frame with Time.time
            // above 15 expires it. With a TTL of 0 the deadline is already past, yet the toast
            // never expires.
            bool bExpired = (Time.time > _totalNotificationDisplayTime) && (_currentToasterValueObject.TtlSeconds != INDEFINITE_TTL_SECONDS);   //  And this TTL is not forever (ie 0)

            // A CanDisplay check that returns false closes the toast silently: no Action is set
            // and HandleAcceptDenyMessages is not called for it.
            if( _currentToasterValueObject.CanDisplay != null && _currentToasterValueObject.CanDisplay( _currentToasterValueObject ) == false ) {
                _closeNotification = true;
            }

            if ( !bExpired && !_closeNotification ) {
                return;
            }


            // Only expiry reports an answer here; a close requested through OnAction has already
            // reported its own.
            if( bExpired ) {
                OnAction(ACTION_IGNORE);
            }

            _forceExpiry = false;
            _closeNotification = false;
            _showingNotification = false;
            // The flags are reset before the fall-through below, so the same frame can pop and
            // show the next toast.
            this.TransitionHandler.ResetTransition();
        }

        // Reached both right after a close and on every frame with nothing showing, so the menu
        // quits as soon as the queue is empty.
        ToasterEventsProxy toasterEventProxy = GameFlow.HUDWindow.ToasterEventsProxy;
        if (!toasterEventProxy.HasWaitingNotifications()) {
            if (Debug.isDebugBuild) Debug.Log("Toaster notification queue: done");
            GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.ToasterEventNotification);
        }
        else {
            if (Debug.isDebugBuild) Debug.Log("Toaster notification queue: moving on to the next");
            ShowNotification(toasterEventProxy.PopNextWaitingNotification());
        }
	}
	
	private void CloseNotification() {
		_closeNotification = true;
	}
	
	
	private void ShowNotification(ToasterValueObject toasterValueObject) {
        // A null value object or an empty title quits the toaster menu without showing anything,
        // and _showingNotification stays false.
        if (toasterValueObject == null || string.IsNullOrEmpty(toasterValueObject.Title)) {
            Debug.LogWarning("Ignoring notification: toasterValueObject or toasterValueObject.Title is null " + toasterValueObject);
            GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.ToasterEventNotification);
            return;
        }

        _currentToasterValueObject = toasterValueObject;

        SetupToasterType(toasterValueObject);
       
        AssignAssetsAndPosition(toasterValueObject);

        _totalNotificationDisplayTime = Time.time + toasterValueObject.TtlSeconds;
        _showingNotification = true;

        if (!string.IsNullOrEmpty(SoundOnDisplay) && SoundOnDisplay != string.Empty)
        {
            GameFlow.HUDWindow.PlayUISound(SoundOnDisplay);
        }

	}
	
	
	private void OnAction(string answer) {

		// Marks the toast for closing first; the actual close and the move to the next toast
		// happen in the next Update.
		CloseNotification();
		
		if (answer == ACTION_ACCEPT) {
            _currentToasterValueObject.Action = ToasterValueObject.ToasterAction.ACCEPT;
		}
		else if (answer == ACTION_DENY) {
            _currentToasterValueObject.Action = ToasterValueObject.ToasterAction.DENY;
		}
        else if (answer == ACTION_DISMISS) {
            _currentToasterValueObject.Action = ToasterValueObject.ToasterAction.DISMISS;
        }
        else if (answer == ACTION_IGNORE) {
            _currentToasterValueObject.Action = ToasterValueObject.ToasterAction.IGNORE;
        }
        // Any other answer string leaves Action as it was before the proxy handles the value
        // object.
        GameFlow.HUDWindow.ToasterEventsProxy.HandleAcceptDenyMessages( _currentToasterValueObject );
	}


    private void SetupToasterType(ToasterValueObject toasterValueObject) {
        // The icon texture comes from the item icon bank by IconName. Without an icon the label is
        // hidden, and SetupTitle moves the title into its space.
        if (toasterValueObject.HasIcon()) {
            IconLabel.SetDisplay(true);
            IconLabel.Style.normal.background = GameFlow.IconBankManager.GetItemIcon(toasterValueObject.IconName);
        }
        else {
            IconLabel.SetDisplay(false);
        }

        SetupActionButtons(toasterValueObject);

        SetupTitle(toasterValueObject);

        UIContainer progressContainer = ProgressMeter.GetComponent<UIContainer>();
        // A TotalForCompletion of 0 hides the meter, so SetupProgressMeter, which divides by that
        // total, is never called with 0 from here.
        if (toasterValueObject.TotalForCompletion == 0) {
            progressContainer.SetDisplay(false);
        }
        else {
            progressContainer.SetDisplay(true);
            // Passing true leaves the meter's text colours unchanged.
            ProgressMeter.SetupProgressMeter(toasterValueObject, true);
        }
    }

    void SetupTitle(ToasterValueObject vo) {
        TitleLabel.SetText(vo.Title);
        TitleLabel.Style.alignment = vo.TextAlignment;
        // Starts from the editor position each time, so shifts made for earlier toasts do not add
        // up. Without an icon, x becomes 78; a bottom action hub moves it to (63, 9); no buttons
        // forces y to 16. Example: no icon, bottom hub and no buttons give (63, 16). With an icon,
        // the editor position is used as is.
        float x = this._originalWindowParams[this.TitleLabel.name].x;
        float y = this._originalWindowParams[this.TitleLabel.name].y;
        if (!vo.HasIcon()) {
            x = 78;
            if (vo.IsForBottomActionHub()) {
                x = 63;
                y = 9;
            }
            if (!vo.HasActionButtons()) {
                y = 16;
            }
        }
        this.TitleLabel.SetPosition(x, y);
    }

    //  Returns true if the toaster displays action buttons
    //  PRECONDITION: The defaults are set in the Unity editor to some state
    bool SetupActionButtons(ToasterValueObject vo) {
        // NONE hides the whole button row and leaves the button rects untouched.
        if (vo.ConfirmationType == ConfirmationDefines.ConfirmationTypes.NONE) {
            this.AcceptDenyButtonContainer.SetDisplay(false);
            return false;
        }

        this.AcceptDenyButtonContainer.SetDisplay(true);
        if (vo.IsForBottomActionHub()) {
            this.AcceptDenyButtonContainer.SetPosition(56, 45);
        } else {
            // Other toasts restore the editor rect, undoing the fixed (56, 45) placement that a
            // bottom-hub toast may have left.
            this.AcceptDenyButtonContainer.RenderWindow.WindowParams = this._originalWindowParams[this.AcceptDenyButtonContainer.name];
        }

        //  Default to both action buttons
        this.ActionAcceptButton.SetDisplay(true);
        this.ActionDenyButton.SetDisplay(true);
        ActionAcceptButton.Content.text = vo.ButtonTextAccept;
        ActionDenyButton.Content.text = vo.ButtonTextDeny;

        // Single-button types hide the other button and centre the remaining one. The two-button
        // case restores both editor rects, which undoes any centring done for an earlier
        // single-button toast.
        if (vo.ConfirmationType == ConfirmationDefines.ConfirmationTypes.Accept) {
            ActionDenyButton.SetDisplay(false);
            CenterActionButton(ActionAcceptButton);
        }
        else if (vo.ConfirmationType == ConfirmationDefines.ConfirmationTypes.Deny) {
            ActionAcceptButton.SetDisplay(false);
            CenterActionButton(ActionDenyButton);
        }
        else {
            ActionAcceptButton.RenderWindow.WindowParams = this._originalWindowParams[this.ActionAcceptButton.name];
            ActionDenyButton.RenderWindow.WindowParams = this._originalWindowParams[this.ActionDenyButton.name];
        }

        return true;
    }

    void CenterActionButton(UIButton button) {
        float containerWidth = AcceptDenyButtonContainer.RenderWindow.WindowParams.width;
        float buttonWidth = button.RenderWindow.WindowParams.width;
        // Centres the button horizontally in the container: a 200-wide container and an 80-wide
        // button give x = 60. Only x changes.
        button.RenderWindow.WindowParams.x = (containerWidth - buttonWidth) / 2f;
    }
	
	private	void AssignAssetsAndPosition(ToasterValueObject toasterValueObject) {
		Vector2 targetPosition = Vector2.zero;
		// These defaults serve the six side-bar positions: the small left-pointing background and
		// the side-bar offset. Each case must set InitialOffset before calling
		// GetContainerPosition, which subtracts it.
		Texture2D background = ToasterBackgrounds.SmallBackgroundPointLeft;
		TransitionHandler.InitialOffset = TRANSITION_INITIAL_OFFSET_FOR_SIDE_BAR;

		// Decide where the notification tail points and choose the right size button
		switch (toasterValueObject.ToasterPosition) {
		case ToasterValueObject.ToasterPositionTypes.ACHIEVEMENT_ICON:
			UIMenuBar achievementSideMenuBar = GameFlow.HUDWindow.GetSideMenuBar();
			UIContainer achievementsSideMenuBarContainer = achievementSideMenuBar.GetComponent<UIContainer>();
			UIButton achievementIcon = achievementSideMenuBar.MenuItems[UIMenuBar.Menus.MB_AchievementsButton].InteractionButton;
			targetPosition = GetContainerPosition(toasterValueObject, achievementIcon, achievementsSideMenuBarContainer);
			break;
		case ToasterValueObject.ToasterPositionTypes.LEADERBOARD_ICON:
			UIMenuBar leaderboardSideMenuBar = GameFlow.HUDWindow.GetSideMenuBar();
			UIContainer leaderboardSideMenuBarContainer = leaderboardSideMenuBar.GetComponent<UIContainer>();
			UIButton leaderBoardIcon = leaderboardSideMenuBar.MenuItems[UIMenuBar.Menus.MB_LeaderBoardButton].InteractionButton;
			targetPosition = GetContainerPosition(toasterValueObject, leaderBoardIcon, leaderboardSideMenuBarContainer);
			break;
		case ToasterValueObject.ToasterPositionTypes.BADGE_ICON:
			UIMenuBar badgeSideMenuBar = GameFlow.HUDWindow.GetSideMenuBar();
			UIContainer badgeSideMenuBarContainer = badgeSideMenuBar.GetComponent<UIContainer>();
			UIButton badgeIcon = badgeSideMenuBar.MenuItems[UIMenuBar.Menus.MB_BadgeButton].InteractionButton;
			targetPosition = GetContainerPosition(toasterValueObject, badgeIcon, badgeSideMenuBarContainer);
			break;
		case ToasterValueObject.ToasterPositionTypes.FRIENDS_BOOK:
			UIMenuBar friendsSideMenuBar = GameFlow.HUDWindow.GetSideMenuBar();
			UIContainer friendsSideMenuBarContainer = friendsSideMenuBar.GetComponent<UIContainer>();
			UIButton friendsIcon = friendsSideMenuBar.MenuItems[UIMenuBar.Menus.MB_FriendsButton].InteractionButton;
			targetPosition = GetContainerPosition(toasterValueObject, friendsIcon, friendsSideMenuBarContainer);
			break;
		case ToasterValueObject.ToasterPositionTypes.PET_MASTERS_ICON:
			UIMenuBar petMastersSideMenuBar = GameFlow.HUDWindow.GetSideMenuBar();
			UIContainer petMastersSideMenuBarContainer = petMastersSideMenuBar.GetComponent<UIContainer>();
			UIButton petMastersIcon = petMastersSideMenuBar.MenuItems[UIMenuBar.Menus.MB_PetMastersInventory].InteractionButton;
			targetPosition = GetContainerPosition(toasterValueObject, petMastersIcon, petMastersSideMenuBarContainer);
			break;
		case ToasterValueObject.ToasterPositionTypes.INVENTORY_ICON:
			UIMenuBar inventorySideMenuBar = GameFlow.HUDWindow.GetSideMenuBar();
			UIContainer inventorySideMenuBarContainer = inventorySideMenuBar.GetComponent<UIContainer>();
			UIButton inventoryIcon = inventorySideMenuBar.MenuItems[UIMenuBar.Menus.MB_InventoryButton].InteractionButton;
			targetPosition = GetContainerPosition(toasterValueObject, inventoryIcon, inventorySideMenuBarContainer);
			break;
        case ToasterValueObject.ToasterPositionTypes.NOTIFICATION_MAIL_ICON:
            TransitionHandler.InitialOffset = TRANSITION_INITIAL_OFFSET_FOR_NOTIFICATION_MAIL;
            background = ToasterBackgrounds.SmallBackgroundPointUp;
            UIContainer notificationMailContainer = GameFlow.HUDWindow.MapAndNotificationContainer;
            // Finds a child named exactly NotificationButton under the map and notification
            // container.
            UIButton notificationMailIcon = notificationMailContainer.transform.FindChild("NotificationButton").GetComponent<UIButton>();
            targetPosition = GetContainerPosition(toasterValueObject, notificationMailIcon, notificationMailContainer);
            break;
        case ToasterValueObject.ToasterPositionTypes.GAMES_ICON:
            TransitionHandler.InitialOffset = TRANSITION_INITIAL_OFFSET_FOR_ACTIVITY_HUB;
            background = ToasterBackgrounds.LargeBackgroundPointDownRightAlignedArrow;
            UIMenuBar gamesHub = GameFlow.HUDWindow.GetActivityHubBar();
            UIContainer gamesHubContainer = gamesHub.GetComponent<UIContainer>();
            UIButton gamesIcon = gamesHub.MenuItems[UIMenuBar.Menus.MB_GamesButton].InteractionButton;
            targetPosition = GetContainerPosition(toasterValueObject, gamesIcon, gamesHubContainer);
            break;
		// Any position without its own case, SOCIAL_ICON among them, anchors to the social button
		// of the activity hub bar.
		default:
            TransitionHandler.InitialOffset = TRANSITION_INITIAL_OFFSET_FOR_ACTIVITY_HUB;
			background = ToasterBackgrounds.LargeBackgroundPointDown;
			UIMenuBar socialHub = GameFlow.HUDWindow.GetActivityHubBar();
			UIContainer socialHubContainer = socialHub.GetComponent<UIContainer>();
			UIButton socialHubIcon = socialHub.MenuItems[UIMenuBar.Menus.MB_SocialButton].InteractionButton;
			targetPosition = GetContainerPosition(toasterValueObject, socialHubIcon, socialHubContainer);
			break;
		}
		

		// Move the container to where it should point
		NotificationContainer.SetPosition(targetPosition);
		
		// Choose the right background
		BackgroundLabel.SetScale(background.width, background.height);
		BackgroundLabel.ChangeNormalBackground(background);

        // The transition starts only after both the position and InitialOffset are final.
        TransitionHandler.SetTransition(true);
	}

	private Vector2 GetContainerPosition(ToasterValueObject toasterValueObject, UIButton currentButton, UIContainer currentMenuBarContainer) {
        Vector2 offset = new Vector2(TransitionHandler.InitialOffset.x, TransitionHandler.InitialOffset.y);

		Vector2 containerStartingPosition = currentMenuBarContainer.GetPosition();
		containerStartingPosition.y -= 20;

		Vector2 deltaStartingPosition;
        // Bottom-hub toasts use a fixed delta and leave ExitButton where the previous toast put
        // it; the mail icon and every other position move ExitButton to their own spot.
        if (toasterValueObject.IsForBottomActionHub())
        {
            deltaStartingPosition = new Vector2(-50, 120);
        }
        else if (toasterValueObject.ToasterPosition == ToasterValueObject.ToasterPositionTypes.NOTIFICATION_MAIL_ICON)
        {
            ExitButton.SetPosition(217, 14);
            deltaStartingPosition = new Vector2(-88, 85);
        }
        else {
            ExitButton.SetPosition(227, -1);
            // For the remaining positions, the delta is the button's own GetPosition value.
            deltaStartingPosition = currentButton.GetPosition();
        }
		// The result is container position minus (0, 20), plus delta, minus offset. Example on the
		// side bar: container (800, 100), button (10, 50) and offset (200, 0) give (610, 130).
		return containerStartingPosition + deltaStartingPosition - offset;
	}

	#endregion
}
