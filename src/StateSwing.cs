/*
 * Attaches the avatar to a swinging object and makes it follow that object. The trigger callbacks
 * choose a candidate SwingController, and ToSwing_Trans reports whether the state may be entered.
 * In turns off gravity and air flow, sends a sync event with the attach position and works out how
 * fast to blend in. LateExecute then moves the avatar from where it was toward the moving attach
 * point, and takes the "swing" animation time from the swinging object's own animation. Out
 * records the swing as _lastSwing with a timestamp, so the trigger code ignores that same swing
 * for 0.5 seconds.
 */
using UnityEngine;
using System;
using A2m.Server;

[RequireComponent(typeof(StateMachine))]
[AddComponentMenu("Characters/States/Core/Swing")]
public class StateSwing : State
{	
	public string AnimationSwing;

	AvatarController _avatarController;
	InputController _inputController;
	AnimationController _animationController;
	
	SwingController _currentSwing;
	SwingController _activeSwing;
	/// <summary>
	/// Most recently left swing; it drives the re-grab cooldown and the jump block in
	/// ToSwing_Trans, and is cleared when its trigger is exited.
	/// </summary>
	SwingController _lastSwing;
	
	/// <summary>
	/// Blend factor from 0 to 1 between _fromAttachPos and the attach point; _interpSpeed is how
	/// much it grows per second.
	/// </summary>
	float _interp;
	float _interpSpeed;
	/// <summary>
	/// Time spent moving against DirSign; the sign only flips after more than 0.25 s of such
	/// frames.
	/// </summary>
	float _dirSignShiftDelay;	
	Vector3 _fromAttachPos;	
	float _cooldownTime = 0f;

	/// <summary>
	/// Set from ForceDirectionX on entry, then to the sign of horizontal movement once a flip has
	/// lasted long enough.
	/// </summary>
	[System.NonSerialized]
	public float DirSign 							= 1.0f;
	
	[System.NonSerialized]
	public float SwingJumpHorizontalVelocity 		= 8.0f;
	
	public void Start()
	{
		_avatarController 	= GetComponent<AvatarController>();
		_inputController 	= GetComponent<InputController>();						
		_animationController= GetComponent<AnimationController>();
		_currentSwing		= null;
		_activeSwing		= null;
		_lastSwing			= null;
		
		AddAnims();
	}

	public override void In()
	{		
		_avatarController.AvatarPhys.IsGravityEnabled = false;
		_avatarController.AvatarPhys.IsAirFlowEnabled = false;
        _avatarController.AvatarPhys.StopVelocity();
				
		// Requires _currentSwing to be set, which ToSwing_Trans checks before the state machine
		// enters this state.
		Vector3 attachPos = _currentSwing.GetBone(_currentSwing.AttachBoneIndex).position;			
		PhysicBasic_SyncEvent myEvent  = new PhysicBasic_SyncEvent(GameFlow.Slave.name, Clock.time, false, attachPos.x, attachPos.y, attachPos.z, 0.0f, 0.0f, 0.0f, true);
		_avatarController.GetComponent<AvatarSyncEventGenerator>().AddSyncEvent(myEvent);
		
		GameFlow.CameraManager.GetFollowCam().SetCamSetting(FollowCamDefines.FollowCamModes.Focused, FollowCamDefines.FollowCamPriority.Lowest, transform, 0.5f, this);

		_dirSignShiftDelay = 0.0f;
		DirSign = _avatarController.ForceDirectionX;
		_activeSwing = _currentSwing;
		
		
		_animationController.CrossFade("swing", 0.15f);
		// Speed 0 because LateExecute sets the clip time by hand every frame.
		_animationController.SetSpeed("swing", 0.0f);
		
		_fromAttachPos = transform.position;
		_interp = 0.0f;
		// Farther targets blend more slowly: a dist of 1.5 gives distFactor 0.5 and speed 0.5*1 +
		// 0.5*5 = 3, so about 0.33 s; a dist of 3 or more gives speed 1 (1 s), and a dist of 0
		// gives speed 5 (0.2 s).
		float dist = Mathf.Abs(_currentSwing.GetBone(_currentSwing.AttachBoneIndex).position.y + _currentSwing.AttachOffset.y - transform.position.y);
		float distFactor = dist/3.0f;
		distFactor = Mathf.Clamp(distFactor,0,1f);
		_interpSpeed = distFactor * 1.0f + (1-distFactor) * 5.0f;
	}
					
