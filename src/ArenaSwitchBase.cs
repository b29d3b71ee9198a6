/*
 * Finds up to four arena switch controllers once the local player exists, and keeps as many of
 * them enabled as there are party members in the room. Switches are shown by playing the
 * "HideSwitch" clip backward and hidden by playing it forward. Start subscribes to
 * GameFlow.PlayerInstantiated, and the first true notification builds the switch list. After that,
 * Update resyncs the switches whenever the room count changes. PlayArenaDefeatedIn sets
 * _animationSequence, which pauses those resyncs until PlayArenaDefeatedSequence clears it.
 * Activation, race start and success freeze interaction on every switch.
 */
using System.Collections.Generic;
using UnityEngine;
using A2m.Server;

[AddComponentMenu("GameObjects/Trigger/ArenaSwitchBase")]
public class ArenaSwitchBase : TriggerReceiver
{
	[MQ]
	public string	SwitchesActivatorsID1;

	[MQ]
	public string	SwitchesActivatorsID2;

	[MQ]
	public string	SwitchesActivatorsID3;

	[MQ]
	public string	SwitchesActivatorsID4;

	
	/// <summary>
	/// Holds switches in ID order 1 to 4, skipping IDs that resolve to nothing or lack a
	/// controller. The list index decides which switches UpdateSwitch enables first.
	/// </summary>
	private List<TriggerCoopArenaSwitchController>	_activators = new List<TriggerCoopArenaSwitchController>();
	/// <summary>
	/// Holds the PartyMembersInRoom value last applied by UpdateSwitch. Update compares against it
	/// to detect a change.
	/// </summary>
	private int										_currentPlayerCount = 0;

	/// <summary>
	/// True from PlayArenaDefeatedIn until PlayArenaDefeatedSequence. While set, Update does not
	/// show or hide switches in the middle of the defeat animations.
	/// </summary>
	private bool									_animationSequence = false;

	public override void	Awake()
	{
		base.Awake();
	}
	
	public override void	Start() 
	{
	    base.Start();
		GameFlow.PlayerInstantiated += PlayerInstantiated;
	}

	private void PlayerInstantiated(bool isIntantiated)
	{
		if (isIntantiated)
		{
			// Unsubscribes on the first true notification so the list is built only once. A false
			// notification keeps the subscription.
			GameFlow.PlayerInstantiated -= PlayerInstantiated;
			// Null lookups are skipped below, so indexes close up. For example, if only IDs 1, 2
			// and 4 resolve, the switch from ID 4 ends up at index 2.
			GameObject[] switchesActivators = new GameObject[] {
										GameFlow.GetSceneObject(SwitchesActivatorsID1), 
										GameFlow.GetSceneObject(SwitchesActivatorsID2), 
										GameFlow.GetSceneObject(SwitchesActivatorsID3),
										GameFlow.GetSceneObject(SwitchesActivatorsID4)
									};
			for (int i = 0; i < switchesActivators.Length; ++i)
			{
				if (switchesActivators[i] != null)
				{
					TriggerCoopArenaSwitchController	switchController = switchesActivators[i].GetComponent<TriggerCoopArenaSwitchController>();

					if (switchController != null)
					{
						_activators.Add(switchController);
					}
				}
			}
			if (_activators.Count > 0)
			{
				// Only the first switch's ArenaObjectID is checked. When that arena has a
				// TriggerRace, each switch gets the podium material at its list index.
				GameObject	arena = GameFlow.GetSceneObject(_activators[0].ArenaObjectID);

				if (arena != null && arena.GetComponent<TriggerRace>() != null)
				{
					for (int i = 0; i < _activators.Count; ++i)
					{
						_activators[i].SetPodiumTexture(i);
					}
				}
			}
			// Syncs the switches to the current party size right away instead of waiting for a
			// count change.
			UpdateSwitch();
		}
	}

