/*
 * Forwards every change of Value, from dragging or SetValue, to ancestors as MessageOnClick.
 */
using UnityEngine;

[AddComponentMenu("UI/Components/Sliders/SliderSender")]
public class UISliderSender : UISlider {
	
	public string MessageOnClick;
	
	override protected void OnValueChange(){
		SendMessageUpwards(MessageOnClick,Value, SendMessageOptions.DontRequireReceiver);
	}
	
}
