/*
 * Places chat bubbles above avatars on screen and pushes overlapping ones apart. BubbleManager
 * creates a Bubble for each chat line. Each Update it computes every bubble's target rect from its
 * avatar's screen position and registers that rect in a BubbleCollisionHandler under the bubble's
 * GameObject name. It then adds fixed obstacle rects for the local player and a HUD label, trims
 * the bubble count, asks the handler to resolve overlaps and moves each bubble toward its resolved
 * point. The handler keeps rects keyed by string; avatar-flagged rects stay put, while the others
 * are shifted in dictionary order, each one only around rects already placed in the same pass.
 */
using UnityEngine;
using System.Collections.Generic;
using A2m.Server;

public class BubbleCollisionHandler
{
	/// <summary>
	/// Collision record for one key. Box is the target rect, with its position from
	/// SetTargetPosition and its size from SetBubbleScale. Offset is the shift HandleCollision adds
	/// to it. IsAvatar marks a fixed obstacle that is never shifted. IsMoving takes the rect out of
	/// overlap resolution, both as a mover and as an obstacle.
	/// </summary>
	private class BubbleChatCollision
	{
		public bool IsAvatar;
		public bool IsMoving;
		public Rect Box;
		public Vector2 Offset;
		public BubbleChatCollision(Rect r, bool isAvatar)
		{
			IsAvatar = isAvatar;
			IsMoving = false;
			Box = r;
			Offset = Vector2.zero;
		}
	}

	/// <summary>
	/// All registered rects by key; the order in which this dictionary enumerates decides which
	/// bubble yields when two overlap.
	/// </summary>
	private Dictionary<string,BubbleChatCollision> _dictBubbles = new Dictionary<string,BubbleChatCollision>();
	/// <summary>
	/// Rects already placed in the current HandleCollision pass; FindOffset and
	/// AreOffsetRectsColliding test only against these.
	/// </summary>
	private Dictionary<string,BubbleChatCollision> _dictTmpBubbles = new Dictionary<string, BubbleChatCollision>();


	/// <summary>
	/// Duplicate keys are ignored, so a rect can only be replaced by Remove followed by Add, as
	/// CreateFakeBubble does.
	/// </summary>
	public void Add(string key, Rect box, bool isAvatar)
	{
		if(!ContainsBubble(key))
		{
			_dictBubbles.Add(key, new BubbleChatCollision(box, isAvatar));
		}
	}

	public bool ContainsBubble(string key)
	{
		return _dictBubbles.ContainsKey(key);
	}

	public void SetBubbleScale(string key, Vector2 scale)
	{
		if(ContainsBubble(key))
		{
			_dictBubbles[key].Box.width = scale.x;
			_dictBubbles[key].Box.height = scale.y;
		}
	}

	public void SetTargetPosition(string key, Vector2 newPos)
	{
		if(ContainsBubble(key))
		{
			_dictBubbles[key].Box.x = newPos.x;
			_dictBubbles[key].Box.y = newPos.y;
		}
	}

	public bool GetIsMoving(string key)
	{
		return ContainsBubble(key) ? _dictBubbles[key].IsMoving : false;
	}

	public void SetIsMoving(string key, bool isMoving)
	{
		if(ContainsBubble(key))
		{
			_dictBubbles[key].IsMoving = isMoving;
		}
	}

	/// <summary>
	/// Resolved top-left corner: the target position plus the offset from the last HandleCollision.
	/// An unknown key gives (0,0).
	/// </summary>
	public Vector2 GetPosition(string key)
	{
		if(ContainsBubble(key))
		{
			return new Vector2(_dictBubbles[key].Box.x + _dictBubbles[key].Offset.x, _dictBubbles[key].Box.y + _dictBubbles[key].Offset.y);
		}
		return Vector2.zero;
	}

	public void Remove(string key)
	{
		if(ContainsBubble(key))
		{
			_dictBubbles.Remove(key);
		}
	}

