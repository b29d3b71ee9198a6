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
			// Sends the entry for _lastIndex, which PostDraw sets to Index on each layout pass,
			// while the bounds check uses Index; the two can differ between passes.
			SendMessageUpwards(MessageOnClick,ObjectToSend[_lastIndex],SendMessageOptions.DontRequireReceiver);
		}
		if( SendColor && Index < ColorToSend.Length)
		{
			SendMessageUpwards(MessageOnClick,ColorToSend[_lastIndex],SendMessageOptions.DontRequireReceiver);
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
