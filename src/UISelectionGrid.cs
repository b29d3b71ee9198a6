using UnityEngine;
using System;
using System.Collections.Generic;

[AddComponentMenu("UI/Components/SelectionGrids/SelectionGrid")]
public class UISelectionGrid : UIBaseComponent {
	protected const int _noSelectionValue = -1;
		
	public int XCount = 1;
	public GUIContent[] Content;
	public int Index = -1;
	protected int _lastIndex = -1;
	
	
	public string[] PrefabNames;
	public bool ClickOnRelease = false;
	public bool Toggle = false;
	
	public string MessageOnClick;
	
	public GameObject HorizontalScrollBar;
	public GameObject VerticalScrollBar;
	public bool SendIndexOnClick = false;
	
	public bool CanSendOnClickOutsideOfArea;
	public string SendOnClickOutsideOfArea;
	
	
	protected bool _leftClicked;
	private bool _leftClickLocked;
	
	private string _guiToolTip;
	
	private string _indexTooltip = string.Empty;
	
	public override void Start ()
	{
		base.Start();
		
		_lastIndex = Index;
		if(!ClickOnRelease)
		{
			SetAllToolTips();
		}
		
		// Localisation
		RequestLocalizationTexts();
	}
	
	/// <summary>
	/// Parses the clicked cell from the cached tooltip, because the grid's own Index lags a pass
	/// behind (see Draw).
	/// </summary>
	public override void Update ()
	{
		_leftClicked = false;
		// The click lock lasts until the button is fully released, so one press is counted once.
		if(!Input.GetMouseButtonDown((int)MouseButtons.Left) && !Input.GetMouseButton((int)MouseButtons.Left))
		{
			_leftClickLocked = false;
		}
		bool buttonMouseUp = Input.GetMouseButtonUp((int)MouseButtons.Left);
		// The outside-click handler returns early, so the rest of this frame's selection handling
		// is skipped.
		if(buttonMouseUp && !MouseInsideUI && CanSendOnClickOutsideOfArea && !string.IsNullOrEmpty(SendOnClickOutsideOfArea))
		{
			OnClickOutsideArea();
			return;
		}
		// Is the button enabled?
		if(enabled && _mouseInsideUI && _guiToolTip != null && !ClickOnRelease && !_leftClickLocked)
		{
			Index = _lastIndex;
			if(_guiToolTip != string.Empty)
			{
				_indexTooltip = _guiToolTip;
			}
			
			// Button Depressed
			if(Input.GetMouseButtonDown((int)MouseButtons.Left))
			{
				_leftClicked = true;
				_leftClickLocked = true;
				// Tooltips have the form "<objectName>_<index>_<text>" (see SetAllToolTips); the
				// index is the part before the first underscore once the name prefix is removed.
				string indexButton = _indexTooltip;
				//Need to remove unity guiTooltip overhead on multi-SelectionGrids
				indexButton = indexButton.Replace(gameObject.name+"_",string.Empty);
				
				int indexSeparator = indexButton.IndexOf("_");
				// A tooltip without an underscore leaves Index unchanged.
				if( indexSeparator >= 0 )
				{
					indexButton = indexButton.Substring(0,indexSeparator);
					Index = Convert.ToInt32(indexButton);
				}
			}
		}
		
		// Changes are only reported when Toggle is set; otherwise PostDraw in subclasses handles
		// clicks.
		if(SendIndexOnClick && _mouseInsideUI && buttonMouseUp ||
			Index != _lastIndex)
		{
			if(Toggle)
			{
				Debug.Log("Index changed from " + _lastIndex + " to " + Index);
				_lastIndex = Index;
				OnIndexChanged();
			}
		}
		
	}
	
