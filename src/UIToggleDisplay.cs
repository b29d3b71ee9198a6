/*
 * A toggle that shows or hides another object, found by name in SubItem, to match its value.
 * Changes are only recorded when they happen, and the message is sent in the next Update. If the
 * value changes several times between updates, only the last value is sent.
 */
using UnityEngine;

[AddComponentMenu("UI/Components/Buttons/Others/UIToggleDisplay")]
public class UIToggleDisplay : UIToggle
{
	public string SubItem;
	
	private bool _updateOnNextFrame;
	private bool _displayOnNextFrame;
	
	public override void Start()
	{
		base.Start();
		// Calling this in Start makes the target match the toggle's starting value.
		UpdateDisplay();
	}

	protected override void OnValueChanged()
	{
		UpdateDisplay();
	}
	
	public override void Update()
	{
		base.Update();
		
		if(_updateOnNextFrame)
		{
			_updateOnNextFrame = false;
			
			// GameObject.Find only returns active objects, so a target that is already hidden is
			// not found and receives no message.
			GameObject go = GameObject.Find(SubItem);	
			if(go != null)
			{
				if(_displayOnNextFrame)
				{
					go.SendMessage("SetDisplay", true, SendMessageOptions.DontRequireReceiver);	
				}
				else
				{
					go.SendMessage("SetDisplay", false, SendMessageOptions.DontRequireReceiver);	
				}
			}
		}
	}

	protected virtual void UpdateDisplay()
	{
		_updateOnNextFrame = true;
		// The value is captured now, and Update sends it later.
		_displayOnNextFrame = Value;
	}

	public override void UpdateStyle(GUISkin skin)
	{
		if(!CustomStyle) Style = skin.button;
	}

}