	/// <summary>
	/// Recomputes every offset from zero, then runs as many passes as there are rects. Each pass
	/// lets every non-avatar rect step away from what is already placed and adds that step to its
	/// offset. A rect pushed into a third rect can therefore move again in a later pass.
	/// </summary>
	public void HandleCollision()
	{
		List<string> listOfAvatars = new List<string>();
		foreach(var pair in _dictBubbles)
		{
			pair.Value.Offset = Vector2.zero;
			if(pair.Value.IsAvatar)
			{
				listOfAvatars.Add(pair.Key);
			}
		}
		for(int i = 0; i < _dictBubbles.Count; ++i)
		{
			// Each pass starts with only the avatar rects placed. A non-avatar rect is therefore
			// tested only against avatars and the rects that precede it in enumeration order, so
			// earlier bubbles keep their spot.
			_dictTmpBubbles.Clear();
			foreach (string item in listOfAvatars) {
				_dictTmpBubbles.Add(item, _dictBubbles[item]);
			}
			foreach(var pair in _dictBubbles)
			{
				if(!pair.Value.IsAvatar)
				{
					// Current placement: the target plus the offset accumulated in earlier passes.
					Rect rectOffseted = new Rect(pair.Value.Box.x + pair.Value.Offset.x, pair.Value.Box.y + pair.Value.Offset.y, pair.Value.Box.width, pair.Value.Box.height);
					pair.Value.Offset += FindOffset(pair.Key, rectOffseted, pair.Value.IsMoving);
					if(!_dictTmpBubbles.ContainsKey(pair.Key))
					{
						_dictTmpBubbles.Add(pair.Key, pair.Value);
					}
					else
					{
						_dictTmpBubbles[pair.Key] = pair.Value;
					}
				}
			}
		}
		listOfAvatars.Clear();
	}

	/// <summary>
	/// Returns the shift that moves src out of overlap with the placed rects. A moving src gets no
	/// shift, and moving rects are not treated as obstacles. For each overlapping rect it prefers
	/// the side where src's center already lies, tries the other side if the first would hit any
	/// placed rect, and shifts src up when both would. A later overlapping rect overwrites the axis
	/// value an earlier one set.
	/// </summary>
	private Vector2 FindOffset(string k, Rect src, bool srcIsMoving)
	{
		Vector2 offset = Vector2.zero;
		if(!srcIsMoving)
		{
			foreach(var pair in _dictTmpBubbles)
			{
				if(pair.Key != k && !pair.Value.IsMoving)
				{
					Rect r = new Rect(pair.Value.Box.x + pair.Value.Offset.x, pair.Value.Box.y + pair.Value.Offset.y, pair.Value.Box.width, pair.Value.Box.height);
					if (UIUtilities.AreRectColliding(src, r))
					{
						float smallestOffsetToLeft = 0, smallestOffsetToRight = 0, smallestOffsetToUp = 0;
						float totalWidth = r.width / 2 + src.width / 2;
						float totalHeight = r.height / 2 + src.height / 2;
						float centerXSrc = (src.xMin + src.xMax) / 2;
						float centerYSrc = (src.yMin + src.yMax) / 2;
						float centerXR = (r.xMin + r.xMax) / 2;
						float centerYR = (r.yMin + r.yMax) / 2;
						
						// Overlap depth on each axis is the sum of the half sizes minus the
						// distance between centers. Example: src at x 0 and r at x 50, both 100
						// wide, have centers 50 and 100, so offsetX = 100 - 50 = 50.
						float offsetX = totalWidth - Mathf.Abs(centerXSrc - centerXR);
						float offsetY = totalHeight - Mathf.Abs(centerYSrc - centerYR);
						//determine collision first on the X Axis
						if(centerXSrc < centerXR)
						{
							// With src left of r, the depth becomes negative. In the example, left
							// is -51, which puts src at -51..49, just clear of r's left edge at
							// 50. Right is -50 + 100 + 100 + 1 = 151, just past r's right edge at
							// 150.
							offsetX *= -1;
							smallestOffsetToLeft = (offsetX - 1);
							smallestOffsetToRight = offsetX + src.width + r.width + 1;
							//find the offset to use
						}
						else
						{
							//find the offset to use
							smallestOffsetToRight = offsetX + 1;
							// Mirror of the left case: the right candidate is the depth plus one,
							// and the left candidate subtracts both widths so src ends one unit
							// left of r.
							smallestOffsetToLeft = offsetX - src.width - r.width - 1;
						}
						// The vertical candidate is always a negative y shift. When src's center
						// has the smaller y, it is minus the depth minus one. Otherwise it also
						// subtracts both heights: src at y 20 and r at y 0, both 40 tall, give
						// depth 20 and 20 - 40 - 40 - 1 = -61, which moves src to -41..-1.
						if(centerYSrc < centerYR)
						{
							offsetY *= -1;
							smallestOffsetToUp = offsetY - 1;
						}
						else
						{
							
							smallestOffsetToUp = offsetY - src.height - r.height - 1;
						}
						
						// Trial rects for the two horizontal candidates, checked against every
						// placed rect, r included.
						Rect newRectL = src;
						newRectL.x += smallestOffsetToLeft;
						Rect newRectR = src;
						newRectR.x += smallestOffsetToRight;
						
						if(centerXSrc < centerXR)
						{
							if(AreOffsetRectsColliding(newRectL))
							{ 
								if(AreOffsetRectsColliding(newRectR))
								{
									offset.y = smallestOffsetToUp;
								}
								else
								{
									offset.x = smallestOffsetToRight;
								}
							}
							else
							{
								offset.x = smallestOffsetToLeft;
							}
						}
						else
						{
							if(AreOffsetRectsColliding(newRectR))
							{
								if(AreOffsetRectsColliding(newRectL))
								{
									offset.y = smallestOffsetToUp;
								}
								else
								{
									offset.x = smallestOffsetToLeft;
								}
							}
							else
							{
								offset.x = smallestOffsetToRight;
							}
						}
					}
				}
			}
		}
		return offset;
	}

