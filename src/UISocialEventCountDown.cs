/*
 * Shows a HUD countdown to a time of day. SetupCountdown must be called after Start has looked up
 * the child labels; it shows the panel and fixes the target time. Update rewrites the remaining
 * time every frame, and ResetCountdownHudDisplay hides the panel again. While the countdown shows,
 * objective tracking is kept hidden.
 */
using UnityEngine;
using System;

public class UISocialEventCountDown : MonoBehaviour {

	
	private UIContainer	_parentContainer;
	private UILabel		_hudIconHolder;
	private UILabel		_countdownHolder;
	private UILabel		_labelCountdownBackground;
	private UILabel		_text;
	
	private TimeSpan	_countDownFromTime;
	private bool		_showTimer;

	private static readonly TimeSpan ONE_DAY_TIME_SPAN = new TimeSpan(24, 0, 0);
	
	public Texture2D HudCountdownIcon { get; set; }
	
	private void Start() {
		_parentContainer = transform.GetComponent<UIContainer>();
		_hudIconHolder = transform.FindChild("Label_IconHolder").GetComponent<UILabel>();
		_countdownHolder = transform.FindChild("Label_Countdown").GetComponent<UILabel>();
		_text = transform.FindChild("Label_Text").GetComponent<UILabel>();
		_labelCountdownBackground = transform.FindChild("Label_CountdownBackground").GetComponent<UILabel>();
		_parentContainer.SetDisplay(false);
	}

	private void Update() {
		if(_showTimer) {
			// Only times of day are compared, so a target already passed today counts toward
			// tomorrow: a target of 18:00 at 19:30 gives -1:30, plus 24 h gives 22:30.
			TimeSpan hudStartTimer =_countDownFromTime.Subtract(GameGlobals.Now.TimeOfDay);
			// Check if time now is later than when the event is supposed to start
			if(hudStartTimer < TimeSpan.Zero) {
				// add one day
				hudStartTimer = hudStartTimer.Add(ONE_DAY_TIME_SPAN);
			}
			_countdownHolder.SetText(TextProcessor.Time(hudStartTimer));
			GameFlow.HUDWindow.ObjectiveTracker.HideAllTracking(true);
		}
	}
	
	
	public void SetupCountdown(TimeSpan countDownTimer, string textToDisplay, Texture2D hudIcon) {
		_parentContainer.SetDisplay(true);
		_showTimer = true;
		_countDownFromTime = countDownTimer;
		_hudIconHolder.ChangeNormalBackground(hudIcon);
		_text.SetText(textToDisplay);		
		GameFlow.HUDWindow.ObjectiveTracker.HideAllTracking(true);
	}
	
	/// <summary>
	/// Acts only while the timer shows, so objective tracking is restored once and repeated calls
	/// do nothing.
	/// </summary>
	public void ResetCountdownHudDisplay() {
		if(_showTimer) {
			_parentContainer.SetDisplay(false);		
			GameFlow.HUDWindow.ObjectiveTracker.HideAllTracking(false);		
			_showTimer = false;
		}
	}
}
