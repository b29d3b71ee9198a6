/*
 * Sends the text of the first UITextField under this object to MessageReceiver, using the method
 * name in MessageToSend. The text argument itself is not used.
 */
using UnityEngine;

class PaletteFilter : MonoBehaviour
{
	public GameObject MessageReceiver;
	public string MessageToSend = string.Empty;
	
	public void OnApplyFilter(string text)
	{
		Component comp = gameObject.GetComponentInChildren(typeof(UITextField));
		if (comp != null && MessageReceiver != null)
		{
   			UITextField UITextFieldComp = (UITextField)comp;
   			if (UITextFieldComp != null)
   			{
   				MessageReceiver.SendMessage(MessageToSend, UITextFieldComp.Text, SendMessageOptions.DontRequireReceiver);
   			}
   		}
	}
}