	/// <summary>
	/// True when src overlaps any rect placed in the current pass, taking their offsets into
	/// account.
	/// </summary>
	private bool AreOffsetRectsColliding(Rect src)
	{
		bool aIsColliding = false;
		foreach(var pair in _dictTmpBubbles)
		{
			Rect r = new Rect(pair.Value.Box.x + pair.Value.Offset.x, pair.Value.Box.y + pair.Value.Offset.y, pair.Value.Box.width, pair.Value.Box.height);
			if(UIUtilities.AreRectColliding(src, r))
			{
				return true;
			}
		}
		return aIsColliding;
	}
}

/// <summary>
/// Owns the active Bubble list and drives the per-frame layout; Update has to run each frame for
/// bubbles to follow their avatars and be trimmed.
/// </summary>
public class BubbleManager
{
	/// <summary>
	/// Seconds between refreshes of the moving flags.
	/// </summary>
	private const float UPDATE_MOVING_TIME = 0.1f;
	private float _lastMovingUpdate;
	private bool _allowMultipleBubble;
	private bool _snapBubblePosition;
	private Vector3 _cameraLastRealWorldPos = Vector3.zero;
	private BubbleCollisionHandler _bubbleCollisionHandler = new BubbleCollisionHandler();
	private List<Bubble> _activeBubbleList = new List<Bubble>();
	
	/// <summary>
	/// Screen-space size and world offset of the obstacle rect kept over the local player's avatar,
	/// so other bubbles do not cover it.
	/// </summary>
	private Vector2 MAIN_MONKEY_COL_SIZE = new Vector2(50, 90);
	private Vector3 MAIN_MONKEY_COL_OFFSET = new Vector3(0, -0.5f, 0);

	public List<Bubble> ActiveBubbleList
	{
		get{return _activeBubbleList;}
	}

	public BubbleManager()
	{
	}

