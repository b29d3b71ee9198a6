using UnityEngine;

[AddComponentMenu("UI/Components/TextFields/TextField")]
public class UITextField : UIBaseComponent
{
	public bool ToParent;										// When true, force focus messages are only sent to parent and not Broadcast (faster)
	public bool BlockFocus;										// When true, textfield can not receive focus (for textfields where you don't want any keyboard input to it)
	public bool ForceCursorToTheEnd;
	public bool IgnoreEnter;
	public bool OverrideDefaultCursorColor;

	public string Text = string.Empty;							// Default text when textfield is created
	public int MaxTextLength = 100;								// Maximum text length
	public string MessageForceFocus = string.Empty;				// Message send when we force focus
	public Color CursorColor = Color.black;						// Cursor color (if OverrideDefaultCursorColor is true)

	protected bool _focusUpdate;								// Used when force focus is used and"disabled"
	protected bool _forceFocus;

	protected bool _enabled = true;
	protected bool _needUpdate = true;
	
	private bool _leftClicked = true;
	
	public override bool Draw()
	{
		string oldText = Text;										// Save old text

		// Return true if display otherwise do not draw
		if(base.Draw())
		{
			if(_forceFocus || _needUpdate)
			{
				// The control is only named on frames where focus is forced or pending, since
				// GUI.FocusControl below looks it up by this game object name.
				GUI.SetNextControlName(base.gameObject.name);		// Set name
			}

			// Override cursor color
			Color oldCursorColor = GUI.skin.settings.cursorColor;
			if(OverrideDefaultCursorColor)
			{
				GUI.skin.settings.cursorColor = CursorColor;
			}

			// GUI.TextField caps the string at MaxTextLength characters and returns the edited
			// text, so Text holds the typed value after this call.
			Text = GUI.TextField(RenderWindow.WindowParams, Text, MaxTextLength, Style);		// Text field

			// Reset cursor color
			if(OverrideDefaultCursorColor)
			{
				// The skin is shared by every control, so the cursor color is restored right after
				// this field is drawn.
				GUI.skin.settings.cursorColor = oldCursorColor;
			}

			// Check to start tool tip
			if(Event.current.type == EventType.Repaint)
			{
				// Hover is tested only on Repaint so it runs once per frame rather than once per
				// GUI event.
				UpdateMouseOverState();
			}

			// Start focus
			if(_forceFocus || ForceCursorToTheEnd)
			{
				GUI.FocusControl(base.gameObject.name);
			}
			else
			{
				// Start focus
				if(_needUpdate)
				{
					_needUpdate = false;

					// Set focus on text field so that we can write text into it
					GUI.FocusControl(base.gameObject.name);
				}

				// Update focus
				if(_focusUpdate)
				{
					_focusUpdate = false;
					// Setting keyboardControl to 0 clears keyboard focus from every control, not
					// only this one.
					GUIUtility.keyboardControl = 0;				// Un focus
				}
			}

			if(ForceCursorToTheEnd)
			{
				// The editor state is looked up for whichever control holds keyboard focus, which
				// is this field right after the FocusControl call above.
				TextEditor txtEditor = (TextEditor)GUIUtility.GetStateObject(typeof(TextEditor), GUIUtility.keyboardControl);
				if(txtEditor != null)
				{
					// A position past any possible text puts the cursor after the last character.
					txtEditor.MoveCursorToPosition(new Vector2(float.MaxValue, float.MaxValue));
				}
					
				// Cleared after one use, so the cursor is moved to the end only once per focus
				// request.
				ForceCursorToTheEnd = false;
			}
			
			// Check text change
			if(oldText != Text)
			{
				OnTextChange(oldText);
			}
		}
		
		return true;
	}

	protected virtual void OnTextChange(string oldText)
	{
		if(IgnoreEnter)
		{
			// Strips newlines after each change when IgnoreEnter is set, so the stored text stays
			// on one line.
			Text = Text.Replace("\n", string.Empty);
		}
	}
	
	public virtual void SetText(string text)
	{
		Text = text;
	}
	
	public virtual string GetText()
	{
		return Text;
	}
	
	public override void UpdateStyle(GUISkin skin)
	{
		if(!CustomStyle)
		{
			Style = skin.textField;
		}
	}

