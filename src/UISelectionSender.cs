using UnityEngine;
using System;
using System.Collections.Generic;

/*! \brief Indicates the a action to be sent upword. Can send a index or a data string to be sent on the mssage
 *
 *  Indicates the a action to be sent upword. Can send a index or a data string to be sent on the mssage
 * */
[AddComponentMenu("UI/Components/SelectionGrids/Others/SelectionSender")]
public class UISelectionSender : UISelectionGrid
{
	//Send a string via the message with the current value of index. Should be in the same order as index
	public string[] MessageDataClick;
	public string MessageOnDoubleClick;
	public string[] MessageDataOnDoubleClick;
	private bool _clickedOnce;

	protected List<UISelectionGrid> _uiChilds = new List<UISelectionGrid>();
	private float _doubleClickTime = 0.3f;
	private float _clickTime = -999f;
	
	/// <summary>
	/// Hides the base Awake; base.Awake must still run first so the grid is initialised.
	/// </summary>
	new private void Awake()
	{
		base.Awake();
		
		// With no double-click message, the double-click window is zero, so a single click fires
		// OnClick on the next layout pass.
		if(MessageOnDoubleClick == string.Empty)
		{
			_doubleClickTime = 0f;
		}
	}
	
	override protected void PreDraw()
	{
	}
	
	/// <summary>
	/// Runs only on layout events when Toggle is off. A click opens a window of _doubleClickTime
	/// (0.3 s); a second click inside it fires OnDoubleClick, otherwise OnClick fires once it
	/// expires.
	/// </summary>
	override protected void PostDraw()
	{
		_lastIndex = Index;
		
		if(_leftClicked)
		{
			// Example: first click at 10.0 s, second at 10.2 s; 10.2 < 10.0 + 0.3, so it is a
			// double click.
			if(Time.time < _clickTime + _doubleClickTime && _clickedOnce)
			{
				OnDoubleClick();
				GameFlow.Log("Double Click " + Time.time + " " + _clickTime + " " + _doubleClickTime);
				_clickedOnce = false;
			}
			else if(!_clickedOnce)
			{
				_clickedOnce = true;
				_clickTime = Time.time;
				GameFlow.Log("Click once " + _clickTime + " " + _doubleClickTime);
			}
		}
		
		// A pending single click is reported only once the double-click window has passed, so
		// OnClick always lags the click by at least _doubleClickTime.
		if(_clickedOnce && Time.time > _clickTime+_doubleClickTime)
		{
			OnClick();
			_clickedOnce = false;
		}
	}
	
	virtual protected void OnClick()
	{
		//Send a message to parents with the data
		if(Index < MessageDataClick.Length)
		{
			SendMessageUpwards(MessageOnClick,MessageDataClick[_lastIndex],SendMessageOptions.DontRequireReceiver);
		}
	}
	
	virtual protected void OnDoubleClick()
	{
		//Send a message to parents with the data
		if(Index < MessageDataOnDoubleClick.Length && MessageOnDoubleClick != string.Empty)
		{
			SendMessageUpwards(MessageOnDoubleClick,MessageDataOnDoubleClick[_lastIndex],SendMessageOptions.DontRequireReceiver);
		}
	}

	override protected void OnIndexChanged()
	{
		//Send a message to parents with the data
		if(Index == -1)
		{
			return;
		}
		
		if(Index < MessageDataClick.Length)
		{
			SendMessageUpwards(MessageOnClick,MessageDataClick[Index],SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			// Indexes past the data array still send the message, with no argument.
			SendMessageUpwards(MessageOnClick,SendMessageOptions.DontRequireReceiver);
		}
	}

}
