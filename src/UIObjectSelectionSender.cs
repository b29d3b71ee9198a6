using UnityEngine;

[AddComponentMenu("UI/Components/SelectionGrids/Others/ObjectSelectionSender")]
public class UIObjectSelectionSender : UISelectionSender
{
	public GameObject[] ObjectToSend;
	public bool SendColor;
	public Color[] ColorToSend;
	public bool SendObject = true;
			
	override protected void OnClick()
	{
	}
	
	override protected void OnDoubleClick()
	{
	}
	
	override protected void OnIndexChanged()
	{
		if( SendObject && Index < ObjectToSend.Length)
		{
			// Sends the entry for Index, the same index the bounds check uses,
			// rather than _lastIndex, which PostDraw only updates on each layout pass.
			SendMessageUpwards(MessageOnClick,ObjectToSend[Index],SendMessageOptions.DontRequireReceiver);
		}
		if( SendColor && Index < ColorToSend.Length)
		{
			SendMessageUpwards(MessageOnClick,ColorToSend[Index],SendMessageOptions.DontRequireReceiver);
		}
	}
	
	/// <summary>
	/// Resends the current selection on demand, but only while the component is displayed.
	/// </summary>
	public void SendSelection()
	{
		if(_display)
		{
			if( SendObject && Index < ObjectToSend.Length)
			{
				SendMessageUpwards(MessageOnClick,ObjectToSend[Index],SendMessageOptions.DontRequireReceiver);
			}
			if( SendColor && Index < ColorToSend.Length)
			{
				SendMessageUpwards(MessageOnClick,ColorToSend[Index],SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