	public void ForceFocus(bool focus)
	{
		if(!BlockFocus)
		{
			_forceFocus = focus;
			// Focus is applied on the next draw, so this flag asks that draw to act on the new
			// state.
			_focusUpdate = true;								// Set unfocus at next draw ( because we set the focus to this next frame )
		
			// Set GameGlobal Focus
			if(focus)
			{
				GameGlobals.FocusTextField = gameObject;
				ForceCursorToTheEnd = true;
			}
			else
			{
				if(GameGlobals.FocusTextField == gameObject)
				{
					GameGlobals.FocusTextField = null;
				}
			}

			// Toggle component UI
			SetEnableUI(focus);
		
			// Send messages
			if(MessageForceFocus != string.Empty)
			{
				if(ToParent)
				{
					// SendMessageUpwards reaches this object and its parents only;
					// BroadcastMessage reaches this object and all its children.
					SendMessageUpwards(MessageForceFocus, focus, SendMessageOptions.DontRequireReceiver);
				}
				else
				{
					BroadcastMessage(MessageForceFocus, focus, SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}
	
	public void ForceCursorToEnd()
	{
		Event e = new Event();										// Create new GUI Event
		
		e = Event.KeyboardEvent("End");								// Create keyboard event "End" key code
		Event.current = e;											// Set next event as this event
		Event.current.Use();										// Use the event
		e = null;													// Delete local reference
	}
	
	public override void Update()
	{
		base.Update();
		
		// Check left mouse click ( custom onMouseDown )
		if(Input.GetMouseButtonDown(0) && !_leftClicked)
		{
			_leftClicked = true;
			
			// Check if focus must be given to this text field
			if(GameGlobals.GetToolTip() == gameObject)
			{
				// Perform force focus if gameglobal focus is not this textfield
				if(GameGlobals.FocusTextField != gameObject)
				{
					ForceFocus(true);
				}
			}
			else
			{
				// Disable focus
				ForceFocus(false);
			}
		}
		else if(!Input.GetMouseButtonDown(0))
		{
			_leftClicked = false;
		}
	}
	
	protected override void UpdateMouseOverState()
	{
		// Check mouse input
		bool mouseOverUI = false;
		
		// Faster for quick changes
		if(!_considerParentsOnMouseOver)
		{
			// Using the original window params
			Vector2 v = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
			
			// Normalize v
			v.x = (v.x / Screen.width) * 800;
			v.y = (v.y / Screen.height) * 600;
			
			v.x -= _parentedWindowPos.x + RenderWindow.WindowParams.x;
			v.y -= _parentedWindowPos.y + RenderWindow.WindowParams.y;
			
			Rect rTmp = RenderWindow.WindowParams;
			
			if(v.x < rTmp.width && v.x > 0 && v.y < rTmp.height && v.y > 0)
			{
				mouseOverUI = true;
			}
		}
		else
		{
			// Get mouse position inside current GUI context
			Vector2 v = GUIUtility.ScreenToGUIPoint(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
			mouseOverUI = RenderWindow.WindowParams.Contains(v);
		}
		
		// Check parents
		if(mouseOverUI && _considerParentsOnMouseOver)
		{
			foreach(UIBaseComponent parent in UIParents)
			{
				if(!parent.MouseInsideUI)
				{
					mouseOverUI = false;
					break;
				}
			}
		}
		
		// Only mark entering / exiting during tutorial
		if(!TutorialData.IsTutorialInProgress() || TutorialData.TutorialFocus.Contains(gameObject))
		{
			// Toggle on/off tooltips, inspector, etc
			if(mouseOverUI)
			{
				if(TriggerTooltip)
				{
					GameGlobals.SetToolTip(gameObject);
				}

				if(_triggerInspector)
				{
					GameGlobals.SetInspectedObject(gameObject);
				}
			}
			
			// Only send message when changing states
			if(_mouseInsideUI != mouseOverUI)
			{
				SendMessage(mouseOverUI ? "OnEnter" : "OnExit", null, SendMessageOptions.DontRequireReceiver);
			}
		}
		
		// Stored even when the tutorial blocks messages, so the next state change is measured from
		// the real hover state.
		_mouseInsideUI = mouseOverUI;
	}

	void Start()
	{
		// Call base Start
		base.Start();
		
		// Auto set focus
		ForceFocus(true);
	}
}
