/*
 * A selection grid that reports the chosen item upwards by its tooltip with the prefix stripped.
 * It does this both when the user changes the selection and when SetIndex selects an item by name.
 */
using UnityEngine;
using System.Collections.Generic;

public class UILevelEditorSelectionGrid : UISelectionGrid
{
	protected List<UISelectionGrid> _uiChilds = new List<UISelectionGrid>();
    
	// update object
	protected override void PostDraw()
	{
		if (Index != _lastIndex)
		{
		    OnClick();
			if (_lastIndex != Index)
			{
				_lastIndex = Index;
			}
		}
	}
	
	private string GetFilteredToolTip(string toolTip)
	{
	    string filteredToolTip = toolTip.Replace(gameObject.name + "_", string.Empty);
	    int index = filteredToolTip.IndexOf("_");
        // With object Palette and tooltip Palette_3_Rock, the replace gives 3_Rock and the first
        // underscore is at 1, so Remove(0, 2) leaves Rock. With no underscore, nothing is removed.
        filteredToolTip = filteredToolTip.Remove(0, index + 1);
		filteredToolTip = filteredToolTip.Trim();
		return filteredToolTip;
	}
	
	protected void OnClick()
	{
	    	SendMessageUpwards(MessageOnClick, GetFilteredToolTip(Content[Index].tooltip), SendMessageOptions.DontRequireReceiver);
	}
	
	public virtual void SetIndex(string ItemName)
	{
		int idx = 0;
		foreach (GUIContent go in Content)
		{
			if (ItemName == GetFilteredToolTip(go.tooltip))
			{
				Index = idx;
			    	SendMessageUpwards(MessageOnClick, GetFilteredToolTip(Content[Index].tooltip), SendMessageOptions.DontRequireReceiver);
			}
	        	idx++;	
		}
	}
}