	/// <summary>
	/// Finds the player whose name matches slaveName, ignoring case, then either refreshes that
	/// avatar's existing bubble or creates a new one. Nothing happens when bubbles are hidden, when
	/// the channel is listed as bubble-less, or when no avatar matches (charID stays -1).
	/// </summary>
	public void InstanciateBubble(string slaveName, string text, CannedChatChannel channelID)
	{
		if(CanBeDisplayed() && !GameFlow.ChatManager.NoChatBubbleChannel.Contains(channelID))
		{			
			int charID = -1;
			
			foreach (KeyValuePair<int, CharacterLightData> kvp in GameFlow.RoomManager.Players) {
				if (string.Compare(kvp.Value.Name, slaveName, true) == 0) {
					charID = kvp.Key;
					break;
				}
			}
			
			if (GameFlow.RoomManager.Avatars.ContainsKey(charID))
			{
				SlaveController slaveCtrl = GameFlow.RoomManager.Avatars[charID].GetComponent<SlaveController>();
				CustomAvatarController customAvatarCtrl = slaveCtrl.GetVisual().GetComponent<CustomAvatarController>();		
				bool isMain = GameFlow.Slave == slaveCtrl.gameObject ? true : false;
								
				// With multiple bubbles off, a new line from an avatar that already has a bubble
				// replaces that bubble's text.
				int chatBubbleIdx = -1;
				if(!_allowMultipleBubble)
				{
					for(int i = 0; i < _activeBubbleList.Count; ++i)
					{
						if(_activeBubbleList[i].MonkeyCustomAvatarController == customAvatarCtrl)
						{
							chatBubbleIdx = i;
							break;
						}
					}
				}
				// Drops everything through the first ": ". When the text has none, IndexOf gives
				// -1, so only the first character is removed.
				text = text.Remove(0, text.IndexOf(": ")+2);
				if(chatBubbleIdx == -1)
				{
					GameObject chatBubble = (GameObject)MonoBehaviour.Instantiate(GameFlow.ChatManager.BubbleChat2D);
					// The name is the collision key, and Add ignores duplicate keys; the time
					// suffix keeps keys distinct when one avatar may have several bubbles.
					chatBubble.name = "ChatBubble_" + customAvatarCtrl.name + (_allowMultipleBubble ? Time.time.ToString() : string.Empty);
					chatBubble.transform.parent = GameFlow.HUDWindow.MainWindow.transform;
					GameFlow.HUDWindow.MainWindow.SendMessage("UpdateChilds", null, SendMessageOptions.DontRequireReceiver);
					Bubble bubbleCpnt = chatBubble.GetComponent<Bubble>();
					_activeBubbleList.Add(bubbleCpnt);
					bubbleCpnt.Init(customAvatarCtrl, text, channelID, isMain);
				}
				else
				{
					_activeBubbleList[chatBubbleIdx].SetText(text);
				}
			}
		}
	}

	/// <summary>
	/// The collision entry is removed first because its key is the name of the GameObject about to
	/// be destroyed.
	/// </summary>
	public void DestroyBubble(Bubble bubble)
	{
		if (_activeBubbleList.Contains(bubble))
		{
			_bubbleCollisionHandler.Remove(bubble.name);
			MonoBehaviour.DestroyImmediate(bubble.gameObject);
			_activeBubbleList.Remove(bubble);
		}
	}

	public void SetBubbleScale(Bubble bubble, Vector2 scale)
	{
		if (_activeBubbleList.Contains(bubble))
		{
			_bubbleCollisionHandler.SetBubbleScale(bubble.name, scale);
		}
	}
	
	/// <summary>
	/// Order matters: targets are registered first, CheckBubbleAmount may then drop one bubble and
	/// its entry, and only then are overlaps resolved and bubbles moved. When bubbles cannot be
	/// shown, all are destroyed, walking backwards because DestroyBubble shrinks the list.
	/// </summary>
	public void Update()
	{
		if(CanBeDisplayed())
		{
			CalculateBubbleOptimalPosition();
			CheckBubbleAmount();
			CalculateFinalBubblePosition();
		}
		else
		{
			for (int i = _activeBubbleList.Count - 1; i >= 0; --i)
			{
				DestroyBubble(_activeBubbleList[i]);
			}
		}
	}

