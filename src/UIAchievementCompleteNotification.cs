using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// The class which handles the achievement complete notifications
/// </summary>
public class UIAchievementCompleteNotification : MonoBehaviour
{
	/// <summary>
	/// Seconds each completed-medal banner stays on screen before the next one is taken.
	/// </summary>
	private const float NOTIFICATION_DISPLAY_TIME = 6f;
	
	public UIContainer ParentContainer;
	
	public UIContainer NotificationContainer;

	public UILabel IconLabel;
	
	public UILabel TitleLabel;
	
	public UILabel TitleShadowLabel;
	
	public UILabel AchievementCompletedLabel;

	public UILabel BackgroundSparklesLabel;

	public UITransitionHandler TransitionHandler;
	
	public string SoundOnDisplay;
	
	/// <summary>
	/// Created lazily on the first queued item and set back to null once it drains, which is what
	/// closes the window.
	/// </summary>
	private List<AchievementValueObject> _notificationQueue;
	
	private float _totalNotificationDisplayTime;

	private bool _showingNotification = false;

	private int _shownNotificationIndex;

	// Use this for initialization
	private void Start() 
	{
		if (GameFlow.InfoLevel.IsMonkeyBlast())
		{
			ParentContainer.RenderWindow.WindowOptions.FixedYPosition = UIBase.UIFixedYPosition.Top;
		}
	}

	// Update is called once per frame
	private void Update()
	{
		if (_showingNotification)
		{
			// The entry being shown stays in the queue until its time runs out, so Update does not
			// start it again while it is showing.
			if (Time.time > _totalNotificationDisplayTime)
			{
				// Quit the window
				_showingNotification = false;
				// Items are taken from the end, so the most recently queued medal is shown first.
				_notificationQueue.RemoveAt(_shownNotificationIndex);
				TransitionHandler.ResetTransition();

				// The window is closed only after the last queued notification has finished.
				if (_notificationQueue.Count == 0)
				{
					_notificationQueue = null;
					BackgroundSparklesLabel.SetDisplay(false);
					GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.AchievementCompleteNotification);
				}
			}
			else if (ParentContainer.GetPosition().y > 160) // Show the notification on top of the shop close button
			{
				ParentContainer.SetPosition(ParentContainer.GetPosition().x, ParentContainer.GetPosition().y - 2);
			}
		}
		else
		{
			if (_notificationQueue != null && _notificationQueue.Count > 0)
			{
				// Shows the newest entry but does not remove it; removal happens when its display
				// time runs out.
				_shownNotificationIndex = _notificationQueue.Count - 1;
				ShowNotification(_notificationQueue[_shownNotificationIndex]);
			}
		}
	}

	/// <summary>
	/// Queues the achievement complete notification.
	/// </summary>
	/// <param name="valueObject">The item which should be added to the notification queue</param>
	public void QueueAchievementCompleteNotification(AchievementValueObject valueObject)
	{
		if (_notificationQueue == null)
		{
			_notificationQueue = new List<AchievementValueObject>();
		}
		
		_notificationQueue.Add(valueObject);
	}

	/// <summary>
	/// Show the notification.
	/// </summary>
	/// <param name="valueObject">The notification which should be shown</param>
	private void ShowNotification(AchievementValueObject valueObject)
	{
		// An entry with no title is dropped from the queue; the window closes if nothing else is
		// waiting.
		if (valueObject == null || string.IsNullOrEmpty(valueObject.Title))
		{
			_notificationQueue.RemoveAt(_notificationQueue.Count - 1);
			if (_notificationQueue.Count == 0)
			{
				_notificationQueue = null;
				GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.AchievementCompleteNotification);
			}
			return;
		}

		BackgroundSparklesLabel.SetDisplay(true);

		if (Debug.isDebugBuild)
		{
			Debug.Log("Show notification");
		}

		// Absolute deadline in game time; Update compares Time.time against it.
		_totalNotificationDisplayTime = Time.time + NOTIFICATION_DISPLAY_TIME;
		// Icon names follow "ACH_" + icon + "_On", the same key the other notification uses.
		string iconName = "ACH_" + valueObject.Icon + "_On";
		IconLabel.Style.normal.background = GameFlow.IconBankManager.GetItemIcon(iconName);
		TitleLabel.SetText(valueObject.Title);
		TitleShadowLabel.SetText(valueObject.Title);
		AchievementCompletedLabel.SetText("Medal Complete!");
		TransitionHandler.SetTransition(true);
		_showingNotification = true;
		
		// IsNullOrEmpty already covers the empty string; no sound plays when none is set.
		if (!string.IsNullOrEmpty(SoundOnDisplay) && SoundOnDisplay != string.Empty)
		{
			GameFlow.HUDWindow.PlayUISound(SoundOnDisplay);
		}
	}
}
