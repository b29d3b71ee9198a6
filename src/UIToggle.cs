/*
 * Immediate-mode toggle whose state is flipped in Update, not by GUI.Toggle's return value. Each
 * change runs the OnValueChanged hook and then sends click messages up the hierarchy. Subclasses
 * can add behavior through the empty OnValueChanged, PreDraw and PostDraw hooks. ForceValue
 * changes the state without notifying anyone.
 */
using System;
using UnityEngine;

/** A simple toggle button component 

*/
[AddComponentMenu("UI/Components/Buttons/Toggle")]
public class UIToggle : UIBaseComponent
{
    public GUIContent Content = new GUIContent();
    public bool Value = false;

    public string MessageOnClick;
    public string MessageDataOnClick;
    public string MessageOnDoubleClick;
    public string MessageDataOnDoubleClick;
    public string MessageOnClickValue;

    public bool ClickOnRelease = true;

    private bool _leftClicked = false;
    private string _localizationText = string.Empty;

    public override void Start()
    {
        base.Start();

        // Same "#UI_" key lookup as UIButton, but the localized text is stored without stripping
        // style markup.
        if (Content.text.Contains("#UI_"))
        {
            _localizationText = Content.text.Replace("#UI_", String.Empty);
            string res = string.Empty;
            if (GameGlobals.LocalizationHandler.GetUIText(_localizationText, out res))
                Content.text = res;
            else
            {
                Content.text = String.Empty;
            }
        }

        // An image content resizes the toggle to the image's pixel size.
        if(Content.image != null)
        {
            RenderWindow.WindowParams.width = Content.image.width;
            RenderWindow.WindowParams.height = Content.image.height;
        }
    }

    public override void  Update()
    {
        bool newValue = Value;
        if (enabled)
        {
            // A press flips the value only when this object is the one GameGlobals.GetToolTip
            // returns. _leftClicked stays set until a frame without a press, so each press counts
            // once.
            if (Input.GetMouseButtonDown(0) && !_leftClicked)
            {
                _leftClicked = true;
                if (gameObject == GameGlobals.GetToolTip())
                {
                    newValue = !newValue;
                }
            }
            else if (!Input.GetMouseButtonDown(0))
            {
                _leftClicked = false;
            }
        }
        // The hook runs before the messages go out, so receivers see any state the hook prepared.
        if (newValue != Value)
        {
            Value = newValue;
            OnValueChanged();
            OnClick();
        }
    }

    public override bool Draw()
    {
        if (base.Draw())
        {
            PreDraw();
            // The toggle's return value is ignored; clicks are handled in Update.
            GUI.Toggle(RenderWindow.WindowParams, Value, Content, Style);
            if (Event.current.type == EventType.Repaint) UpdateMouseOverState();
            PostDraw();
        }
        

        return true;
    }

	protected virtual void OnValueChanged()
	{

	}

   	protected virtual void PreDraw()
	{

	}
	
	protected virtual void PostDraw()
	{

	}

	/// <summary>
	/// Notifies only on a real change; setting the current value again does nothing.
	/// </summary>
	public virtual void SetValue(bool value)
    {
        if (Value != value)
        {
            Value = value;
			OnValueChanged();
			OnClick();
        }
    }

	public virtual bool GetValue()
	{
		return Value;
	}

    public override void UpdateStyle(GUISkin skin)
    {
		if (!CustomStyle)
		{
        	Style = skin.toggle;
		}
    }

    /// <summary>
    /// When MessageOnClickValue is set, the new bool goes up first, then MessageOnClick with its
    /// data string.
    /// </summary>
    protected virtual bool OnClick()
    {		
		if(!string.IsNullOrEmpty(MessageOnClickValue))
			SendMessageUpwards(MessageOnClickValue, Value, SendMessageOptions.DontRequireReceiver);
       
        SendMessageUpwards(MessageOnClick, MessageDataOnClick, SendMessageOptions.DontRequireReceiver);
        return false;
    }

    private void OnDisable()
    {
        RemoveDelegateListener();
    }

    private void OnApplicationQuit()
    {
        RemoveDelegateListener();
    }

    private void RemoveDelegateListener()
    {
        
    }

    /// <summary>
    /// Changes the state without OnValueChanged or any message, so listeners are not told.
    /// </summary>
    public virtual void ForceValue(bool value)
    {
        if (Value != value)
        {
            Value = value;
        }
    }
}
