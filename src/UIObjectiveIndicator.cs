/*
 * Places the world-map marker for the tracked objective. ForceMapIndicatorUpdate first stops
 * scaling and picks the icon from the current quest's status. It then resolves the objective level
 * through the world graph and hides the marker if that level is invalid or belongs to a tribe
 * other than the selected one. Otherwise it places the marker on the tracked object's projected
 * position or, through FindPortalQuestMarker, on a matching portal button, and then restarts
 * scaling.
 */
using System.Collections.Generic;
using UnityEngine;

using A2m.Server;
using WorldGraphDefines;


////////////////////////////////////////
////////////////////////////////////////
public class UIObjectiveIndicator : UIWorldMapIndicator
{
	private enum ObjectiveIconType
	{
		OnGoing,
		Completed,
		COUNT
	}
	
	/// <summary>
	/// Holds one slot per icon state, indexed by ObjectiveIconType, so OnGoing is 0 and Completed
	/// is 1; slots stay null until assigned.
	/// </summary>
	public Texture2D[] IconArray = new Texture2D[(int)ObjectiveIconType.COUNT];

	////////////////////////////////////////
	////////////////////////////////////////
	public override void ForceMapIndicatorUpdate()
	{
		base.ForceMapIndicatorUpdate();
	
		if (_worldMap != null)
		{
			StopScaling();
			SelectIconToUse();
			
			string currentObjectiveLevel = GameFlow.HUDWindow.ObjectiveTracker.ObjectiveLevelName;
			int currentObjectiveLevelID = GameFlow.WorldGraph.LevelIDFromName(currentObjectiveLevel);
			WorldGraphDefines.LevelInfo objectiveLevelInfos = GameFlow.WorldGraph.GetInfoLevel(currentObjectiveLevelID);
			
			// The marker is hidden when the level lookup fails, or when a tribe is selected and
			// the objective's tribe differs; with no tribe selected, only the validity check
			// applies.
			if (!objectiveLevelInfos.IsValid() || (_worldMap.GetCurrentSelectedTribe() != TribeType.None && objectiveLevelInfos.Tribe != _worldMap.GetCurrentSelectedTribe()))
			{
				SetDisplay(false);
			}
			else
			{
				// Find the objective position based on the portal/object position.
				// Case 1 : the objective object is far apart on a hightway from the player.
				if (GameFlow.InfoLevel.Type == LevelType.HighWay && currentObjectiveLevel.ToLower() == GameFlow.LevelName.ToLower()
					 && GameFlow.HUDWindow.ObjectiveTracker.TrackingObject != null)
				{
					// This reduces to: a tribe is selected, or the objective has no tribe. For
					// example, with no tribe selected and an objective in a tribal highway, the
					// marker falls through to the portal search.
					if (_worldMap.GetCurrentSelectedTribe() != TribeType.None
						|| (_worldMap.GetCurrentSelectedTribe() == TribeType.None && objectiveLevelInfos.Tribe == TribeType.None) )
					{
						PositionIndicatorLabel(PositionIndicator(GameFlow.HUDWindow.ObjectiveTracker.TrackingObject.transform.position));
					}
					else
					{
						// In the overall view, a tribal objective is shown at its tribe's highway
						// portal rather than at the object's own position.
						FindPortalQuestMarker(objectiveLevelInfos);
					}
				}
				// Case 2 : the objective is far apart on a highway. On looking for the portal/object corresponding to the highway + level id.
				else
				{
					FindPortalQuestMarker(objectiveLevelInfos);
				}
			}
			
			// This runs even after SetDisplay(false), so scaling restarts on every forced update.
			StartScaling(int.MaxValue, 1f, 0.75f, 0.5f, ScaleableObject.ScaleFromLocation.Center, false, true);
		}
	}

	////////////////////////////////////////
	////////////////////////////////////////
	private void FindPortalQuestMarker(WorldGraphDefines.LevelInfo objectiveLevelInfos)
	{
		List<WorldMapPortalPointInfo> portalsInCurrentTribe = _worldMap.GetCurrentTribePortals();
		// If no portal matches, this MaxValue pair is passed to PositionIndicatorLabel unchanged.
		Vector2 portalPosition = new Vector2(float.MaxValue, float.MaxValue);
		
		foreach (WorldMapPortalPointInfo pointInfo in portalsInCurrentTribe)
		{
			if (pointInfo.AddPortalInSearchList)
			{
				// In the overall view with a tribal objective, the first highway portal of that
				// tribe is taken, whatever its level id.
				if (_worldMap.GetCurrentSelectedTribe() == TribeType.None
					&& objectiveLevelInfos.Tribe != TribeType.None)
				{
					if (pointInfo.LevelInfo.Tribe == objectiveLevelInfos.Tribe
						&& pointInfo.LevelInfo.Type == LevelType.HighWay)
					{
						portalPosition = pointInfo.PortalButtonPosition;
						break;
					}
				}
				else if (pointInfo.LevelInfo.LevelId == objectiveLevelInfos.LevelId)
				{
					// For a highway objective, a portal with the same level id counts only if its
					// destination is also a highway.
					if (objectiveLevelInfos.Type == LevelType.HighWay)
					{
						WorldGraphDefines.LevelInfo portalDestinationInfo = 
							GameFlow.WorldGraph.GetInfoLevel(pointInfo.ToLevelID);
						if (portalDestinationInfo.IsValid() && portalDestinationInfo.Type == LevelType.HighWay)
						{
							portalPosition = pointInfo.PortalButtonPosition;
							break;
						}
					}
					else
					{
						portalPosition = pointInfo.PortalButtonPosition;
						break;
					}
				}
			}
		}
		
		PositionIndicatorLabel(portalPosition);
	}

	////////////////////////////////////////
	////////////////////////////////////////
	private void SelectIconToUse()
	{
		if (GameFlow.HUDWindow.QuestTracker.CurrentQuest != null 
			   && GameFlow.HUDWindow.QuestTracker.CurrentQuest.Status == QuestStatus.QuestState.Completed)
		{
			ChangeNormalBackground(IconArray[(int)ObjectiveIconType.Completed]);
		}
		else
		{
			ChangeNormalBackground(IconArray[(int)ObjectiveIconType.OnGoing]);
		}
	}
}
