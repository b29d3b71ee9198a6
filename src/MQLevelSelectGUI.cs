/*
 * Runs a level save/load dialog. BuildLevelList fills the child selection grid with level names
 * and sizes its scroll view. Clicking a level copies its name into the child text field.
 * Confirming or cancelling is forwarded upward as OnSaveUGCLevel or OnLoadUGCLevel, depending on
 * SaveLoadMode.
 */
using UnityEngine;

public class MQLevelSelectGUI : MonoBehaviour
{
	
	public DraraRexMapGUI.LoadSave SaveLoadMode = DraraRexMapGUI.LoadSave.Save;
	public int LevelListElementHeight = 32;
	
	
	public void SetDisplay(bool val)
	{
		// Does nothing when this object has no UIContainer.
		UIContainer c = gameObject.GetComponent<UIContainer>();
		if(c != null)
		{
			c.SetDisplay(val);	
		}	
	}
	
	public void OnSelectUGCLevel(string cancelOrOK)
	{
		// cancelOrOK is passed on unchanged; SaveLoadMode alone picks which message goes up.
		if(SaveLoadMode == DraraRexMapGUI.LoadSave.Save)
		{
			SendMessageUpwards("OnSaveUGCLevel", cancelOrOK);	
		}
		else
		{
			SendMessageUpwards("OnLoadUGCLevel", cancelOrOK);		
		}
	}
	
	public void OnClickLevelInList(string levelName)
	{
		// Both modes do the same thing: copy the clicked name into the text field.
		if(SaveLoadMode == DraraRexMapGUI.LoadSave.Save)
		{
			SetLevelName(levelName);
		}
		else
		{
			SetLevelName(levelName);
		}
	}

	
	public void BuildLevelList(string[] levelList)
	{
		UILevelEditorSelectionGrid  selGrid = gameObject.GetComponentInChildren<UILevelEditorSelectionGrid>();
		
		if(selGrid != null)
		{			
			// Each entry shows the level name as its text and also uses it as its tooltip.
			selGrid.Content = new GUIContent[levelList.Length];
			
			for(int i = 0; i < levelList.Length; ++i)
			{
				if(selGrid.Content != null)
				{
					selGrid.Content[i] = new GUIContent();
					selGrid.Content[i].text = levelList[i];
					selGrid.Content[i].tooltip = levelList[i];
				}
				else
				{
					GameFlow.LogError("NULL selgrid.Content["+i.ToString()+"]");
				}
			}
			
			selGrid.SendMessage("SetAllToolTips");
		}
		
		SetScrollBar(selGrid);		
		
	}
	
	public void SetScrollBar(UILevelEditorSelectionGrid selgrid)
	{
		UIScrollBarsViewedContainer container = gameObject.GetComponentInChildren<UIScrollBarsViewedContainer>();			
		// Rows are Length / XCount + 1. For 7 levels with XCount 1 that gives 8 rows, or 8*32 =
		// 256 pixels of view height.
		int rows = (selgrid.Content.Length / selgrid.XCount) + 1;
		
		if(container != null) {
			container.ViewWindow.height = LevelListElementHeight * rows;
		}
		
	}
	
	public string GetLevelName()
	{
		// Reads the first UITextField found under this object, the same field SetLevelName writes.
		UITextField  uitext = gameObject.GetComponentInChildren<UITextField>();
		return uitext.Text;
	}
	
	public void SetLevelName(string levelName)
	{
		UITextField  uitext = gameObject.GetComponentInChildren<UITextField>();
		uitext.Text = levelName;
	}
}