	/// <summary>
	/// Bubbles are hidden while the own character plays an emote, during a tutorial, during an NPC
	/// interaction, or while the companion dialog is open.
	/// </summary>
	private bool CanBeDisplayed()
	{
		CharacterData selfCharacterData = GameGlobals.CharacterInfos.PlayerInfos.Character;
		return !selfCharacterData.IsInteractionActive(CharacterLightData.InteractionStatus.EMOTE) && !TutorialData.IsTutorialInProgress() && !GameFlow.HUDWindow.IsInNpcInteraction && !GameFlow.HUDWindow.IsMenuOpen(GameFlow.HUDWindow.CompanionDialog);
	}

	private void CalculateBubbleOptimalPosition()
	{
		// True at most once per UPDATE_MOVING_TIME.
		bool updateMoving = _lastMovingUpdate + UPDATE_MOVING_TIME <= Time.time;
		for(int i = 0; i < _activeBubbleList.Count; ++i)
		{
			Vector3 monkeyPosition = _activeBubbleList[i].MonkeyCustomAvatarController.transform.position;
			
			_activeBubbleList[i].AnimOffsetValue = Vector3.zero;
			// The first playing animation in AnimOffsetList raises the anchor point;
			// AnimOffsetValue is kept for drawing the triangle.
			for(int j = 0; j < _activeBubbleList[i].AnimOffsetList.Count; ++j)
			{
				if(_activeBubbleList[i].MonkeyCustomAvatarController.gameObject.animation.IsPlaying(_activeBubbleList[i].AnimOffsetList[j].AnimationName))
				{
					_activeBubbleList[i].AnimOffsetValue = _activeBubbleList[i].AnimOffsetList[j].Offset;
					monkeyPosition += _activeBubbleList[i].AnimOffsetList[j].Offset;
					break;
				}
			}

			_activeBubbleList[i].DestinationPosition = UIUtilities.CalculateScreenPosition(monkeyPosition, _activeBubbleList[i].ContainerOffset);
			// Shifts the top-left corner so the bubble sits horizontally centered over the anchor,
			// with its bottom edge on it.
			_activeBubbleList[i].DestinationPosition.x -= _activeBubbleList[i].MainContainer.GetScale().x / 2;
			_activeBubbleList[i].DestinationPosition.y -= _activeBubbleList[i].MainContainer.GetScale().y;
			//keep the bubble on screen for incoming public message
			if(_activeBubbleList[i].ChannelID == CannedChatChannel.PUBLIC && _activeBubbleList[i].IsOnScreen(true) == false)
			{
				// Keeps the whole bubble inside the 800x600 layout space; a 200-wide bubble gets x
				// in [0, 600].
				_activeBubbleList[i].DestinationPosition.x = Mathf.Clamp(_activeBubbleList[i].DestinationPosition.x, 0, (800 - _activeBubbleList[i].MainContainer.GetScale().x));
				_activeBubbleList[i].DestinationPosition.y = Mathf.Clamp(_activeBubbleList[i].DestinationPosition.y, 0, (600 - _activeBubbleList[i].MainContainer.GetScale().y));
			}
			if(!_bubbleCollisionHandler.ContainsBubble(_activeBubbleList[i].name))
			{
				_bubbleCollisionHandler.Add(_activeBubbleList[i].name, _activeBubbleList[i].GetRect(), _activeBubbleList[i].IsMainPlayer);
			}
			_bubbleCollisionHandler.SetTargetPosition(_activeBubbleList[i].name, _activeBubbleList[i].DestinationPosition);
			
			// All bubbles refresh their flag in the same frame; the timer resets after the loop.
			if(updateMoving)
			{
				// A bubble counts as moving when any axis changed by more than 0.001 since the
				// previous frame; moving rects skip overlap resolution.
				_bubbleCollisionHandler.SetIsMoving(_activeBubbleList[i].name, Mathf.Abs(monkeyPosition.x - _activeBubbleList[i].LastMonkeyPosition.x) > 0.001f ||
				                                    Mathf.Abs(monkeyPosition.y - _activeBubbleList[i].LastMonkeyPosition.y) > 0.001f ||
				                                    Mathf.Abs(monkeyPosition.z - _activeBubbleList[i].LastMonkeyPosition.z) > 0.001f);
			}
			_activeBubbleList[i].LastMonkeyPosition = monkeyPosition;
		}
		if(updateMoving)
		{
			_lastMovingUpdate = Time.time;
		}
		
		if (GameFlow.Slave != null)
		{
			SlaveController thisSC = GameFlow.Slave.GetComponent<SlaveController>();
			if (thisSC != null && thisSC.GetVisual() != null)
			{		
				Vector3 monkeyPosition = UIUtilities.CalculateScreenPosition(thisSC.GetVisual().transform.position, MAIN_MONKEY_COL_OFFSET);
				// A 50x90 rect, horizontally centered on the player's screen point, with its
				// bottom edge at that point.
				Rect r = new Rect(monkeyPosition.x - MAIN_MONKEY_COL_SIZE.x / 2, monkeyPosition.y - MAIN_MONKEY_COL_SIZE.y, MAIN_MONKEY_COL_SIZE.x, MAIN_MONKEY_COL_SIZE.y);
				CreateFakeBubble(r, "MainPlayerCollision");
			}
		}
		
		// Removed every frame so the label's obstacle exists only while the label is displayed.
		_bubbleCollisionHandler.Remove("CompassCollision");
		if(GameFlow.HUDWindow.ObjectiveTracker.MeterLabel.GetDisplay())
		{
			Rect r = new Rect(GameFlow.HUDWindow.ObjectiveTracker.MeterLabel.GetPosition().x,
							  GameFlow.HUDWindow.ObjectiveTracker.MeterLabel.GetPosition().y,
			                  GameFlow.HUDWindow.ObjectiveTracker.MeterLabel.GetScale().x,
			                  GameFlow.HUDWindow.ObjectiveTracker.MeterLabel.GetScale().y);

			CreateFakeBubble(r, "CompassCollision");
		}
		
		if(GameFlow.CameraManager != null && GameFlow.CameraManager.GetFollowCam() != null && GameFlow.CameraManager.GetFollowCam().gameObject != null && GameFlow.CameraManager.GetActiveCameraInfo() != null)
		{				
			Vector3 realWorldPos = new Vector3(
				GameFlow.CameraManager.GetFollowCam().gameObject.transform.position.x,
				GameFlow.CameraManager.GetFollowCam().gameObject.transform.position.y,
				GameFlow.CameraManager.GetFollowCam().gameObject.transform.position.z +
				GameFlow.CameraManager.GetActiveCameraInfo().Settings.Distance);

			// Screen-space movement of the followed camera point since the last frame, with both
			// positions projected by the current camera.
			Vector3 cameraPos = UIUtilities.CalculateScreenPosition(realWorldPos, Vector3.zero);
			Vector3 lastCameraPos = UIUtilities.CalculateScreenPosition(_cameraLastRealWorldPos, Vector3.zero);
			
			Vector3 offset = cameraPos - lastCameraPos;
			_cameraLastRealWorldPos = realWorldPos;
			
			for(int i = 0; i < _activeBubbleList.Count; ++i)
			{
				if(!_activeBubbleList[i].IsMainPlayer)
				{
					//apply the camera offset to the bubble position so it doesn't move using bubble position
					_activeBubbleList[i].MainContainer.SetPosition(_activeBubbleList[i].MainContainer.GetPosition().x - offset.x,
					                                               _activeBubbleList[i].MainContainer.GetPosition().y - offset.y);
				}
			}
		}
	}

