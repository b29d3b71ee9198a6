/*
 * Places the world-map marker for the main player or for one party member, chosen by
 * PlayerIndicator. The main player's level comes from GameFlow.InfoLevel, and other members'
 * levels come from their group entry's level name. A member in a highway of the selected tribe is
 * placed at the projection of its controller's world position and flagged through
 * _isInCurrentHighway, which UIPlayerArrowIndicator reads. Other members are placed on a matching
 * portal by FindMember or hidden.
 */
using System.Collections.Generic;
using UnityEngine;

using A2m.Server;
using WorldGraphDefines;


////////////////////////////////////////
////////////////////////////////////////
public class UIPlayerIndicator : UIWorldMapIndicator
{
	public enum PlayerType
	{
		MainPlayer,
		PartyMember1,
		PartyMember2,
		PartyMember3
	}
	
	/// <summary>
	/// The enum value doubles as an index into PartyMembers and is compared against the party size.
	/// </summary>
	public PlayerType PlayerIndicator;
	
	private bool _isInCurrentHighway;

	////////////////////////////////////////
	////////////////////////////////////////
	public bool IsInCurrentHighway()
	{
		return _isInCurrentHighway;
	}

	////////////////////////////////////////
	////////////////////////////////////////
	public override void ForceMapIndicatorUpdate()
	{
		base.ForceMapIndicatorUpdate();
	
		WorldGraphDefines.LevelInfo playerLevelInfo = GetPlayerLevelInfo();
		if (playerLevelInfo != null && _worldMap != null)
		{
			StopScaling();
			
			// The flag is reset on every update, so it stays true only while the direct-position
			// case applies.
			_isInCurrentHighway = false;
			
			bool isInCurrentTribe = IsInCurrentTribe(playerLevelInfo);
			
			// With no tribe selected, isInCurrentTribe is true only for levels whose tribe is
			// None, so members in tribal levels go to FindMember.
			if (!isInCurrentTribe && _worldMap.GetCurrentSelectedTribe() != TribeType.None)
			{
				SetDisplay(false);
			}
			// Find the member position based on the portal/object position.
			// Case 1 : the member object is far apart on a hightway from the player.
			else if (GameFlow.PartyManager.PartyMembers[(int)PlayerIndicator].GetSlaveController() != null
				&& IsInHighway(playerLevelInfo) && isInCurrentTribe)
			{
				_isInCurrentHighway = true;
				
				// Player
				PositionIndicatorLabel(PositionIndicator(GameFlow.PartyManager.PartyMembers[(int)PlayerIndicator].GetSlaveController().transform.position));
			}
			// Case 2 : the member is far apart on a highway. We start looking for the portal/object corresponding to the highway or level id.
			else
			{
				// Here the member is outside a highway, or has no controller, or the view shows no
				// tribe.
				FindMember(playerLevelInfo);
			}
			
			StartScaling(int.MaxValue, 1f, 0.75f, 0.5f, ScaleableObject.ScaleFromLocation.Center, false, false);
		}
		else
		{
			SetDisplay(false);
		}
	}

	////////////////////////////////////////
	////////////////////////////////////////
	private void FindMember(WorldGraphDefines.LevelInfo playerLevelInfo)
	{
		List<WorldMapPortalPointInfo> portalsInCurrentTribe = _worldMap.GetCurrentTribePortals();
		WorldMapPortalPointInfo portal = null;
		
		foreach (WorldMapPortalPointInfo pointInfo in portalsInCurrentTribe)
		{
			if (pointInfo.AddPortalInSearchList)
			{
				// Player is in one tribe's level. We match only the type.
				if (_worldMap.GetCurrentSelectedTribe() == TribeType.None)
				{
					// In the overall view, the member's tribe is shown by that tribe's first
					// highway portal.
					if (pointInfo.LevelInfo.Tribe == playerLevelInfo.Tribe
						&& pointInfo.LevelInfo.Type == LevelType.HighWay)
					{
						portal = pointInfo;
						break;
					}
				}
				// Player is in a highway. We match the level id.
				else if (pointInfo.LevelInfo.LevelId == playerLevelInfo.LevelId)
				{
					portal = pointInfo;
					break;
				}
			}
		}
		
		// Unlike the objective marker, this one is hidden when no portal matches.
		if (portal != null)
		{
			PositionIndicatorLabel(portal.PortalButtonPosition);
		}
		else
		{
			SetDisplay(false);
		}
	}
	
	////////////////////////////////////////
	////////////////////////////////////////
	private bool IsInCurrentTribe(WorldGraphDefines.LevelInfo playerLevelInfo)
	{
		return playerLevelInfo.Tribe == _worldMap.GetCurrentSelectedTribe();
	}
	
	////////////////////////////////////////
	////////////////////////////////////////
	private bool IsInHighway(WorldGraphDefines.LevelInfo playerLevelInfo)
	{
		return playerLevelInfo != null && playerLevelInfo.Type == LevelType.HighWay;
	}
	
	////////////////////////////////////////
	////////////////////////////////////////
	private WorldGraphDefines.LevelInfo GetPlayerLevelInfo()
	{
		// For example, PartyMember2 (index 2) needs at least three party members; otherwise null
		// is returned and the marker hides.
		if ((int)PlayerIndicator < GameFlow.PartyManager.GetNbPartyMembers())
		{
			string levelName = string.Empty;
			
			if (PlayerIndicator == PlayerType.MainPlayer)
			{
				// The main player returns directly, so levelName stays empty only for the other
				// members.
				return GameFlow.InfoLevel;
			}
			else
			{
				CharacterData characterInfo = GameGlobals.CharacterInfos.PlayerInfos.Character;
				if (characterInfo.Group != null)
				{
					string playerName = GameFlow.PartyManager.PartyMembers[(int)PlayerIndicator].Name;
					GroupMember groupMember = characterInfo.Group.GetGroupMemberByCharName(playerName);
					if (groupMember != null)
					{
						levelName = groupMember.LevelName;
					}
				}
			}
			
			// levelName stays empty when the character has no group or the member is not found,
			// and the method then returns null.
			if (levelName != string.Empty)
			{
				WorldGraphDefines.LevelInfo playerLevelInfo = GameFlow.WorldGraph.GetInfoLevel(levelName);

				return playerLevelInfo;
			}
		}

		return null;
	}
}
