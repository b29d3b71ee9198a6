using UnityEngine;

/// <summary>
/// UIS gemcount, binded on a container where you have your UI gemsns, it will display or not depending on the gem returned
/// </summary>
[AddComponentMenu("UI/Components/Labels/Others/GemCount")]
public class UIGemCount : UIContainer 
{
	public override void Start()
	{
		base.Start();
	}
	
	public void GemFound(int gemIndex)
	{
		// Indices past the child count are ignored. Negative indices are not checked.
		if(gemIndex < this._uiChilds.Count)
		{
			_uiChilds[gemIndex].SendMessage("SetDisplay", true, SendMessageOptions.DontRequireReceiver);
		}
	}
}