	protected override void Update()
	{
		base.Update();

		if (!_animationSequence && _activators.Count != 0 && GameFlow.PartyManager != null && _currentPlayerCount != GameFlow.PartyManager.PartyMembersInRoom)
			UpdateSwitch();
	}

	private void UpdateSwitch()
	{
		// Does nothing until GameFlow.Slave exists. _currentPlayerCount stays stale in that case,
		// so Update keeps retrying every frame.
		if (GameFlow.Slave != null)
		{
			_currentPlayerCount = GameFlow.PartyManager.PartyMembersInRoom;
			for (int i = 0; i < _activators.Count; ++i)
			{

				// The switch at index i is enabled exactly when i < count. With 2 members, indexes
				// 0 and 1 show and 2 and 3 hide. Only switches whose state changes are animated,
				// so repeated calls don't restart clips.
				if (_activators[i].Enabled != (i < _currentPlayerCount))
				{
					_activators[i].Enabled = (i < _currentPlayerCount);
					if (_activators[i].Enabled)
					{
						DisplaySwitch(_activators[i]);
					}
					else
					{
						HideSwitch(_activators[i]);
					}
				}
			}
		}
	}

	private	void	DisplaySwitch(TriggerCoopArenaSwitchController	triggerSwitch)
	{
		// Clears the lock that HideSwitch sets at its end.
		triggerSwitch.AnimationController.LockAnimation = false;
		//	RESET arena switch animation
		triggerSwitch.AnimationController.Play("HideSwitch");
		triggerSwitch.AnimationController.SetWrapMode("HideSwitch", WrapMode.Once);
		// Starts at the clip's end with speed -1, so the hide motion plays in reverse and the
		// switch rises. WrapMode.Once makes it stop after one pass.
		float	triggerSwitchHideLength = triggerSwitch.AnimationController.GetLength("HideSwitch");
		triggerSwitch.AnimationController.SetTime("HideSwitch", triggerSwitchHideLength);
		triggerSwitch.AnimationController.SetSpeed("HideSwitch", -1.0f);
	}

	private	void	HideSwitch(TriggerCoopArenaSwitchController	triggerSwitch)
	{
		//	RESET arena switch animation
		triggerSwitch.AnimationController.Play("HideSwitch");
		triggerSwitch.AnimationController.SetWrapMode("HideSwitch", WrapMode.Once);
		// Plays forward from 0, then stops particles and locks the animation until DisplaySwitch
		// unlocks it.
		triggerSwitch.AnimationController.SetTime("HideSwitch", 0.0f);
		triggerSwitch.AnimationController.SetSpeed("HideSwitch", 1.0f);
		triggerSwitch.ParticlesController.StopAllParticles();
		triggerSwitch.AnimationController.LockAnimation = true;
	}

	protected override	void	ActivateObject()
	{
		LogFacade.debug(LogFacade.Context.Trigger, "ArenaSwitchBase.ActivateObject", gameObject);
		// Freezing hides each interaction key and stops the switches from sending deactivation
		// requests.
		foreach (TriggerCoopArenaSwitchController activator in _activators)
			activator.SetFreezeInteraction(true);
	}

	protected override	void	DeactivateObject()
	{
		foreach (TriggerCoopArenaSwitchController activator in _activators)
		{
			activator.SetFreezeInteraction(false);
		}
	}

	public	void	RaceStart()
	{
		foreach (TriggerCoopArenaSwitchController activator in _activators)
		{
			activator.SetFreezeInteraction(true);
		}

		Analytics.MiniGame.OnRaceStart();
	}

	public	void	ArenaSuccess()
	{
		foreach (TriggerCoopArenaSwitchController activator in _activators)
		{
			activator.SetFreezeInteraction(true);
			// Freezes each switch first and then forces it off.
			activator.ForceDeactivation();
		}
	}