	public override bool Draw() {
		if(base.Draw())
		{
			// Pre Draw
			if (Event.current.type == EventType.Layout)
			{
				PreDraw();
			}
			
			int newValue = Index;
			// GUI.SelectionGrid returns the clicked index, or the passed index when nothing is
			// clicked.
			Index = GUI.SelectionGrid(RenderWindow.WindowParams,Index,Content,XCount,Style);
			
			if(Index != newValue)
			{
				Debug.Log("Index for "+gameObject.name+" was "+newValue+ " and is now "+Index);
			}
		
			// Mouse Hover Tool tip cached!
			// You see, the SelectionGrid has a quirk that when the mouse is moved to a new element
			// it sees the new tooltip but reports that the current hovered element is still the previous one
			// so if we cache the value when mouse goes to new element and then have the data available
			// on the next GUI render pass when we register that we have a new element it will work
			if (GUI.tooltip != string.Empty)
			{
				_guiToolTip = GUI.tooltip;
			}
				
			// Update Mouse Hover State
			// GUI Mouse Hover is Event.Layout
			if (Event.current.type == EventType.Layout)
			{
				UpdateMouseOverState();
			}
			
			if(Event.current.type == EventType.Layout && !Toggle)
			{
				PostDraw();
			}
			
		}
		return true;
	}
	
	public virtual void SetToolTip(int index, string toolTip)
	{
		// The prefix must match what Update strips: "<name>_<index>_".
		Content[index].tooltip = name + "_" + index + "_"+ toolTip;
	}
	
	/// <summary>
	/// Call this once only: each call prefixes the tooltips again, and Update strips only one name
	/// prefix.
	/// </summary>
	public virtual void SetAllToolTips()
	{
		for( int i = 0; i < Content.Length; ++i)
		{
			string newToolTip = gameObject.name+"_"+i+"_"+Content[i].tooltip;
			Content[i].tooltip = newToolTip;
		}
	}
	
	virtual public string GetToolTip(int index)
	{
		string stringToReturn = Content[index].tooltip;
		//Need to remove unity guiTooltip overhead on multi-SelectionGrids
		stringToReturn = stringToReturn.Replace(gameObject.name+"_",string.Empty);
		int indexSeparator = stringToReturn.IndexOf("_");
		// Drops the index and its underscore, e.g. "3_Hat" becomes "Hat". With no separator,
		// IndexOf gives -1 and nothing is removed.
		stringToReturn = stringToReturn.Remove(0,indexSeparator+1);
						
		return stringToReturn;
	}
	
	virtual protected void OnIndexChanged()
	{
		SendMessageUpwards(MessageOnClick, Index, SendMessageOptions.DontRequireReceiver);
	}
	
	/// Send a message when there is a click outside the UI area
	virtual protected void OnClickOutsideArea()
	{
		SendMessageUpwards(SendOnClickOutsideOfArea, null, SendMessageOptions.DontRequireReceiver);
	}
	
	virtual protected void PreDraw(){}
	
	virtual protected void PostDraw(){}
	
	virtual public void SetIndex(int index)
	{
		Index = index;
		_lastIndex = index;
	}
	
	virtual protected int GetIndex()
	{
		return Index;
	}
	
	public override void UpdateStyle(GUISkin skin)
	{
		if(!CustomStyle)
		{
			Style = skin.button;
		}
	}
	
	// Localisation
	private void RequestLocalizationTexts()
	{
		// Texts marked "#UI_" are looked up in one batch; results come back in the same order as
		// the marked entries.
		List<string> uiIDs = new List<string>();
		foreach (var contentText in Content) {
			if(contentText.text.Contains("#UI_")){
				uiIDs.Add(contentText.text.Replace("#UI_",string.Empty));	
			}
		}
		
		string[] uiContents = new string[uiIDs.Count];
		if (GameGlobals.LocalizationHandler.GetUIText(uiIDs, out uiContents)) {
			int uiIndex = 0;
			for (int i = 0; i < Content.Length; i++) {
				if (Content[i].text.Contains("#UI_")) {
					Content[i].text = uiContents[uiIndex];
					uiIndex++;
				}
			}
		}
	}
	
	void OnDisable()
	{
		RemoveDelegateListener();
	}
	
	void OnApplicationQuit()
	{
		RemoveDelegateListener();
	}

	void RemoveDelegateListener()
	{

	}
	
    private enum MouseButtons
    {
	        Left = 0,
	        Right = 1,
	        Middle = 2,
    }
}
