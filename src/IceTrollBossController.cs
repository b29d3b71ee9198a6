/*
 * Runs the ice troll boss on top of AIStateMachine. It starts the fight presentation (HUD
 * lockdown, music and renderers) on the first AI state sync, flashes the body red on synced
 * damage, picks weak-zone or armor effects for projectile hits, and records death data. Armor
 * state is read through the IceTrollArmorController on the same object, whose life bar must exist
 * before the fight start or the armor check can run. A shared _initCheck flag lets only one of two
 * start paths run: the fight start in OnSyncEvent, or the already-dead path in Update. It also
 * picks each local player's cutscene spot from four spawn points.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
[AddComponentMenu("Characters/Controllers/IceTrollController")]
public class IceTrollBossController : AIStateMachine, IFlashableObject, IParticleCallbackHandler
{
	private const float ARMOR_SIZE = 5f;
	public string WeakZoneHitFx;
	public string ArmorHitFx;
	public string ArmorShieldFx;
	public AudioClip FightMusic;
	/// <summary>
	/// Steam particle callbacks play only while this is above 1.
	/// </summary>
	public int CurrentPhase = 1;
	private FlashableObject _flashableObject;
	private Color _darkColor = new Color(0f, 0f, 0f);
	private Color _lightColor = new Color(1f, 0.09f, 0.09f);
	private SkinnedMeshRenderer _trollRenderer;
	private SkinnedMeshRenderer _trollArmorRenderer;
	private IceTrollArmorController _iceTrollArmor;
	private EnemyController _enemy;
	private InterObjStatus _interObjStatus;
	private AIController.DeathData _deathData;
	private bool _armorInitialized;
	private bool _initCheck;
	/// <summary>
	/// Filled in Start from four named child transforms; GetCutscenePosition indexes it modulo its
	/// length.
	/// </summary>
	private Vector3[] spawnPos = new Vector3[4];
	public AIController.DeathData DeathData
	{
		get
		{
			return this._deathData;
		}
	}
	public int ArmorHealth
	{
		get
		{
			// Returns -1 while the armor component or its life bar is missing; Update treats -1 as
			// not ready yet.
			if (this._iceTrollArmor != null && this._iceTrollArmor.UIBossLifeBar != null)
			{
				return this._iceTrollArmor.UIBossLifeBar.ArmorHealth;
			}
			return -1;
		}
	}
	public override void Start()
	{
		base.Start();
		this.spawnPos[0] = base.transform.FindChild("SpawnPoint_Troll01").position;
		this.spawnPos[1] = base.transform.FindChild("SpawnPoint_Troll02").position;
		this.spawnPos[2] = base.transform.FindChild("SpawnPoint_Troll03").position;
		this.spawnPos[3] = base.transform.FindChild("SpawnPoint_Troll04").position;
		this._flashableObject = new FlashableObject();
		this._iceTrollArmor = base.GetComponent<IceTrollArmorController>();
		this._enemy = base.GetComponent<EnemyController>();
		this._interObjStatus = base.GetComponent<InterObjStatus>();
		this._trollRenderer = base.transform.FindChild("Spite_IceTroll_Boss_REF:Spite_IceTroll_Boss01").GetComponent<SkinnedMeshRenderer>();
		this._trollArmorRenderer = base.transform.FindChild("Spite_IceTroll_Boss_REF:Armor01").GetComponent<SkinnedMeshRenderer>();
	}
	public override void Update()
	{
		base.Update();
		// If health is already 0 before any fight start has run, the boss is shown and the retreat
		// state's Die is called directly instead of starting the fight.
		if (this._enemy != null && !this._initCheck && this._interObjStatus.Health == 0)
		{
			this._initCheck = true;
			this._trollRenderer.enabled = true;
			base.GetComponent<AIStateTrollRetreat>().Die();
		}
		// Runs once, after the life bar reports armor health; armor already at 0 keeps the armor
		// mesh hidden.
		if (!this._armorInitialized && this.ArmorHealth != -1)
		{
			this._armorInitialized = true;
			if (this._iceTrollArmor.UIBossLifeBar.ArmorHealth == 0)
			{
				this._trollArmorRenderer.enabled = false;
			}
		}
		this._flashableObject.Update(Time.deltaTime);
	}
	protected override void OnSyncEvent(SyncEvent syncEvent)
	{
		base.OnSyncEvent(syncEvent);
		if (syncEvent.Type == SyncEvent.EventType.AIState)
		{
			AIState_SyncEvent aIState_SyncEvent = new AIState_SyncEvent(syncEvent);
			// Only the first AIState event seen after the life bar exists is considered. The flag
			// is set even when the boss goes to the deactivated state, so a later event does not
			// start the fight.
			if (!this._initCheck && this._iceTrollArmor.UIBossLifeBar != null)
			{
				this._initCheck = true;
				if (!aIState_SyncEvent.GoToStates.ContainsKey("AIStateTrollDeactivated"))
				{
					this._iceTrollArmor.UIBossLifeBar.BossInitialized = true;
					this._trollRenderer.enabled = true;
					this._trollArmorRenderer.enabled = true;
					GameFlow.HUDWindow.AllowPopup = false;
					GameFlow.HUDWindow.QuestTracker.CanDisplayOnScreen = false;
					GameFlow.HUDWindow.ObjectiveTracker.CanDisplayOnScreen = false;
					GameFlow.HUDWindow.ObjectiveTracker.HideAllTracking(true);
					GameFlow.MusicController.PlayMusic(this.FightMusic, MusicDefines.MusicPlayMode.Loop, MusicDefines.MusicChannelType.Contextual, MusicDefines.PlayingPriority.Medium, 0f);
				}
			}
		}
		else if (syncEvent.Type == SyncEvent.EventType.AiHealth)
		{
			AiHealth_SyncEvent aiHealth_SyncEvent = new AiHealth_SyncEvent(syncEvent);
			// Health updates whose origin is "-1" change health without a red flash.
			if (aiHealth_SyncEvent.Origin != "-1")
			{
				this._flashableObject.Start(2, this._darkColor, this._lightColor, 0.25f, this, true, false, null);
			}
		}
	}
	public void ProjectileHitEvent(ProjectileHit_SyncEvent syncEvent)
	{
		// Hits more than 5 units above the boss pivot, or any hit once the armor is broken, count
		// as weak-zone hits. Example: with the pivot at y 0, a hit at y 6 gives the weak-zone
		// effect; a hit at y 3 with intact armor gives the armor hit plus the shield effect at the
		// boss.
		if (syncEvent.PosY - base.gameObject.transform.position.y > 5f || this._iceTrollArmor.Broken)
		{
			this._particlesController.PlayParticles(this.WeakZoneHitFx, null, -1, new Vector3(syncEvent.PosX, syncEvent.PosY, 0f));
		}
		else
		{
			this._particlesController.PlayParticles(this.ArmorHitFx, null, -1, new Vector3(syncEvent.PosX, syncEvent.PosY, 0f));
			this._particlesController.PlayParticles(this.ArmorShieldFx, null, -1, base.transform.position);
		}
	}
	protected override void ProcessAIDieSyncEvent(AIDie_SyncEvent syncEvent)
	{
		// Replaces the base handling: stores the die event and the current position, which are
		// read later through DeathData.
		this._deathData = default(AIController.DeathData);
		this._deathData.DeathEvent = syncEvent;
		this._deathData.DeathPos = base.transform.position;
	}
	/// <summary>
	/// Sorts avatar ids and uses the local player's rank to pick one of the four spawn points. If
	/// the player is missing, i equals the count; ranks past the last spawn point wrap around.
	/// </summary>
	public Vector3 GetCutscenePosition()
	{
		List<int> avatarIds = new List<int>();
		foreach (int avatarId in GameFlow.RoomManager.Avatars.Keys)
		{
			avatarIds.Add(avatarId);
		}
		avatarIds.Sort();
		int i;
		for (i = 0; i < avatarIds.Count; i++)
		{
			if (avatarIds[i] == GameGlobals.CharacterInfos.PlayerInfos.User.GetId())
			{
				break;
			}
		}
		// Example: avatars 7, 3, 9 sort to 3, 7, 9, and the local id 9 gives i 2 and spawn point
		// 2. With five avatars and the local one last, i is 4, and 4 % 4 gives spawn point 0.
		return this.spawnPos[i % this.spawnPos.Length];
	}
	public void ISetColor(Color color)
	{
		this._trollRenderer.materials[0].SetColor("_Emission", color);
	}
	public bool HandleParticleCallback(string fxName, bool play)
	{
		// Returning true marks the callback as handled. The idle steam is swallowed in phase 1 and
		// played at the boss position from phase 2 on. Unknown names return false.
		if (fxName == "Step")
		{
			GameFlow.CameraManager.SetCamShake(0.5f, 1f, 25f);
			return true;
		}
		if (fxName == "FX_Spite_Icetroll_IdleSteam01")
		{
			if (this.CurrentPhase > 1)
			{
				this._particlesController.PlayParticles(fxName, null, -1, base.transform.position);
			}
			return true;
		}
		return false;
	}
}