	/// <summary>
	/// Registers a fixed obstacle. Remove comes first because Add ignores existing keys. The avatar
	/// flag keeps the rect from being shifted, and the false moving flag makes other rects avoid
	/// it.
	/// </summary>
	private void CreateFakeBubble(Rect rect, string name)
	{
		_bubbleCollisionHandler.Remove(name);
		_bubbleCollisionHandler.Add(name, rect, true);
		_bubbleCollisionHandler.SetTargetPosition(name, new Vector2(rect.x, rect.y));
		_bubbleCollisionHandler.SetIsMoving(name, false);
	}

	/// <summary>
	/// Destroys at most one bubble per frame when the count exceeds MaxAmountOfChatBubble, choosing
	/// the lowest score. Example with a maximum of 3 and channels PUBLIC, other, other, PRIVATE:
	/// the scores are 3, 1, 2, 6, so index 1 goes. Among bubbles on equal channels, the one added
	/// earliest is removed first.
	/// </summary>
	private void CheckBubbleAmount()
	{
		if(_activeBubbleList.Count > GameFlow.ChatManager.MaxAmountOfChatBubble)
		{
			int score = int.MaxValue;
			int index = 0;
			for(int i = 0; i < _activeBubbleList.Count; ++i)
			{
				int newScore = 0; 
				//set a super high score for priority channels
				newScore += _activeBubbleList[i].ChannelID == CannedChatChannel.PRIVATE || _activeBubbleList[i].ChannelID == CannedChatChannel.PUBLIC ? GameFlow.ChatManager.MaxAmountOfChatBubble : 0;
				//this will set the highest score to the oldest bubbles as list are sorted from oldest to more recent
				newScore += i;
				
				if(newScore < score)
				{
					score = newScore;
					index = i;
				}
			}
			DestroyBubble(_activeBubbleList[index]);
		}
	}

