using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows one notification at a time for medals that are completed or almost done, and hides the
/// objective tracker while a notification is up.
/// </summary>
public class UIAchievementNotification : MonoBehaviour
{
	private const float TIME_FOR_SCALE_DOWN = 2.0f;

	private const float TIME_FOR_FADE_IN = 1.0f;

	private const float TIME_FOR_FADE_OUT = 1.0f;
	
	private const float TIME_TO_STAY_VISIBLE = 4.0f;

	private const float SCALE_FROM_RATIO = 0.5f;

	private const float SCALE_TOM_RATIO = 1.0f;

	public UIContainer NotificationContainer;
	
	public UILabel AchievementCompleteGlow;
	
	public UILabel BackgroundLabel;
	
	public UILabel Description;
	
	public UILabel Icon;
	
	public UILabel Title;
	
	private UIContainer _parentContainer;
	
	private UITransitionHandler _transitionHandler;
	
	private UITransitionHandler _glowTransitionHandler;
	
	private UITransitionHandler _backgroundTransitionHandler;
	
	private UITransitionHandler _descriptionTransitionHandler;
	
	private UITransitionHandler _iconTransitionHandler;
	
	private UITransitionHandler _titleTransitionHandler;

	/// <summary>
	/// Used as a stack: the newest entry is shown first and removed only when its time runs out.
	/// </summary>
	private List<AchievementValueObject> _achievementNotificationQueue;

	// The total amount of time for which the animation should be visible
	private float _totalTimeToStayVisible;

	// Is showing any notification
	private bool _showingNotification;

	// The entry currently being displayed
	private AchievementValueObject _currentNotification;

	/// <summary>
	/// Step counter for the glow scale animation; -1 means no animation is running.
	/// </summary>
	private int _stepLeft = -1;

	// Use this for initialization
	private void Start()
	{
		// These components are found in Start, so ShowAchievementNotification must not be called
		// before Start has run.
		_parentContainer = GetComponent<UIContainer>();
		_transitionHandler = GetComponent<UITransitionHandler>();
		_glowTransitionHandler = AchievementCompleteGlow.GetComponent<UITransitionHandler>();
		_backgroundTransitionHandler = BackgroundLabel.GetComponent<UITransitionHandler>();
		_descriptionTransitionHandler = Description.GetComponent<UITransitionHandler>();
		_iconTransitionHandler = Icon.GetComponent<UITransitionHandler>();
		_titleTransitionHandler = Title.GetComponent<UITransitionHandler>();
		_achievementNotificationQueue = new List<AchievementValueObject>();
		_parentContainer.SetDisplay(false);
	}

	// Update is called once per frame
	private void Update()
	{
		if (_showingNotification)
		{
			// When the time runs out, the outer container fades out over TIME_FOR_FADE_OUT and the
			// objective tracker is shown again.
			if (Time.time > _totalTimeToStayVisible)
			{
				// Remove the notification from the queue
				_achievementNotificationQueue.Remove(_currentNotification);
				ResetAllTransitions();
				_showingNotification = false;
				_transitionHandler.Fade = true;
				_transitionHandler.Duration = TIME_FOR_FADE_OUT;
				_transitionHandler.SetTransition(false);
				GameFlow.HUDWindow.ObjectiveTracker.HideAllTracking(false);
			}
			else
			{
				if (_stepLeft < 0)
				{
					return;
				}

				// Steps 0 to 20 drive the glow scale; integer division gives the stage values 0 to
				// 4 (for example 14 / 5 = 3). Each step waits until the glow's own transition has
				// finished.
				if (!_glowTransitionHandler.IsInTransition() && _stepLeft <= 20)
				{
					UIUtilities.ScaleUIAnimation(AchievementCompleteGlow, _stepLeft / 5, 15);
					_stepLeft++;
				}
				else if (_stepLeft > 70)
				{
					_stepLeft = -1;
					return;
				}
				else if (_stepLeft > 20)
				{
					_stepLeft++;
				}
			}
		}
		else
		{
			if (_achievementNotificationQueue.Count > 0)
			{
				// Shows the newest entry; it stays queued until its time runs out.
				QueueAchievementNotification(_achievementNotificationQueue[_achievementNotificationQueue.Count - 1]);
			}
		}
	}

	/// <summary>
	/// Display the achievement notification
	/// </summary>
	/// <param name="valueObject">Holds all the data which needs to be displayed</param>
	public void ShowAchievementNotification(AchievementValueObject valueObject)
	{
		_achievementNotificationQueue.Add(valueObject);
	}

	/// <summary>
	/// Display the achievement notification
	/// </summary>
	/// <param name="valueObject">Holds all the data which needs to be displayed</param>
	private void QueueAchievementNotification(AchievementValueObject valueObject)
	{
		_currentNotification = valueObject;
		// Set Display
		_parentContainer.SetDisplay(true);
		// Reset all the active transitions
		_transitionHandler.ResetTransition();

		// Set the Icon texture
		string iconName = "ACH_" + valueObject.Icon + "_On";
		Icon.Style.normal.background = GameFlow.IconBankManager.GetItemIcon(iconName);
		
		// Set the achievement title
		Title.SetText(valueObject.Title);

		if (valueObject.GetStatus() == AchievementValueObject.AchievementCompletionStatus.COMPLETED)
		{
			// Show the glow graphic
			AchievementCompleteGlow.SetDisplay(true);

			// Only completed medals start the glow animation and the element transitions;
			// almost-done medals appear without them.
			Description.SetText("Completed!");
			_stepLeft = 0;
			StartAllTransitions();
		}
		else
		{
			AchievementCompleteGlow.SetDisplay(false);

			// Show the achievement progress description
			Description.SetText("Almost there! " + valueObject.TotalProgress + " of " + valueObject.TotalForCompletion);
		}

		_showingNotification = true;

		GameFlow.HUDWindow.ObjectiveTracker.HideAllTracking(true);
		// Every notification stays visible for TIME_TO_STAY_VISIBLE seconds from the moment it is
		// shown.
		_totalTimeToStayVisible = Time.time + TIME_TO_STAY_VISIBLE;
	}

	/// <summary>
	/// Call this method when you want to start any transition on all the elements 
	/// like the glow label, background label, description label, icon label, title label
	/// </summary>
	private void StartAllTransitions()
	{
		// The title handler is not started here, so the title is shown without a transition.
		_glowTransitionHandler.SetTransition(true);
		_backgroundTransitionHandler.SetTransition(true);
		_descriptionTransitionHandler.SetTransition(true);
		_iconTransitionHandler.SetTransition(true);
	}

	/// <summary>
	/// Call this method when you want to stop all active transition on all the elements
	/// like the glow label, background label, description label, icon label, title label
	/// </summary>
	private void ResetAllTransitions()
	{
		_glowTransitionHandler.ResetTransition();
		_backgroundTransitionHandler.ResetTransition();
		_descriptionTransitionHandler.ResetTransition();
		_iconTransitionHandler.ResetTransition();
	}

	/// <summary>
	/// Sets the parent container display
	/// </summary>
	/// <param name="display">true if we want to display the parent widget display</param>
	private void SetDisplay(bool display)
	{
		_parentContainer.SetDisplay(display);
	}
}
