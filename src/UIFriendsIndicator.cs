/*
 * Draws on-screen arrows that point toward group members, with a distance label and a timed chat
 * bubble beside each arrow. Start builds one indicator item per FriendIndicatorList entry, each
 * wrapped in a FriendInformation. Each frame Update asks every FriendInformation to resolve a
 * target: the friend's own controller when the friend is in the player's level, or a portal on the
 * route to the friend's level otherwise. ShouldDisplayArrow then picks the item's opacity and
 * whether to show it, and updatePosition clamps the arrow to the screen border. An arrow is shown
 * only when its target is off-screen or is a portal.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using A2m.Server;

public class UIFriendsIndicator : MonoBehaviour
{
	public GameObject FriendIndicatorItemPrefab;
	/// <summary>
	/// Each entry must carry a UIPartyMember; the count of entries sets how many indicators exist,
	/// and ArrowTextureList and DistanceColorList are read at the same indices, so they need at
	/// least as many entries.
	/// </summary>
	public List<GameObject> FriendIndicatorList;
	public List<Texture2D> ArrowTextureList;
	public List<Color> DistanceColorList;
	public int DistanceFromBorderInPixel;
	/// <summary>
	/// When the target is a portal, the arrow is aimed at a point this many meters back from it
	/// toward the player; for a friend the fixed offset is 1 meter.
	/// </summary>
	public float DistanceFromFriendInMeters;
	/// <summary>
	/// Compared with the whole-meter distance, so a value of 5 hides the arrow at 4.9 meters, which
	/// is stored as 4.
	/// </summary>
	public float HideArrowWhenCloseToFriendInMeters;
	
	/// <summary>
	/// Added to the arrow's top-left corner when the distance label is placed; its y part moves the
	/// label away from the arrow, whether the label sits above or below it.
	/// </summary>
	public Vector2 MeterDistanceOffset;
	
	public float ChatBubbleDisplayTime = 1.5f;
	/// <summary>
	/// The chat bubble is centred on the arrow and then shifted by this length: against the cosine
	/// of the angle in x and along its sine in y.
	/// </summary>
	public float ChatBubbleOffset;
	
	private UIContainer _mainContainer;
	private List<FriendInformation> _friendIndicatorElementList = new List<FriendInformation>();
	
	public void Start()
	{
		_mainContainer = GetComponent<UIContainer>();
		_mainContainer.RenderWindow.WindowParams.width = Screen.width;
		_mainContainer.RenderWindow.WindowParams.height = Screen.height;
		
		for (int i = 0 ; i < FriendIndicatorList.Count; i++)
		{
			GameObject go = (GameObject)Instantiate(FriendIndicatorItemPrefab);
			UIContainer mainContainer = go.GetComponent<UIContainer>();
			mainContainer.name = "FriendIndicator_" + i;
			
			mainContainer.RenderWindow.WindowParams.width = Screen.width;
			mainContainer.RenderWindow.WindowParams.height = Screen.height;
			
			mainContainer.gameObject.transform.parent = this._mainContainer.transform;
			
			// The same index i pairs a spawned item with its party member, arrow texture and label
			// color.
			_friendIndicatorElementList.Add(new FriendInformation(mainContainer, FriendIndicatorList[i], ArrowTextureList[i], DistanceColorList[i], ChatBubbleDisplayTime));
		}
	}
	
	Vector2 GetArrowPosition(int aIndex)
	{
		// Centre of the arrow rectangle, used as the pivot for its rotation.
		return new Vector2(
			_friendIndicatorElementList[aIndex]._friendIndicatorElement._arrow.RenderWindow.WindowParams.x + _friendIndicatorElementList[aIndex]._friendIndicatorElement._arrow.RenderWindow.WindowParams.width/2f, 
			_friendIndicatorElementList[aIndex]._friendIndicatorElement._arrow.RenderWindow.WindowParams.y + _friendIndicatorElementList[aIndex]._friendIndicatorElement._arrow.RenderWindow.WindowParams.height/2f);
	}
	public void Update()
	{
		if(GameFlow.Player != null)
		{
			// Set once any item is shown, so the whole container can be hidden when nobody is
			// pointed at.
			bool someOneAlwaysDiplayed = false;
			for (int i = 0 ; i < _friendIndicatorElementList.Count; i++)
			{
				bool display = false;
				if(_friendIndicatorElementList[i].UpdateInfos() == true)
				{
					float alpha = 0;
					
					// alpha starts at 0 and stays 0 if ShouldDisplayArrow returns false early.
					if(ShouldDisplayArrow(_friendIndicatorElementList[i]._friendZDistanceFromPlayer, _friendIndicatorElementList[i]._friendDistanceFromPlayer , ref alpha))
					{
						_friendIndicatorElementList[i]._friendIndicatorElement._arrow.SetAlpha(alpha);
						_friendIndicatorElementList[i]._friendIndicatorElement._distance.SetAlpha(alpha);
						_friendIndicatorElementList[i]._friendIndicatorElement._chatBubble.SetAlpha(alpha);
						
						// False means the friend is on screen and no portal is targeted, so the
						// item is hidden for this frame.
						if(updatePosition(_friendIndicatorElementList[i]._friendPosition, _friendIndicatorElementList[i]._friendAngle, i))
						{
							_friendIndicatorElementList[i]._friendIndicatorElement._arrow.RotateAroundPivot(GetArrowPosition(i), 
							                                                                                _friendIndicatorElementList[i]._friendAngle * -180f / (float)Math.PI + 90f);
							// Caps the label at 999, so 1520 meters shows as 999m.
							_friendIndicatorElementList[i]._friendIndicatorElement._distance.SetText(string.Format("{0}m", Math.Min(_friendIndicatorElementList[i]._friendDistanceFromPlayer,999)));
							
							_friendIndicatorElementList[i]._friendIndicatorElement._mainContainer.SetDisplay(true);
							_friendIndicatorElementList[i]._friendIndicatorElement._arrow.SetDisplay(true);
							_friendIndicatorElementList[i]._friendIndicatorElement._distance.SetDisplay(true);
							
							display = true;
							someOneAlwaysDiplayed = someOneAlwaysDiplayed || display;
						}
					}
				}
				
				// Runs for every item on every frame, so an item whose update failed is hidden
				// rather than left at its last position.
				_friendIndicatorElementList[i]._friendIndicatorElement._mainContainer.SetDisplay(display);
			}
			
			_mainContainer.SetDisplay(someOneAlwaysDiplayed);
			_mainContainer.UpdateChilds();
		}
	}
	
	/// <summary>
	/// aRealWorldPosition is a Vector3 passed by value, so these edits never change the stored
	/// _friendPosition.
	/// </summary>
	private bool updatePosition(Vector3 aRealWorldPosition, float aAngle, int aIndex)
	{
		// With a portal target, an angle of 0 and a setting of 3, the point moves 3 meters back
		// along x toward the player.
		float tmpDistanceFromFriend = (_friendIndicatorElementList[aIndex]._pointingPortal) ? DistanceFromFriendInMeters : 1.0f;
		aRealWorldPosition.x = (float)(aRealWorldPosition.x - tmpDistanceFromFriend * Math.Cos(aAngle));
		aRealWorldPosition.y = (float)(aRealWorldPosition.y - tmpDistanceFromFriend * Math.Sin(aAngle));
		
		// Projects the adjusted world point to screen coordinates.
		Vector3 currentScreenPosition = UIUtilities.CalculateScreenPosition(aRealWorldPosition, Vector3.zero);
		
		float arrowWidth = _friendIndicatorElementList[aIndex]._friendIndicatorElement._arrow.RenderWindow.WindowParams.width;
		float arrowHeight = _friendIndicatorElementList[aIndex]._friendIndicatorElement._arrow.RenderWindow.WindowParams.height;
		
		// The arrow centre is clamped into an 800 by 600 area. For example, with an arrow 40 wide
		// and a 10 pixel margin, x is kept between 30 and 770.
		float newX = Mathf.Max(currentScreenPosition.x, arrowWidth/2f + DistanceFromBorderInPixel);
		newX = Mathf.Min(newX, 800f - arrowWidth/2f - DistanceFromBorderInPixel);
		
		float newY = Mathf.Max(currentScreenPosition.y, arrowHeight/2f + DistanceFromBorderInPixel);
		newY = Mathf.Min(newY, 600f - arrowHeight/2f - DistanceFromBorderInPixel);

		// Exact equality means the point needed no clamping, so it is already on screen. A portal
		// target skips this test and is always drawn.
		if(newX == currentScreenPosition.x && newY == currentScreenPosition.y && _friendIndicatorElementList[aIndex]._pointingPortal == false)
		{
			return false;
		}
		else
		{
			// Chat bubble is placed around the arrow when the arrow is on border position.
			float newArrowX = newX - arrowWidth/2f;
			float newArrowY = newY - arrowHeight/2f;
			_friendIndicatorElementList[aIndex]._friendIndicatorElement._arrow.RenderWindow.WindowParams.x = newArrowX;
			_friendIndicatorElementList[aIndex]._friendIndicatorElement._arrow.RenderWindow.WindowParams.y = newArrowY;
			
			float chatBubbleWidth = _friendIndicatorElementList[aIndex]._friendIndicatorElement._chatBubble.RenderWindow.WindowParams.width;
			float chatBubbleHeight = _friendIndicatorElementList[aIndex]._friendIndicatorElement._chatBubble.RenderWindow.WindowParams.height;
			
			_friendIndicatorElementList[aIndex]._friendIndicatorElement._chatBubble.RenderWindow.WindowParams.x = newArrowX + arrowWidth/2f - chatBubbleWidth/2f - (float)(ChatBubbleOffset*Math.Cos(aAngle));
			_friendIndicatorElementList[aIndex]._friendIndicatorElement._chatBubble.RenderWindow.WindowParams.y = newArrowY + arrowHeight/2f - chatBubbleHeight/2f + (float)(ChatBubbleOffset*Math.Sin(aAngle));
	
			// atan2 gives -pi to pi, so this maps the angle to 0 to 360 degrees. An angle of 0
			// becomes 180, pi/2 becomes 90 and -pi/2 becomes 270.
			aAngle = aAngle * -180f / (float)Math.PI + 180f;
			
			if(	aAngle >= 45f && 
				aAngle <= 135f)
			{
				_friendIndicatorElementList[aIndex]._friendIndicatorElement._distance.RenderWindow.WindowParams.x = newArrowX + MeterDistanceOffset.x;
				_friendIndicatorElementList[aIndex]._friendIndicatorElement._distance.RenderWindow.WindowParams.y = newArrowY + arrowWidth + MeterDistanceOffset.y;			
			}
			else if (aAngle >= 135f && 
				aAngle <= 225f)
			{
				_friendIndicatorElementList[aIndex]._friendIndicatorElement._distance.RenderWindow.WindowParams.x = newArrowX + MeterDistanceOffset.x;
				_friendIndicatorElementList[aIndex]._friendIndicatorElement._distance.RenderWindow.WindowParams.y = newArrowY + arrowWidth + MeterDistanceOffset.y;			
			}
			else if(aAngle >= 225f && 
				aAngle <= 315f)
			{
				_friendIndicatorElementList[aIndex]._friendIndicatorElement._distance.RenderWindow.WindowParams.x = newArrowX + MeterDistanceOffset.x;
				_friendIndicatorElementList[aIndex]._friendIndicatorElement._distance.RenderWindow.WindowParams.y = newArrowY - _friendIndicatorElementList[aIndex]._friendIndicatorElement._distance.RenderWindow.WindowParams.height - MeterDistanceOffset.y;			
			}
			else
			{
				_friendIndicatorElementList[aIndex]._friendIndicatorElement._distance.RenderWindow.WindowParams.x = newArrowX + MeterDistanceOffset.x;
				_friendIndicatorElementList[aIndex]._friendIndicatorElement._distance.RenderWindow.WindowParams.y = newArrowY + arrowWidth + MeterDistanceOffset.y;			
			}
			
			return true;
		}		
	}
	
	private bool ShouldDisplayArrow(float zDistance, float distance , ref float aAlpha)
	{
		// In the podium state the arrow is never shown, and aAlpha is left untouched.
		if(GameFlow.IsInMiniGamePodiumState)
		{
			return false;
		}
		// Full opacity when the height difference is under 2 meters either way. A difference of 3
		// gives 9, which is not under 4, so the alpha is 0.66.
		aAlpha = zDistance * zDistance < 4 ? 1f : 0.66f;
		return distance >= HideArrowWhenCloseToFriendInMeters;
	}
}

/// <summary>
/// Holds the tracking state for one friend: the resolved target, the distance, the angle and the
/// height difference, along with the friend's UI labels and a cache of portals keyed by id.
/// </summary>
public class FriendInformation
{
	/// <summary>
	/// True when the last successful UpdateInfos aimed at a portal rather than at the friend.
	/// </summary>
	public bool _pointingPortal;
	public Vector3 _friendPosition = new Vector3();
	public float _friendZDistanceFromPlayer = 0f;
	public float _friendDistanceFromPlayer = 0f;
	public float _friendAngle = 0f;
		
	public FriendInformation(UIContainer mainContainer, GameObject friendIndicatorObject, Texture2D arrowTexture, Color distanceColor, float chatBubbleDisplayTime)
	{
		_friendIndicatorElement = new FriendIndicatorElement(mainContainer, arrowTexture, distanceColor);
		_friend = friendIndicatorObject.GetComponent<UIPartyMember>();
		// Hands this object to the party member.
		_friend.SetChatBubbleInstance(this);
		
		// A null cache with the refresh flag set makes the first cross-level update build the
		// cache.
		_memorisedPortalList = null;
		_needPortalListRefresh = true;
		
		this._chatBubbleShowingTime = chatBubbleDisplayTime;
	}
	
	/// <summary>
	/// A non-null texture restarts the bubble timer. A null texture clears the image but leaves the
	/// timer as it is.
	/// </summary>
	public void SetChatBubbleIcon(Texture texture)
	{
		_friendIndicatorElement._chatBubble.Content.image = texture;
		if(texture != null)
		{
			_chatBubbleDisplayedTime = Time.time;
		}
	}
	
	public struct FriendIndicatorElement
	{
		public UIContainer _mainContainer;
		public UILabel _arrow;
		public UILabel _distance;
		public UILabel _chatBubble;
		
		/// <summary>
		/// The item prefab must contain children named exactly 1_Arrow, 2_Distance and
		/// 3_ChatBubble; a missing child makes the GetComponent call throw.
		/// </summary>
		public FriendIndicatorElement(UIContainer mainContainer, Texture2D arrowTexture, Color distanceColor)
		{
			_mainContainer = mainContainer;
			_arrow = mainContainer.transform.FindChild("1_Arrow").GetComponent<UILabel>();
			_arrow.ChangeNormalBackground(arrowTexture);
			
			_distance = mainContainer.transform.FindChild("2_Distance").GetComponent<UILabel>();
			_distance.SetTextColor(distanceColor);
			
			_chatBubble = mainContainer.transform.FindChild("3_ChatBubble").GetComponent<UILabel>();
		}
	}
	
	public UIPartyMember _friend;
	
	/// <summary>
	/// Maps each portal's ObjectUniqueId, parsed as an int, to its GameObject.
	/// </summary>
	private Dictionary<int, GameObject> _memorisedPortalList;
	/// <summary>
	/// Set when a route names a portal id that is not cached, or whose cached object is null; the
	/// next cross-level update then rebuilds the cache.
	/// </summary>
	private bool _needPortalListRefresh;
	
	/// <summary>
	/// The bubble is visible while Time.time is below _chatBubbleDisplayedTime plus
	/// _chatBubbleShowingTime. For example, set at 10.0 with 1.5 seconds of showing time, it stays
	/// visible until 11.5.
	/// </summary>
	private float _chatBubbleDisplayedTime = 0f;
	private float _chatBubbleShowingTime = 0f;
	
	public FriendIndicatorElement _friendIndicatorElement;
	
	/// <summary>
	/// Returns false, and leaves the previous values in place, when the friend, its group entry,
	/// the scene data or either level cannot be resolved. Otherwise it stores the target and
	/// recomputes the distance, the angle and the height difference.
	/// </summary>
	public bool UpdateInfos()
	{
		GameObject tmpPortal = null;
		Vector3 locationPosition = new Vector3(0,0,0);
		
		Group tmpGroup = GameGlobals.CharacterInfos.PlayerInfos.Character.Group;
		
		// -1 marks a level name that the world graph does not know.
		int currentLevelID = GameFlow.WorldGraph.LevelIDFromName(GameFlow.LevelName);
		
		if(_friend == null || string.IsNullOrEmpty(_friend.Name) || !GameFlow.SceneData.SceneDataReady || 
			tmpGroup == null || tmpGroup.GetGroupMemberByCharName(_friend.Name) == null || currentLevelID == -1)
		{
			return false;
		}
		
		string tmpLevelName = tmpGroup.GetGroupMemberByCharName(_friend.Name).LevelName;
		int tmpLevelID =  GameFlow.WorldGraph.LevelIDFromName(tmpLevelName);
		
		if(tmpLevelID == -1)
		{
			return false;
		}
		
		if(tmpLevelID != currentLevelID)
		{
			// By this point the cache is non-null, so the ContainsKey calls below are valid.
			if(_memorisedPortalList == null || _needPortalListRefresh)
			{
				Find3DPortals();
			}
			
			List<DestNode> destinationList = GameFlow.WorldGraph.Search(currentLevelID, tmpLevelID);
			if(GameFlow.LevelName.Contains("OOK"))
			{
				List<DestNode> destinationListHigway02 = GameFlow.WorldGraph.Search(currentLevelID, GameFlow.WorldGraph.LevelIDFromName("LV_OOK_Highway02"));
				List<DestNode> destinationListHigway03 = GameFlow.WorldGraph.Search(currentLevelID, GameFlow.WorldGraph.LevelIDFromName("LV_OOK_Highway03"));
				
				if(destinationList != null && destinationListHigway02 != null && destinationListHigway02.Count > 0 && destinationListHigway02.Count < destinationList.Count && destinationListHigway02[0].PortalID != -1 && destinationList.Count == 1)
				{
					destinationList = destinationListHigway02;
				}
				
				if(destinationList != null && destinationListHigway03 != null && destinationListHigway03.Count > 0 && destinationListHigway03.Count < destinationList.Count && destinationListHigway03[0].PortalID != -1 && destinationList.Count == 1)
				{
					destinationList = destinationListHigway03;
				}
			}
			
			if(destinationList != null)
			{
				// With no break, the last route node in the current level decides the portal. A
				// missing id or a destroyed object stops the update and asks for a refresh.
				foreach(DestNode node in destinationList)
				{
					if(node.LevelID == currentLevelID)
					{
						if(_memorisedPortalList.ContainsKey(node.PortalID))
						{
							tmpPortal = _memorisedPortalList[node.PortalID];
							_needPortalListRefresh = false;
						}
						else
						{
							_needPortalListRefresh = true;
							return false;
						}
						
						if(tmpPortal == null)
						{
							_needPortalListRefresh = true;
							return false;
						}
					}
				}
			}
			
			if(tmpPortal != null)
			{
				locationPosition = tmpPortal.transform.position;
			}
			else if(_needPortalListRefresh == false)
			{
				destinationList = GameFlow.WorldGraph.Search(tmpLevelID, currentLevelID);
				
				if(GameFlow.LevelName.Contains("OOK"))
				{
					List<DestNode> destinationListHigway02 = GameFlow.WorldGraph.Search(GameFlow.WorldGraph.LevelIDFromName("LV_OOK_Highway02"), currentLevelID);
					List<DestNode> destinationListHigway03 = GameFlow.WorldGraph.Search(GameFlow.WorldGraph.LevelIDFromName("LV_OOK_Highway03"), currentLevelID);
					
					if(destinationList != null && destinationListHigway02 != null && destinationListHigway02.Count > 0 && destinationListHigway02.Count < destinationList.Count && destinationListHigway02[0].PortalID != -1 && destinationList.Count == 1)
					{
						destinationList = destinationListHigway02;
					}
					
					if(destinationList != null && destinationListHigway03 != null && destinationListHigway03.Count > 0 && destinationListHigway03.Count < destinationList.Count && destinationListHigway03[0].PortalID != -1 && destinationList.Count == 1)
					{
						destinationList = destinationListHigway03;
					}
				}
								
				tmpPortal = null;
				
				if(destinationList != null)
				{
					foreach(DestNode node in destinationList)
					{
						// Here the first node in the current level whose portal is cached wins.
						if(node.LevelID == currentLevelID)
						{
							if(_memorisedPortalList.ContainsKey(node.PortalID))
							{
								tmpPortal = _memorisedPortalList[node.PortalID];
								_needPortalListRefresh = false;
								break;
							}
							else
							{
								_needPortalListRefresh = true;
								return false;
							}							
						}
					}
				}
				
				if(tmpPortal != null)
				{
					locationPosition = tmpPortal.transform.position;
				}
				else
				{
					return false;
				}
			}
		}
		else
		{
			// In the same level, the arrow follows the friend's controller object. Without one
			// there is nothing to point at.
			if(_friend.GetSlaveController() == null)
			{
				return false;
			}
			locationPosition = _friend.GetSlaveController().gameObject.transform.position;
		}
		
		_pointingPortal = tmpPortal != null;
		_friendPosition = locationPosition;
		
		Vector3 playerPosition = GameFlow.Player.transform.position;
		// The cast truncates, so 12.8 meters is stored as 12.
		_friendDistanceFromPlayer = (int)Vector3.Distance(playerPosition, this._friendPosition);

		Vector3 direction = _friendPosition - playerPosition;
		// The angle uses only x and y; height is tracked separately below. A direction of (0, 5)
		// gives pi/2.
		_friendAngle = (float)Math.Atan2(direction.y, direction.x);
		
		// Signed value; ShouldDisplayArrow squares it, so its sign does not matter there.
		_friendZDistanceFromPlayer = _friendPosition.z - playerPosition.z;
		
		_friendIndicatorElement._chatBubble.SetDisplay(_chatBubbleDisplayedTime + _chatBubbleShowingTime > Time.time);
	
		return true;
	}
	
	/// <summary>
	/// Rebuilds the cache from GameFlow.PortalObjects. int.Parse throws on a non-numeric id, and
	/// Dictionary.Add throws on a duplicate id.
	/// </summary>
	void Find3DPortals()
	{
		_memorisedPortalList = new Dictionary<int, GameObject>();
		
		foreach (KeyValuePair<string, GameObject> portal in GameFlow.PortalObjects)
		{
			ObjectUniqueId id = portal.Value.GetComponent<ObjectUniqueId>();
			_memorisedPortalList.Add(int.Parse(id.ObjectId), portal.Value);
		}
	}
}
