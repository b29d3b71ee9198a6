/*
 * After the base redraw, sends OnUpdateToggleDisplayValue upwards with MessageDataOnClick and the
 * current Value in an object array.
 */
using UnityEngine;

public class UILevelEditorToggleDisplay : UIToggleDisplay
{
	protected override void UpdateDisplay(){
		base.UpdateDisplay();
		object[] args = new object[2];
		args[0] = MessageDataOnClick;
		args[1] = Value;
		gameObject.SendMessageUpwards("OnUpdateToggleDisplayValue", args, SendMessageOptions.DontRequireReceiver);
	}
}