	/// <summary>
	/// Resolved positions replace DestinationPosition. A bubble's first placement, or any frame
	/// with _snapBubblePosition set, jumps straight there. Otherwise CriticallyDampedSpring gets
	/// the buffer, the main or other stiffness, the container's current position, the destination
	/// with z set to 0, and the frame time. The buffer's x and y then become the container
	/// position.
	/// </summary>
	private void CalculateFinalBubblePosition()
	{
		_bubbleCollisionHandler.HandleCollision();
		
		for(int i = 0; i < _activeBubbleList.Count; ++i)
		{
			_activeBubbleList[i].DestinationPosition = _bubbleCollisionHandler.GetPosition(_activeBubbleList[i].name);
			
			vector3 CurrentPositionSpring = new vector3(0,0,0);
			if(!_activeBubbleList[i].FirstPositionSet || _snapBubblePosition)
			{
				CurrentPositionSpring.x = _activeBubbleList[i].DestinationPosition.x;
				CurrentPositionSpring.y = _activeBubbleList[i].DestinationPosition.y;
				CurrentPositionSpring.z = _activeBubbleList[i].DestinationPosition.z;
				_activeBubbleList[i].FirstPositionSet = true;
			}
			else
			{
				Vector3 springStiffness = _activeBubbleList[i].IsMainPlayer ? _activeBubbleList[i].MainMonkeySpringStiffness : _activeBubbleList[i].OtherMonkeySpringStiffness;
				AvatarPositionInterpolator.CriticallyDampedSpring(CurrentPositionSpring, new vector3(springStiffness.x, springStiffness.y, springStiffness.z), new vector3(_activeBubbleList[i].MainContainer.GetPosition().x, _activeBubbleList[i].MainContainer.GetPosition().y, 0), new vector3(_activeBubbleList[i].DestinationPosition.x, _activeBubbleList[i].DestinationPosition.y, 0), Time.deltaTime);
			}
			
			_activeBubbleList[i].MainContainer.SetPosition(CurrentPositionSpring.x, CurrentPositionSpring.y);
		}
	}
}
