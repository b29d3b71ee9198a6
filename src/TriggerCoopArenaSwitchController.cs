/*
 * Implements an arena switch that the local player enters and activates with the interaction
 * input. Activation and deactivation requests go to the server queue as Trigger_SyncEvents
 * carrying GameFlow.Slave's name. The interaction key is shown only when the player is inside and
 * the switch is enabled, not active and not frozen. The Enabled setter, TriggerEnterCB,
 * SetFreezeInteraction and OnDeactivation each recheck these conditions. Leaving, disabling or
 * pressing another key requests deactivation unless the switch is frozen.
 */
using UnityEngine;
using A2m.Server;

[AddComponentMenu("GameObjects/Trigger/TriggerCoopArenaSwitchController")]
public class TriggerCoopArenaSwitchController : TriggerCoopController
{
	[MQ]
	public string		ArenaObjectID = string.Empty;
	
	public bool			Enabled
	{
		get
		{
			return _enabled;
		}
		set
		{
			_enabled = value;
			// Enabling shows the key when the conditions hold. Disabling hides it and requests
			// deactivation, which is skipped when the switch is frozen.
			if (_enabled)
			{
				if (_playerIn && !_active && !_freezeInteraction)
				{
					GameFlow.HUDWindow.InteractionKey.DisplayKey(true, this, transform);
				}
			}
			else
			{
				GameFlow.HUDWindow.InteractionKey.DisplayKey(false, this);
				CheckSwitchDeactivation();
			}
		}
	}

	public AnimationController	AnimationController
	{
		get
		{
			return _animationController;
		}
	}

	public ParticlesController	ParticlesController
	{
		get
		{
			return _particlesController;
		}
	}

	public bool					Hidden
	{
		get;
		set;
	}

	public bool					FreezeInteraction
	{
		get
		{
			return _freezeInteraction;
		}
	}

	public Material[]			PodiumTexture;

	public AnimationClip[]		ArenaDefeatedIn;
	public AnimationClip[]		ArenaDefeatedOut;

	public AnimationClip		Hide;

	private bool				_playerIn = false;
	private bool				_enabled = true;
	private bool				_freezeInteraction = false;

	public	override void Awake()
	{
		base.Awake();

		if (_animationController != null)
		{
			_animationController.RegisterAnimation(gameObject.animation);
			_animationController.AddAnim(Hide, "HideSwitch", WrapMode.ClampForever);

			// Clips are named by index; for example, ArenaDefeatedIn[0] becomes
			// "ArenaDefeatedIn0", matching the names ArenaSwitchBase builds from each switch's
			// index.
			for (int i = 0; i < ArenaDefeatedIn.Length; ++i)
			{
				_animationController.AddAnim(ArenaDefeatedIn[i], "ArenaDefeatedIn" + i, WrapMode.ClampForever);
			}

			for (int i = 0; i < ArenaDefeatedOut.Length; ++i)
			{
				_animationController.AddAnim(ArenaDefeatedOut[i], "ArenaDefeatedOut" + i, WrapMode.ClampForever);
			}
		}
	}

	protected override void TriggerEnterCB(Collider hit)
	{
		_playerIn = true;
		if (_enabled && !_active && !_freezeInteraction)
		{
			GameFlow.HUDWindow.InteractionKey.DisplayKey(true, this, transform);
		}
	}
	
	protected override void TriggerStayCB(Collider hit)
	{
	}
	
	protected override void TriggerExitCB(Collider hit)
	{
		_playerIn = false;
		GameFlow.HUDWindow.InteractionKey.DisplayKey(false, this);
		CheckSwitchDeactivation();
	}

	public void SetFreezeInteraction(bool freeze)
	{
		_freezeInteraction = freeze;
		if (_freezeInteraction)
		{
			GameFlow.HUDWindow.InteractionKey.DisplayKey(false, this);
		}
		else if (_playerIn && !_active && _enabled)
		{
			GameFlow.HUDWindow.InteractionKey.DisplayKey(true, this, transform);
		}
	}

	protected override void	Update()
	{
		base.Update();
		if (_playerIn)
		{
			// Pressing the interaction input when the key is not shown, for example while active,
			// falls to the else branch and requests deactivation.
			if (GameFlow.HUDWindow.InteractionKey.RequestedKeyDisplayed(this) && GameFlow.InputController.HasBeenPressed(GameGlobals.InteractionInput))
			{
				CheckSwitchActivation();
			}
			else if (GameFlow.InputController.AnyKeyDown())
			{
				CheckSwitchDeactivation();
			}
		}
	}
	
	private void CheckSwitchActivation()
	{
		if (!_active)
		{
			// Queues an activation request carrying the local player's name. ArenaSwitchBase later
			// compares this name through TriggeredByID.
			GameFlow.StateActEmote.SetEmoteChosen("Channeling", -1.0f);
			Trigger_SyncEvent	evt = new Trigger_SyncEvent(_objectID, Clock.time, false, GameFlow.Slave.name, true);
			AddSyncEventInServerQueue(evt);
		}
	}
	
	private void CheckSwitchDeactivation()
	{
		// A frozen switch never sends a deactivation request.
		if (!_freezeInteraction)
		{
		    Trigger_SyncEvent	evt = new Trigger_SyncEvent(_objectID, Clock.time, false, GameFlow.Slave.name, false);
			AddSyncEventInServerQueue(evt);
		}
	}
	
	protected override void OnActivation(float activationTime)
	{
		LogFacade.debug(LogFacade.Context.Trigger, "TriggerCoopArenaSwitchController.OnActivation ActivateMessage " + ActiveMessage, gameObject);
		base.OnActivation(activationTime);
		GameFlow.FireArenaStarted();

		// The key is hidden because the switch is now active.
		GameFlow.HUDWindow.InteractionKey.DisplayKey(false, this);
	}
	
	protected override void OnDeactivation()
	{
		base.OnDeactivation();
		if (_playerIn && _enabled && !_freezeInteraction)
		{
			GameFlow.HUDWindow.InteractionKey.DisplayKey(true, this, transform);
		}
	}

	public	void	SetPodiumTexture(int index)
	{
		// Looks up a fixed child path. If the index is beyond PodiumTexture's length, the material
		// is left unchanged.
		Transform	dflPlateformeJoint = transform.FindChild("GE_4PlayerSwitchDiamond01_REF:Char_GE_CRS_PlayerSwitch01/GE_4PlayerSwitchDiamond01_REF:joint_Pelvis");
		if (dflPlateformeJoint != null && dflPlateformeJoint.GetComponent<SkinnedMeshRenderer>() != null)
		{
			SkinnedMeshRenderer skinMesh = dflPlateformeJoint.GetComponent<SkinnedMeshRenderer>();
			if (PodiumTexture.Length > index)
			{
				skinMesh.material = PodiumTexture[index];
			}
		}
	}
}
