/*
 * Makes the child UIButtons behave as a radio group: a click on any child clears every child's
 * selection and selects that one. Start collects the children, subscribes to their click events
 * and applies DefaultSelection. Select and Unselect work on the array gathered by the last
 * UpdateButtons, so buttons added later join only after UpdateButtons runs again.
 */
using System;
using UnityEngine;

public class UIButtonGroup : UIContainer
{
	public UIButton DefaultSelection = null;

	private UIButton[] _buttons = null;

	public override void Start()
	{
		base.Start();
		UpdateButtons();
		SelectDefault();
	}

	public override void UpdateStyle(GUISkin skin)
	{

	}

	public void Select(UIButton button)
	{
		Unselect();
		button.SetSelected(true);
	}

	/// <summary>
	/// Selects the first button whose click data equals the value; if none matches, the current
	/// selection is left unchanged.
	/// </summary>
	public void Select(string value)
	{
		UIButton[] buttons = _buttons;
		foreach (UIButton button in buttons)
		{
			if (!String.IsNullOrEmpty(button.MessageDataOnClick) && button.MessageDataOnClick.Equals(value))
			{
				Select(button);
				return;
			}
		}
	}

	public void SelectDefault()
	{
		if (DefaultSelection != null)
			Select(DefaultSelection);
	}

	public void Unselect()
	{
		foreach (UIButton btn in _buttons)
		{
			btn.SetSelected(false);
		}
	}

	public void UpdateButtons()
	{
		_buttons = gameObject.transform.GetComponentsInChildren<UIButton>();

		foreach (UIButton btn in _buttons)
		{
			// Removing the handler before adding it keeps one subscription per button when
			// UpdateButtons runs again.
			btn.OnClickEvents -= OnClickChildButton;
			btn.OnClickEvents += OnClickChildButton;
		}
	}

	protected void OnClickChildButton(UIButton button, string message)
	{
		Unselect();
		Select(button);
	}
}
