/*
 * A row in a friends list. Awake binds a button and six labels by fixed child names, and every one
 * of those children must exist. The setters and getters read and write the label texts.
 */
using System;
using UnityEngine;

public class UIFriendItem : MonoBehaviour
{
	[NonSerialized] private UIButton _button;

	private UILabel _name;

	private UILabel _level;

	private UILabel _instance;

	private UILabel _location;

	private UILabel _statusIcon;

	private UILabel _leaderIcon;

	private void Awake()
	{
		_button = transform.FindChild("0_FI_Button").GetComponent<UIButton>();
		_name = transform.FindChild("1_FI_Name").GetComponent<UILabel>();
		_level = transform.FindChild("2_FI_Level").GetComponent<UILabel>();
		_instance = transform.FindChild("3_FI_Instance").GetComponent<UILabel>();
		_location = transform.FindChild("4_FI_Location").GetComponent<UILabel>();
		_statusIcon = transform.FindChild("5_FI_Status").GetComponent<UILabel>();
		_leaderIcon = transform.FindChild("6_FI_LeaderIcon").GetComponent<UILabel>();
	}

	/// <summary>
	/// The row is shown as selected when the button's click data equals monkeyName.
	/// SetButtonMessages stores that data.
	/// </summary>
	private void SelectionChanged(string monkeyName)
	{
		_button.ButtonSelection(_button.MessageDataOnClick == monkeyName);
	}

	public void SetButtonMessages(string functionToCall, string functionParameter)
	{
		_button.MessageOnClick = functionToCall;
		_button.MessageDataOnClick = functionParameter;
	}

	/// <summary>
	/// Colours only the four text labels; the status and leader icons are left unchanged.
	/// </summary>
	public void SetLabelColor(Color color)
	{
		_name.SetTextColor(color);
		_level.SetTextColor(color);
		_instance.SetTextColor(color);
		_location.SetTextColor(color);
	}

	public void DisplayLeaderIcon(bool display)
	{
		_leaderIcon.SetDisplay(display);
	}

	public void SetName(string name)
	{
		_name.SetText(name);
	}

	public string GetName()
	{
		return _name.Content.text;
	}

	public void SetLevel(string level)
	{
		_level.SetText(level);
	}

	public string GetLevel()
	{
		return _level.Content.text;
	}

	public void SetInstance(string instance)
	{
		_instance.SetText(instance);
	}

	public string GetInstance()
	{
		return _instance.Content.text;
	}

	public void SetLocation(string location)
	{
		_location.SetText(location);
	}

	public string GetLocation()
	{
		return _location.Content.text;
	}

	/// <summary>
	/// Replaces the normal background texture of the status label.
	/// </summary>
	public void SetStatusIcon(Texture2D statusIcon)
	{
		_statusIcon.Style.normal.background = statusIcon;
	}
}