	public override void LateExecute()
	{
		Vector3 prevPos = new Vector3();
		prevPos = transform.position;
		
		// Velocity is cleared every frame so physics does not fight the position that is set
		// directly below.
		_avatarController.AvatarPhys.StopVelocity();
				
		if (_interp < 1.0f)
		{
			_interp += _interpSpeed * Time.deltaTime;
			if (_interp > 1.0f)
			{
				_interp = 1.0f;
			}
		}
				
		Vector3 attachPos = _activeSwing.GetBone(_activeSwing.AttachBoneIndex).position;
		attachPos += _activeSwing.AttachOffset;		
		// The start point is fixed but the attach point moves, so the blend chases the swing and
		// tracks it exactly once _interp reaches 1.
		Vector3 pos = _interp * attachPos + (1.0f-_interp) * _fromAttachPos;
		transform.position = pos;
		
		// Moves under 0.01 are ignored; the delay is only added on frames whose direction
		// disagrees with DirSign.
		if (Mathf.Abs(pos.x - prevPos.x) > 0.01f)
		{
			float dirSign = Mathf.Sign(pos.x - prevPos.x);
			if (dirSign != DirSign)
			{
				_dirSignShiftDelay += Time.deltaTime;
				if (_dirSignShiftDelay > 0.25f)
				{
					_dirSignShiftDelay = 0.0f;
					DirSign = dirSign;
				}
			}
		}
		
		Animation anim = _activeSwing.animation;
		string animName = anim.clip.name;
		float animTime = anim[animName].time;
		float animLength = anim[animName].length;
		// Facing left shifts playback by half a cycle, for example time 0.3 of a 2 s clip becomes
		// 1.3.
		if (_avatarController.ForceDirectionX < 0.0f)
		{
			animTime += 0.5f*animLength;
		}
		_animationController.SetTime("swing", animTime);

		SwingToJump_Trans();
	}
	
	public override void Out()
	{
		GameFlow.CameraManager.RemoveFollowCamInfo(this);
		
		// Keeping the swing and the time lets OnTriggerStay refuse the same swing for 0.5 s after
		// leaving it.
		_lastSwing 	= _currentSwing;
		_currentSwing = null;
		_activeSwing = null;	
		_cooldownTime = Time.time;

		_avatarController.AvatarPhys.IsGravityEnabled = true;
		_avatarController.AvatarPhys.IsAirFlowEnabled = true;
		
		if(audio != null)
		{
			if(audio.isPlaying)
			{
				audio.loop = false;
				audio.Stop();
			}
		}
	}

	void SwingToJump_Trans()
	{
		if (_inputController.HasBeenPressed("Jump"))
		{
			GetSM().ChangeState(typeof(StateJump));
		}
	}

	void SwingToFall_Trans()
	{
		if (_currentSwing == null)
		{
			GetSM().ChangeState(typeof(StateFall));	
		}
	}
	
	public bool ToSwing_Trans()
	{		
		// While still jumping off the swing it just left, re-entering that same swing is refused
		// until the trigger exit clears _lastSwing.
		if (_lastSwing && _lastSwing == _currentSwing) 
		{
			if(GetSM().GetCurrentState().GetType() == typeof(StateJump))
			{
				return false;
			}
		}
		
		return _currentSwing != null;
	}

	/// <summary>
	/// Tests both the feet position and the head position (feet plus the controller height) against
	/// the swing's line bounds.
	/// </summary>
	bool FindNearestTransform(SwingController swingController)
	{
		CharacterController charController = GetComponent<CharacterController>();
		Vector3 pos1 = transform.position;
		Vector3 pos2 = transform.position;
		pos2.y += charController.height;
		
		if (swingController.IsInSwingLineBounds(pos1) || swingController.IsInSwingLineBounds(pos2))
		{
			return true;
		}

		return false;
	}

	void OnTriggerStay(Collider hit)
	{
		SwingController swingControllerFound = hit.GetComponent<SwingController>();
		// A new swing is only picked while none is held.
		if (swingControllerFound != null && _currentSwing == null)
		{
			if (swingControllerFound == _lastSwing && Time.time - _cooldownTime < 0.5f) 
			{
				return;
			}
			
			if (FindNearestTransform(swingControllerFound))
			{
				string tag = swingControllerFound.gameObject.tag;
				// Swings tagged "Slave" count only while their object plays the "swinger"
				// animation; swings with other tags are taken as soon as they are in bounds.
				if(tag == "Slave")
				{
					GameObject compound = swingControllerFound.gameObject;
					if(compound.animation.IsPlaying("swinger"))
					{
						GameFlow.Log("_currentSwing 1" + swingControllerFound.name);
						_currentSwing = swingControllerFound;
					}
				}
				else
				{
					GameFlow.Log("_currentSwing 2" + swingControllerFound.name);
					_currentSwing = swingControllerFound;
				}
			}
		}
	}
		
	void OnTriggerExit(Collider hit)
	{
		SwingController swingController = hit.GetComponent<SwingController>();
		
		// Any trigger exit clears the candidate, even one from a collider without a
		// SwingController.
		_currentSwing = null;
		
		if (swingController && swingController == _lastSwing) 
		{
			_lastSwing = null;
			GameFlow.Log("OnTriggerExit" + swingController.name);
		}
		
	}
		
	/// <summary>
	/// Non-null only between In and Out.
	/// </summary>
	public SwingController GetCurrentSwingController()
	{
		return _activeSwing;
	}
	
	void AddAnims()
	{
		_animationController.AddAnim(AnimationSwing, "swing", WrapMode.Loop);
	}	
}
