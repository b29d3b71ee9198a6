/*
 * Keeps a single scene object that shows a countdown confirmation before a delayed level change.
 * Initialize finds or creates the object, and Start registers it and hooks
 * GameGlobals.ExtLevelEditor's callback. A delayed change opens the dialog after a short wait, a
 * coroutine refreshes the remaining seconds every half second, and accepting asks the editor to
 * start the level early.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using A2m;
using A2m.Common.ContainerData;

class DelayedLevelChangeManager : MonoBehaviour
{
	public static float MIN_DELAY = 2.0f;

	static private GameObject _dlcmObject = null;
	static private DelayedLevelChangeManager _dlcm = null;

	string _msgFormat = null;
	string _levelName = null;
	float _levelChangeTime;

	UIText _confirmationMenuUiText = null;

	/// <summary>
	/// Reuses an existing object named DelayedLevelChangeManager when one is found, and adds the
	/// component only when no instance has registered yet.
	/// </summary>
	static public void Initialize()
	{
		if (_dlcmObject == null)
		{
			_dlcmObject = GameObject.Find("DelayedLevelChangeManager");
			if (_dlcmObject == null)
				_dlcmObject = new GameObject("DelayedLevelChangeManager");
		}

		if (_dlcm == null)
			_dlcmObject.AddComponent<DelayedLevelChangeManager>();
	}

	/// <summary>
	/// A second instance logs an error but still replaces the static reference.
	/// </summary>
	public void Start()
	{
		if (_dlcm != null)
		{
			UnityEngine.Debug.LogError("DelayedLevelChangeManager should be a singleton.");
		}
		_dlcm = this;

		gameObject.transform.parent = RoomManager.GetPermanentManagerFolder().transform;

		GameGlobals.ExtLevelEditor.OnDelayedLevelChange = OnDelayedLevelChange;
	}

	public void OnDestroy()
	{
		GameGlobals.ExtLevelEditor.OnDelayedLevelChange = null;
		_dlcm = null;
	}

	/// <summary>
	/// Input is blocked before the delay check. A change due in less than MIN_DELAY seconds shows
	/// no dialog: a time of 5.0 with Clock.time at 3.5 leaves 1.5, so the method returns.
	/// </summary>
	public void OnDelayedLevelChange(string uiMsg, string levelName, float time)
	{
		GameFlow.InputController.BlockInput(true, this);

		float diffTime = time - Clock.time;
		if (diffTime < MIN_DELAY)
			return;

		_levelChangeTime = time;
		_levelName = levelName;

		GameGlobals.LocalizationHandler.GetUIText(uiMsg, out _msgFormat);

		var menu = GameFlow.HUDWindow.ConfirmationMsg.Menu;
		// The dialog is started only when no confirmation window is already open.
		if (menu == null)
		{
			StartCoroutine(DisplayConfirmationMsg());
		}
	}

	/// <summary>
	/// Accepting expedites the level start, and declining just closes the window. Other
	/// confirmation types are logged and left open.
	/// </summary>
	public void OnConfirmation(ConfirmationDefines.ConfirmationAnswer answer)
	{
		if (answer.ConfirmationType == ConfirmationDefines.ConfirmationTypes.DelayedLevelChange)
		{
			if (answer.IsAccepted)
			{
				GameGlobals.ExtLevelEditor.ExpediteDelayedStartLevel(_levelName);
			}
		}
		else
		{
			UnityEngine.Debug.LogWarning("OnConfirmation for type " + answer.ConfirmationType + " is not handled.");
			return;
		}

		GameFlow.HUDWindow.ConfirmationManager.CloseConfirmationWindow(answer.ConfirmationType);
	}

	private IEnumerator DisplayConfirmationMsg()
	{
		yield return new WaitForSeconds(0.2f);

		if (GameFlow.HUDWindow.PopupMsg.Menu != null)
		{
			// Waits longer when a popup is showing.
			yield return new WaitForSeconds(1.5f);
		}

		//Display the confirmation message
		GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.DelayedLevelChange, _dlcmObject,
			GetDisplayMsgFormattedWithTime(), null,
			ConfirmationDefines.ConfirmationButton.No, null);

		StartCoroutine(UpdateCountdown());
	}

	/// <summary>
	/// Every 0.5 seconds it rewrites the dialog title with the remaining time. It stops once the
	/// menu is gone or the change time has passed.
	/// </summary>
	IEnumerator UpdateCountdown()
	{
		while (true)
		{
			yield return new WaitForSeconds(0.5f);

			var menu = GameFlow.HUDWindow.ConfirmationMsg.Menu;
			if (menu != null)
			{
				if (_confirmationMenuUiText == null)
				{
					_confirmationMenuUiText = menu.transform.FindChild("Title").GetComponent<UIText>();
				}

				if (_confirmationMenuUiText != null)
				{
					_confirmationMenuUiText.SetText(GetDisplayMsgFormattedWithTime());
				}
			}
			else
			{
				GameFlow.HUDWindow.ConfirmationManager.CloseConfirmationWindow(ConfirmationDefines.ConfirmationTypes.DelayedLevelChange);
				break;
			}

			if (_levelChangeTime - Clock.time <= 0)
			{
				GameFlow.HUDWindow.ConfirmationManager.CloseConfirmationWindow(ConfirmationDefines.ConfirmationTypes.DelayedLevelChange);
				break;
			}
		}
	}

	private string GetDisplayMsgFormattedWithTime()
	{
		if (_msgFormat == null)
			return string.Empty;

		// The remaining seconds are rounded up: 3.2 seconds left shows 4.
		int timeFormatted = (int)Math.Ceiling(_levelChangeTime - Clock.time);
		return string.Format(_msgFormat, timeFormatted);
	}
}
