/*
 * Draws a horizontal or vertical GUI slider over Value, from MinValue to MaxValue. It calls
 * OnValueChange only when dragging or SetValue actually changes the value, and subclasses override
 * that hook to react.
 */
using UnityEngine;

[AddComponentMenu("UI/Components/Sliders/Slider")]
public class UISlider : UIBaseComponent {
	public UIBase.Direction Orientation = UIBase.Direction.Horizontal;
	public float MaxValue;
	public float MinValue;
	public float Value;
	protected GUIStyle _styleThumb;
	
	override public void Start ()
	{
		base.Start();
	}
	
	
	public override bool Draw() {
		if(base.Draw())
		{
			float newValue;
			if(Orientation == UIBase.Direction.Horizontal)
			{
				newValue = GUI.HorizontalSlider(RenderWindow.WindowParams, Value, MinValue, MaxValue, Style,_styleThumb);
			}else
			{
				// For the vertical slider, MaxValue is the top end.
				newValue = GUI.VerticalSlider(RenderWindow.WindowParams, Value, MaxValue, MinValue,Style,_styleThumb);
			}
			
			if(Value != newValue)
			{
				Value = newValue;
				OnValueChange();
			}
		}
		return true;
	}
	
	virtual protected void OnValueChange()
	{
		
	}
	
	public virtual void SetValue(float value)
	{
		if(Value != value)
		{
			Value = value;
			OnValueChange ();
			
		}
	}
	
	virtual protected float GetValue()
	{
		return Value;
	}
	
	/// <summary>
	/// The thumb style follows the track's orientation; with CustomStyle set, neither is taken from
	/// the skin.
	/// </summary>
	public override void UpdateStyle(GUISkin skin)
	{
		if(!CustomStyle)
		{
			if(Orientation == UIBase.Direction.Horizontal)
			{
				Style = skin.horizontalSlider;
				_styleThumb = skin.horizontalSliderThumb;
			}else{
				Style = skin.verticalSlider;
				_styleThumb = skin.verticalSliderThumb;
			}
		}
	}
}
