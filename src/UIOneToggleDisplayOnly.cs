/*
 * Makes the UIToggleDisplay children of this object act like radio buttons: when a toggle reports
 * it was turned on, the child whose MessageDataOnClick matches is set true and, while only one may
 * be selected, every other toggle child is set false.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIOneToggleDisplayOnly : MonoBehaviour
{
	private bool selectOnlyOne = true;

	void OnUpdateToggleDisplayValue(object[] args)
	{
		string dataOnClick = args[0] as string;
		bool val = (bool)args[1];

		// A toggle turned off changes nothing, so its siblings keep their values.
		if (val)
		{
			SelectToggle (gameObject, dataOnClick, selectOnlyOne);
		}
	}

	public static void SelectToggle(GameObject paletteGUIGobj, string name, bool onlyOne)
	{
		UIToggleDisplay target = null;
		List<UIToggleDisplay> others = new List<UIToggleDisplay>();
		
		if (paletteGUIGobj != null)
		{
			foreach (Transform child in paletteGUIGobj.transform)
			{
				UIToggleDisplay uiTogDis = child.gameObject.GetComponent<UIToggleDisplay>();
				if (uiTogDis != null)
				{
					if(uiTogDis.MessageDataOnClick == name)
					{
						target = uiTogDis;
					}
					else
					{
						others.Add(uiTogDis);
					}
				}
			}
			
			if (target != null)
			{
				target.SetValue(true);
				
				if(onlyOne)
				{
					foreach(UIToggleDisplay others_uiTogDis in others)
					{
						others_uiTogDis.SetValue(false);
					}
				}
			}
		}
		else
		{ 
			GameFlow.LogWarning("SelectToggle() paletteGUIGobj is null ");
		}
		
		// This also warns after the null-object warning, since the target stays null then.
		if (target == null)
		{
			GameFlow.LogWarning("SelectToggle() failed to find "+name);
		}
	}
}
