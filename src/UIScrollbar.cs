/*
 * Draws a horizontal or vertical GUI scrollbar that keeps its thumb position in _value and reports
 * each change to ScrollViewObject as ScrollBarUpdateX or ScrollBarUpdateY, depending on
 * orientation. Draw reads the GUI value on every pass, and SetValue notifies only when that value
 * differs. VerticalScrollUpdate sets the value without notifying, for either orientation.
 */
using UnityEngine;

/// <summary>
/// 
/// The slider which controls the ScrollViewContainer display
/// 
/// </summary>
[AddComponentMenu("UI/Components/Sliders/Scrollbar")]
public class UIScrollbar : UIBaseComponent {
	//Scrollbar orientation
	public UIBase.Direction Orientation = UIBase.Direction.Horizontal;
	public float MaxValue;
	
	public float ScrollBarSize;
	public float MinValue;
	// value of slider handle
	protected float _value;
	public GameObject ScrollViewObject;
	protected GUISkin _uiSkin;
	public Texture2D BackgroundStyleTexture2D;
	
	public override bool Draw()
	{
		if (base.Draw()) {

			// Draw GUI
			if( _uiSkin != null )
			{
				// The skin from UpdateStyle is applied only around this control and set back to
				// null afterwards.
				GUI.skin = _uiSkin;
			}
			float newValue;
			if (Orientation == UIBase.Direction.Horizontal) {
				newValue = GUI.HorizontalScrollbar(RenderWindow.WindowParams, _value, ScrollBarSize, MinValue, MaxValue,Style);
			}else{
				// Passing MaxValue as the top value puts the maximum at the top of a vertical bar.
				newValue = GUI.VerticalScrollbar(RenderWindow.WindowParams, _value, ScrollBarSize, MaxValue, MinValue,Style);
			}
			
			SetValue(newValue);
			
			if( _uiSkin != null )
			{
				GUI.skin = null;
			}
			
			// Update Mouse Over State
			UpdateMouseOverState();
		}
		return true;
	}

	virtual public void SetValue(float value)
	{
			if(value != _value)
			{
				VerticalScrollUpdate(value);
					
				OnValueChange();
			}
	}
	
	public virtual float GetValue()
	{
		return _value;
	}
	
	public override void UpdateStyle(GUISkin skin)
	{
		if(!CustomStyle)
		{
			_uiSkin = skin;
			if (Orientation == UIBase.Direction.Horizontal) {
				Style = skin.horizontalScrollbar;
			} else {
				Style = skin.verticalScrollbar;
			}
		}
	}
	
   public void EnabledScrollBarX(bool enable)
   {
      if (Orientation == UIBase.Direction.Horizontal)
      {
			SetDisplay(enable);
      }
   }
   
   public void EnabledScrollBarY(bool enable)
   {
      if (Orientation == UIBase.Direction.Vertical)
      {
			SetDisplay(enable);
      }
   }
   /// <summary>
   /// Only stores the value and sends no message, so callers can move the thumb to match the view
   /// without the change being sent back.
   /// </summary>
   public void VerticalScrollUpdate(float value)
   {
      _value = value;
   }
   
	protected virtual void OnValueChange(){
		if(ScrollViewObject!=null)
		{
			if(Orientation == UIBase.Direction.Horizontal)
			{
		  		ScrollViewObject.SendMessage("ScrollBarUpdateX",_value,SendMessageOptions.DontRequireReceiver);
			}
			else
			{
		  		ScrollViewObject.SendMessage("ScrollBarUpdateY",_value,SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
