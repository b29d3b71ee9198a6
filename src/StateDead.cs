/*
 * Runs a character's death sequence in three phases: dying, dead and waiting for revive, each with
 * its own animation and effect events. In disables collisions, switches the camera and music and
 * starts the dying phase. Execute moves to dead once the dying clip stops, unless
 * WaitingReviveAnswer has already moved it on. Out undoes the entry changes and stops the effects.
 * Entering a trigger whose name contains "Deathplane" selects the death-plane clip and suppresses
 * the later phase animations.
 */
using UnityEngine;

[RequireComponent(typeof(StateMachine))]
[AddComponentMenu("Characters/States/Core/Dead")]
public class StateDead : State
{
	public enum DeadState
	{
		IsDying,
		Dead,
		WaintingRevive
	}
	
	public string AnimationIsDying;
	public string AnimationDead;
	public string AnimationWaitingRevive;
	public string AnimationDyingDeathPlane;
	
	public string[] IsDyingFX;
	public string DeathFX;
	AnimationController _animationController;
	AvatarSyncEventGenerator _avatarSyncEventGenerator;
	PlayerController _playerController;
	
	DeadState _currentState = DeadState.WaintingRevive;
	bool _deathPlane = false;
	bool _dyingFXActivated = false;
	
	void Awake()
	{
	}
		
	public void Start()
	{
		_animationController = GetComponent<AnimationController>();
		_avatarSyncEventGenerator = GetComponent<AvatarSyncEventGenerator>();
		_playerController = GetComponent<PlayerController>();
		AddAnims();
	}
	
	/// <summary>
	/// Acts only on a real change of phase, so the per-frame call from Execute plays the dead
	/// animation and sends DeathFX once. While _deathPlane is set, dying plays the death-plane clip
	/// without the dying effects, and the dead and waiting phases play nothing.
	/// </summary>
	public void ChangeState(DeadState state)
	{
		if (_currentState != state)
		{
			_currentState = state;
			if (_currentState == DeadState.IsDying && AnimationIsDying != null)
			{
				if (_deathPlane && AnimationDyingDeathPlane != null)
				{
					_animationController.CrossFade("dieDeathPlane", 0.1f);
				}
				else
				{
					_animationController.CrossFade("isDying", 0.1f);
					ActivateDyingFX(true);
				}
			}
			else if (_currentState == DeadState.Dead && AnimationDead != null && !_deathPlane)
			{
				_animationController.CrossFade("genericDeath", 0.1f);
				ActivateDyingFX(false);
				_avatarSyncEventGenerator.GenerateFXEvent(DeathFX, transform.position.x, transform.position.y, true);
			}
			else if (_currentState == DeadState.WaintingRevive && AnimationWaitingRevive != null && !_deathPlane)
			{
				_animationController.CrossFade("waitingRevive", 0.1f);
			}
		}
	}
	
	/// <summary>
	/// Sends one event per entry in IsDyingFX, and only when the requested state differs from the
	/// current one, so repeated stop requests send nothing.
	/// </summary>
	private void ActivateDyingFX(bool activate)
	{
		if (_dyingFXActivated != activate) 
		{
			_dyingFXActivated = activate;
			foreach (var it in IsDyingFX)
			{
				_avatarSyncEventGenerator.GenerateFXEvent(it, transform.position.x, transform.position.y, _dyingFXActivated);
			}
		}
	}
	
	public override void In()
	{
		_playerController.Enable2DPhysicCollision = false;
		_playerController.EnableTriggerCollision = false;
		
		// Override the current follow cam Info
		if (GameFlow.CameraManager != null)
		{
			GameFlow.CameraManager.GetFollowCam().SetCamSetting(
				FollowCamDefines.FollowCamModes.Death, 
				FollowCamDefines.FollowCamPriority.Lowest, 
				transform, 0.5f, 
				this);
		}
		
		if (GameFlow.MusicController != null)
		{
			GameFlow.MusicController.PlayBattleEndMusic(false, MusicDefines.MusicPlayMode.ClampForever, MusicDefines.PlayingPriority.High);
		}
		ChangeState(DeadState.IsDying);
	}
	
	public override void Execute()
	{
		// The waiting phase is left alone so the dead animation does not replace it.
		if ((!_animationController.IsPlaying("isDying")) && (_currentState != DeadState.WaintingRevive))
			ChangeState(DeadState.Dead);
	}
	
	public override void Out()
	{
		// Play Level Music Again
		if (GameFlow.MusicController != null)
		{
			GameFlow.MusicController.StopMusic(MusicDefines.MusicChannelType.Event);
		}
		
		_playerController.Enable2DPhysicCollision = true;
		_playerController.EnableTriggerCollision = true;
		
		// The camera setting was registered in In with this state as its owner and is removed by
		// the same key here.
		if (GameFlow.CameraManager)
			GameFlow.CameraManager.RemoveFollowCamInfo(this);
		ActivateDyingFX(false);
		_avatarSyncEventGenerator.GenerateFXEvent(DeathFX, transform.position.x, transform.position.y, false);
		// Cleared so that a later death without the plane uses the normal clips.
		_deathPlane = false;
	}
	
	public void WaitingReviveAnswer()
	{
		ChangeState(DeadState.WaintingRevive);
	}
	
	void OnTriggerEnter(Collider hit)
	{
		if (hit.name.Contains("Deathplane"))
		{
			_deathPlane = true;
		}
	}
	
	void AddAnims()
	{
		_animationController.AddAnim(AnimationDead, "genericDeath", WrapMode.Loop);
		_animationController.AddAnim(AnimationWaitingRevive, "waitingRevive", WrapMode.Loop);
		_animationController.AddAnim(AnimationIsDying, "isDying", WrapMode.Once);
		_animationController.AddAnim(AnimationDyingDeathPlane, "dieDeathPlane", WrapMode.Once);
	}
	
}