	public	bool	IsParticipatingToRace(A2m.Server.GroupMember groupMember)
	{
		bool	participant = false;
		// A name that doesn't resolve (-1) or an avatar missing from RoomManager.Avatars yields
		// false. Otherwise the result is true when any switch's TriggeredByID equals the avatar's
		// GameObject name.
		int		characterID = GameFlow.RoomManager.GetUserIDFromCharacterName(groupMember.CharacterName);
		if (characterID != -1 && GameFlow.RoomManager.Avatars.ContainsKey(characterID))
		{
			GameObject	avatar = GameFlow.RoomManager.Avatars[characterID];
			if (avatar != null)
			{
				for (int i = 0; i < _activators.Count; ++i)
				{
					if (_activators[i].TriggeredByID == avatar.name)
					{
						participant = true;
					}
				}
			}
		}
		return participant;
	}

	public	void	PlayArenaDefeatedIn()
	{
		_animationSequence = true;
		for (int i = 0; i < _activators.Count; ++i)
		{
			// The freeze comes first, so setting Enabled below cannot bring the interaction key
			// back.
			_activators[i].SetFreezeInteraction(true);
			GameFlow.HUDWindow.InteractionKey.DisplayKey(false, _activators[i]);
			_activators[i].DeactivationAnimOverride = true;
			// A hidden switch is enabled and unlocked, snapped to the reversed HideSwitch, and
			// then has "ArenaDefeatedIn" plus its index queued. For example, index 2 uses
			// "ArenaDefeatedIn2".
			if (!_activators[i].Enabled)
			{
				_activators[i].Enabled = true;
				_activators[i].AnimationController.LockAnimation = false;
				//	RESET arena switch animation
				float	triggerSwitchHideLength = _activators[i].AnimationController.GetLength("HideSwitch");
				_activators[i].AnimationController.SetWrapMode("HideSwitch", WrapMode.Once);
				_activators[i].AnimationController.CrossFade("HideSwitch", 0.1f);
				_activators[i].AnimationController.SetTime("HideSwitch", triggerSwitchHideLength);
				_activators[i].AnimationController.SetSpeed("HideSwitch", -1.0f);

				//	PLAY arena defeated in animation
				_activators[i].AnimationController.SetWrapMode("ArenaDefeatedIn" + i, WrapMode.ClampForever);
				_activators[i].AnimationController.CrossFadeQueued("ArenaDefeatedIn" + i, 0.2f);
			}
			else
			{
				//	PLAY arena defeated in animation
				_activators[i].AnimationController.SetWrapMode("ArenaDefeatedIn" + i, WrapMode.ClampForever);
				_activators[i].AnimationController.CrossFade("ArenaDefeatedIn" + i, 0.2f);
			}
			_activators[i].ParticlesController.StopAllParticles();
		}
	}

	public void PlayArenaDefeatedOut()
	{
		for (int i = 0; i < _activators.Count; ++i)
		{
			//	PLAY arena defeated out animation
			_activators[i].AnimationController.SetWrapMode("ArenaDefeatedOut" + i, WrapMode.ClampForever);
			_activators[i].AnimationController.CrossFade("ArenaDefeatedOut" + i, 0.2f);
			// Switches that are not active also get "Reset" queued after the defeated-out clip.
			if (!_activators[i].Active)
			{
				_activators[i].AnimationController.SetWrapMode("Reset", WrapMode.ClampForever);
				_activators[i].AnimationController.CrossFadeQueued("Reset", 0.2f);
			}
			_activators[i].DeactivationAnimOverride = false;
		}
	}

	public	void	PlayArenaDefeatedSequence()
	{
		_animationSequence = false;
		for (int i = 0; i < _activators.Count; ++i)
		{
			_activators[i].SetFreezeInteraction(false);
			_activators[i].ForceDeactivation();
		}
		// Switches force-enabled by PlayArenaDefeatedIn beyond the party size are hidden again
		// here. For example, with 2 members, indexes 2 and 3 go back to hidden.
		UpdateSwitch();
	}


	private void OnDisable()
	{
		// Unsubscribes in case a true notification never arrived.
		GameFlow.PlayerInstantiated -= PlayerInstantiated;
	}
}
