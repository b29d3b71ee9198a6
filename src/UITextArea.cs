/*
 * Draws an editable GUI text area capped at MaxTextLength characters, whose text can be localized
 * at Start from a "#UI_" key. ForceFocus marks it as the global focused text field and enables its
 * UI; Draw then names the control and moves keyboard focus to it on every pass. While another
 * object holds the focus, Update focuses this area on a mouse press when GameGlobals.GetToolTip
 * returns this object, and otherwise drops the forced focus.
 */
using UnityEngine;

[AddComponentMenu("UI/Components/TextArea/TextArea")]
public class UITextArea : UIBaseComponent{
	public GUIContent Content;
	public int MaxTextLength = 240;
	public bool ToParent;
	public string MessageForceFocus = string.Empty;
	public bool BlockFocus;
	protected bool _forceFocus;
	private bool _leftClicked;
			
	private string _localizationText = string.Empty;
	
	private void Start () 
	{
		base.Start();
		
		// Localisation
		if(Content.text.Contains("#UI_")){
			_localizationText = Content.text.Replace("#UI_",string.Empty);
			string text=string.Empty;
			if(GameGlobals.LocalizationHandler.GetUIText(_localizationText, out text))
			{
				Content.text = text;
			}
			else
			{
				// A key with no localized text shows empty rather than the raw key.
				Content.text = string.Empty;
			}
		}
	}
	
	public void ForceFocus(bool focus)
	{
		if(!BlockFocus)
		{
			_forceFocus = focus;
			
			if(focus)
			{
				GameGlobals.FocusTextField = gameObject;
			}else{
				GameGlobals.FocusTextField = null;
			}
			
			SetEnableUI(focus);
			
			// Focus changes are sent upward when ToParent is set and otherwise to this object and
			// its children; an empty MessageForceFocus sends nothing.
			if(MessageForceFocus != string.Empty)
			{
				if(ToParent)
				{
					SendMessageUpwards(MessageForceFocus,focus,SendMessageOptions.DontRequireReceiver);	
				}else{
					BroadcastMessage(MessageForceFocus,focus,SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}
	
	public override bool Draw()
	{
		if(base.Draw())
		{
			if(_forceFocus)
			{
				GUI.SetNextControlName(gameObject.name);
			}
			
			Content.text = GUI.TextArea(RenderWindow.WindowParams, Content.text, MaxTextLength,Style);
			// Hover is tested on Repaint, as the other controls test it, so a part drawn under the area
			// (the screen's click layer) does not take it back before a click reads it.
			if(Event.current.type == EventType.Repaint)
			{
				UpdateMouseOverState();
			}
			
			if(_forceFocus)
			{
				GUI.FocusControl(gameObject.name);
			}
			
		}
		return true;
	}
	
	public virtual void SetText(string text){
		Content.text = text;
	}
	
	public void SetTextColor(Color color){
		Style.normal.textColor = color;
	}
	
	public virtual string GetText(){
		return Content.text;
	}
	
	public override void UpdateStyle(GUISkin skin)
	{
		if(!CustomStyle)
		{
			Style = skin.label;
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
	
	public override void Update()
	{
		base.Update();
		if(GameGlobals.FocusTextField != gameObject)
		{
			if (Input.GetMouseButtonDown(0))
			{
				// Latches so a press is handled once; it resets on the first frame without a
				// press.
				if(!_leftClicked){
					_leftClicked = true;
					
					if(gameObject == GameGlobals.GetToolTip()){
						ForceFocus(true);
					}else{
						_forceFocus = false;
					}
				}
			}else if(!Input.GetMouseButtonDown(0))
			{	
				if(GameGlobals.FocusTextField != gameObject && _forceFocus)
				{
					_forceFocus = false;
				}
							
				_leftClicked = false;
			}
		}
	}
}
