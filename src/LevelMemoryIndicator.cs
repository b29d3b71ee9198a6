/*
 * Tracks how many object instances and how much bundle download size a level uses, and draws both
 * as two vertical fill bars. Callers report placed or removed prefabs through
 * AccountResourcesUsedByPrefab, which updates a per-prefab-name count, recounts instances and
 * recolours each bar by comparing its percentage of a configured maximum against a warning
 * threshold. Reset clears the totals but leaves the colours as they were. Draw reads the same
 * totals, with the download bar in the left half of the window and the instance bar in the right
 * half.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelMemoryIndicator : UIBox
{
	/// <summary>
	/// Green up to the warning threshold, Yellow above it, Red above 100 percent, as decided in
	/// ComputeStatus.
	/// </summary>
	public enum LevelEditorMemoryIndicatorStatus
	{
		Green,
		Yellow,
		Red,
	}
	
	public GUIStyle GreenStyle;
	public GUIStyle YellowStyle;
	public GUIStyle RedStyle;

	public LevelEditorMemoryIndicatorStatus DownloadStatus = LevelEditorMemoryIndicatorStatus.Green;
	public LevelEditorMemoryIndicatorStatus InstanceStatus = LevelEditorMemoryIndicatorStatus.Green;
	
	public int NumInstances = 0;
	public int DownloadKb = 0;
	
	//global settings
	public int DownloadKbMax 	= 1024*4;
	public int InstancesMax 	= 10000;
	
	public float LoadUnitFillPercentMax = 30f;
	public int LoadUnitXMax = 16;
	public int LoadUnitYMax = 16;
	
	//if we are over this percent we should notify the user
	public float WarningTresholdPercent = 70.0f;

	/// <summary>
	/// Instance count per prefab name; a name being present means its bundle size is already
	/// included in DownloadKb.
	/// </summary>
	private Dictionary<string, int> prefabsUsedCount = new Dictionary<string, int>();
	
	/// <summary>
	/// DownloadStatus and InstanceStatus keep their old values until ComputeStatus runs again.
	/// </summary>
	public void Reset()
	{
		prefabsUsedCount = new Dictionary<string, int>();
		
		NumInstances = 0;
		DownloadKb = 0;
	}
	
	/// <summary>
	/// Zero or positive num adds instances, negative num removes them. Bundle size is charged only
	/// when a name first appears and refunded when its count falls to zero or below, so adding a
	/// 512 Kb prefab twice with num 1 gives DownloadKb 512 and a count of 2.
	/// </summary>
	public void AccountResourcesUsedByPrefab(PrefabInfo prefab, int num)
	{
		if (num >= 0) // add
		{
			if (!prefabsUsedCount.ContainsKey(prefab.Name))
			{
				DownloadKb += prefab.BundleFileSizeKb;
				prefabsUsedCount[prefab.Name] = num;
			}
			else
			{
				prefabsUsedCount[prefab.Name] += num;
			}
		}
		else // remove
		{	
			// Only if exists
			if (prefabsUsedCount.ContainsKey(prefab.Name))
			{
				prefabsUsedCount[prefab.Name] += num; // Add negative value effectively removes
				
				if (prefabsUsedCount[prefab.Name] <= 0)
				{
					DownloadKb -= prefab.BundleFileSizeKb;
					prefabsUsedCount.Remove(prefab.Name);
				}
			}
		}
		ComputeNumInstances();
		ComputeStatus();
	}
	
	/// <summary>
	/// Rebuilds the total from every entry in the dictionary instead of adjusting it.
	/// </summary>
	public void ComputeNumInstances()
	{
		NumInstances = 0;
		
		foreach (KeyValuePair<string, int> kvp in prefabsUsedCount)
		{
			NumInstances += kvp.Value;
		}
	}

	/// <summary>
	/// Percentages are truncated to whole numbers before comparing, so with the default 4096 Kb
	/// maximum, 3000 Kb gives 73 percent and Yellow, and exactly 100 percent stays Yellow.
	/// </summary>
	public void ComputeStatus()
	{
		if (DownloadPercent > 100)
		{
			DownloadStatus = LevelEditorMemoryIndicatorStatus.Red;
		}
		else if (DownloadPercent > WarningTresholdPercent)
		{
			DownloadStatus = LevelEditorMemoryIndicatorStatus.Yellow;
		}
		else
		{
			DownloadStatus = LevelEditorMemoryIndicatorStatus.Green;
		}

		
		if (InstancePercent > 100)
		{
			InstanceStatus = LevelEditorMemoryIndicatorStatus.Red;
		}
		else if (InstancePercent > WarningTresholdPercent)
		{
			InstanceStatus = LevelEditorMemoryIndicatorStatus.Yellow;
		}
		else
		{
			InstanceStatus = LevelEditorMemoryIndicatorStatus.Green;
		}
	}
	
	/// <summary>
	/// Not clamped, so a value above 1 means the maximum is exceeded.
	/// </summary>
	public float DownloadRatio { 
		get { return (float)DownloadKb / DownloadKbMax; }
	}
	
	public float InstanceRatio { 
		get { return (float)NumInstances / InstancesMax; } 
	}
	
	public int InstancePercent { 
		get { return (int)(InstanceRatio * 100f); }
	}
	
	public int DownloadPercent { 
		get { return (int)(DownloadRatio * 100f); } 
	}
	
	/// <summary>
	/// Any unlisted status falls back to GreenStyle.
	/// </summary>
	public GUIStyle GetStyle(LevelEditorMemoryIndicatorStatus status)
	{
		switch (status)
		{
		case LevelEditorMemoryIndicatorStatus.Green:
			return GreenStyle;
		case LevelEditorMemoryIndicatorStatus.Yellow:
			return YellowStyle;
		case LevelEditorMemoryIndicatorStatus.Red:
			return RedStyle;
		default:
			return GreenStyle;
		}
	}
			
	/// <summary>
	/// Each bar's fill height is its ratio times the window height minus the 20-pixel text box,
	/// capped at that height. The fill is inset 4 pixels on each side and grows upward from the top
	/// of the text box.
	/// </summary>
	public override bool Draw()
	{
		int boxHeight 	= 20;
		int borderPx 	= 4;
		

		//Draw the download bar
		int dLBarWidth = (int)(RenderWindow.WindowParams.width / 2);
		

		//dim background pane
		Rect dLBarBg = new Rect(RenderWindow.WindowParams.xMin, RenderWindow.WindowParams.yMin, RenderWindow.WindowParams.width, RenderWindow.WindowParams.height);
		GUI.Box(dLBarBg, "");
		
		//background box
		Rect dLBarRect = new Rect(RenderWindow.WindowParams.xMin, RenderWindow.WindowParams.yMin, dLBarWidth, RenderWindow.WindowParams.height);
		
		//Percentage text box
		Rect dLBarTextRect = new Rect(dLBarRect.xMin, 
			dLBarRect.yMax - boxHeight, dLBarRect.width, boxHeight);
		GUI.Box(dLBarTextRect, "D:" + DownloadPercent.ToString() + "%");

		
		//fill bar box
		float dlFillHeight = (DownloadRatio) * (RenderWindow.WindowParams.height-boxHeight);
		if (dlFillHeight > (RenderWindow.WindowParams.height-boxHeight))dlFillHeight = RenderWindow.WindowParams.height - boxHeight;
		

		Rect dLBarFillRect = new Rect(dLBarRect.xMin+borderPx,
			dLBarRect.yMax-boxHeight-dlFillHeight, dLBarRect.width-borderPx*2,dlFillHeight);
		
		GUI.Box(dLBarFillRect, string.Empty, GetStyle(DownloadStatus));
		
		//##########

		//Draw the render bar
		int rDBarWidth = (int)(RenderWindow.WindowParams.width / 2);
		//Background box
		Rect rDBarRect = new Rect(RenderWindow.WindowParams.xMin + rDBarWidth, RenderWindow.WindowParams.yMin, rDBarWidth, RenderWindow.WindowParams.height);
		
		//Percentage text box
		Rect rDBarTextRect = new Rect(rDBarRect.xMin, 
			rDBarRect.yMax - boxHeight, rDBarRect.width, boxHeight);
		GUI.Box(rDBarTextRect, "I:" + InstancePercent.ToString() + "%");
		
		
		//fill bar box
		float rdlFillHeight = InstanceRatio * (RenderWindow.WindowParams.height-boxHeight);
		if (rdlFillHeight > (RenderWindow.WindowParams.height-boxHeight)) rdlFillHeight = RenderWindow.WindowParams.height - boxHeight;
		

		Rect rDBarFillRect = new Rect(rDBarRect.xMin+borderPx,
			rDBarRect.yMax-boxHeight-rdlFillHeight, rDBarRect.width-borderPx*2,rdlFillHeight);
		
		GUI.Box(rDBarFillRect, string.Empty, GetStyle(InstanceStatus));
		
		return true;
	}
}
