/*
 * Drives the spider boss on top of the AI state machine. Start caches four child spawn points, the
 * body renderer and the rope's rest geometry, reading two values from sibling spider state
 * components. Each frame checks once for an already-dead boss, plays drool particles every 2 to 5
 * seconds outside the deactivated and retreat states, advances the hit flash, and animates the
 * rope by its state. Network events start the fight music when the entrance state is requested and
 * start a flash on health changes. It also picks a per-player cutscene spawn point from the sorted
 * avatar IDs.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Characters/Controllers/SpiderBossController")]
public class SpiderBossController : AIStateMachine, IFlashableObject
{
	/// <summary>
	/// UpdateRope moves SpawnFromFloor to FollowPatrol and HideToCeiling to Hidden by itself; the
	/// other transitions are set from outside through RopeCurrentState.
	/// </summary>
	public enum RopeState
	{
		Hidden,
		FollowPatrol,
		HideToCeiling,
		SpawnFromFloor
	}
	public int CurrentPhase;
	public AudioClip FightMusic;
	public string HitFX;
    private FlashableObject _flashableObject;

    private SkinnedMeshRenderer _renderer;

    private EnemyController _enemy;
    private InterObjStatus _interObjStatus;

    /// <summary>
    /// Filled in Start from four named children; GetCutscenePosition indexes it modulo its length.
    /// </summary>
    private Vector3[] spawnPos = new Vector3[4];

    private AIController.DeathData _deathData;
    [MQ] public bool Teaser = true;
    [MQ] public string NPCId = "31127";
    [MQ] public string NPCTriggerId = "208550";

    public string DroolFX;
    public GameObject DroolFXTransform;
    private bool _initCheck = false;
    private bool _onGround = false;
	/// <summary>
	/// Starts at 0, so drool plays on the first Update where Clock.time is positive.
	/// </summary>
	private float _nextDrool = 0;

    public GameObject RopeObject;
    private Renderer _ropeRenderer;
    private Transform _ropeTransform;
    /// <summary>
    /// Rest height and scale of the rope, used as the targets when it grows back from the floor.
    /// </summary>
    private float _ropeStartY;
    private float _ropeStartScaleY;
    private float _ropeCeilingY;
    private RopeState _ropeState = RopeState.Hidden;
    private float _patrolFromY;
	
	/// <summary>
	/// The hit flash runs between black and a strong red.
	/// </summary>
	private Color _darkColor = new Color(0f, 0f, 0f);
	private Color _lightColor = new Color(1f, 0.09f, 0.09f);
	
	
	
    /// <summary>
    /// DeathPos is refreshed on every read, so it reports the boss's current position, not where it
    /// stood when the death event arrived.
    /// </summary>
    public AIController.DeathData DeathData
    {
        get
        {
			_deathData.DeathPos = transform.position;
            return _deathData;
        }
    }

    public bool OnGround
    {
        get
        {
            return _onGround;
        }
        set
        {
            _onGround = value;
        }
    }

    public RopeState RopeCurrentState
    {
        get
        {
            return _ropeState;
        }
        set
        {
            _ropeState = value;
        }
    }

    /// <summary>
    /// Requires the named child objects, RopeObject, and sibling AIStateSpiderPatrol and
    /// AIStateSpiderMove components; a missing one throws here.
    /// </summary>
    public override void Start()
    {
        base.Start();

        // set transform of boss
        spawnPos[0] = transform.FindChild("SpawnPoint_01").position;
        spawnPos[1] = transform.FindChild("SpawnPoint_02").position;
        spawnPos[2] = transform.FindChild("SpawnPoint_03").position;
        spawnPos[3] = transform.FindChild("SpawnPoint_04").position;

        _enemy = GetComponent<EnemyController>();
        _interObjStatus = GetComponent<InterObjStatus>();


        _flashableObject = new FlashableObject();
        _renderer = transform.FindChild("Boss_NBZ_Spider01_REF:Boss_NBZ_Spider01").GetComponent<SkinnedMeshRenderer>();

        _ropeStartY = RopeObject.transform.localPosition.y;
        _ropeStartScaleY = RopeObject.transform.localScale.y;

        _patrolFromY = GetComponent<AIStateSpiderPatrol>().FromY;

        _ropeTransform = RopeObject.transform;
        _ropeRenderer = RopeObject.GetComponentInChildren<Renderer>();
        // Rope starts invisible to match the initial Hidden state.
        _ropeRenderer.enabled = false;

        _ropeCeilingY = GetComponent<AIStateSpiderMove>().CeilingY;
    }

	
    public override void Update()
    {
        base.Update();

        // Runs once: if health is already zero when first checked, the body is shown and the
        // retreat state's Die is invoked directly.
        if (_enemy != null && !_initCheck) {
            _initCheck = true;
            if (_interObjStatus.Health == 0) {
                _renderer.enabled = true;
                GetComponent<AIStateSpiderRetreat>().Die();
            }
        }

        // Drool
        if (Clock.time > _nextDrool)
        {
            // Scheduled before the state check, so a skipped drool still waits another 2 to 5
            // seconds.
            _nextDrool = Clock.time + Random.Range(2f, 5f);
            AIState state = GetActiveState();
            if (state != null)
            {
                System.Type stateType = state.GetType();
                // Exact type comparison, so subclasses of these states still drool.
                if (stateType != typeof(AIStateSpiderDeactivated)
                    && stateType != typeof(AIStateSpiderRetreat)
                    && stateType != typeof(AIStateSpiderTeaserRetreat))
                {
                    _particlesController.PlayParticles(this.DroolFX, this.DroolFXTransform.transform, -1, this.DroolFXTransform.transform.position);
                }
            }
        }


        _flashableObject.Update(Time.deltaTime);

        UpdateRope();
    }

    private void UpdateRope()
    {
        // Reads current values, lets the switch change them, then writes back only those that
        // differ, which avoids touching the transform and material every frame.
        bool enabled = _ropeRenderer.enabled;
        float ropePosY = _ropeTransform.localPosition.y;
        float ropeScaleY = _ropeTransform.localScale.y;
        float ropeTextureOffsetY = _ropeRenderer.material.mainTextureOffset.y;

        switch (_ropeState)
        {
            case RopeState.Hidden:
                enabled = false;
                break;
            case RopeState.FollowPatrol:
                enabled = true;
                ropePosY = _ropeStartY;
                ropeScaleY = _ropeStartScaleY;
                // Scrolls the texture 0.1 per unit the spider is above the patrol start; 3 units
                // above gives offset 0.3, so the rope appears to slide as it climbs.
                ropeTextureOffsetY = 0.1f * (transform.localPosition.y - _patrolFromY);
                break;
            case RopeState.HideToCeiling:
                enabled = true;
                // Shrinks 0.1 per frame, not scaled by time; a scale of 1 is gone in 10 frames.
                ropeScaleY = Mathf.Max(ropeScaleY - 0.1f, 0f);
                if(ropeScaleY == 0f)
                {
                    _ropeState = RopeState.Hidden;
                }
                break;
            case RopeState.SpawnFromFloor:
                // First frame of a spawn: the rope was hidden, so it restarts at height 4 with
                // zero scale.
                if(enabled == false)
                {
                    enabled = true;
                    ropePosY = 4f;
                    ropeScaleY = 0f;
                    ropeTextureOffsetY = 0.1f * (transform.localPosition.y - _patrolFromY);
                }
                // Grows 0.75 in height and 0.1 in scale per frame; Min lands exactly on the rest
                // values, which the equality test below needs to switch to FollowPatrol.
                ropePosY = Mathf.Min(ropePosY + 0.75f, _ropeStartY);
                ropeScaleY = Mathf.Min(ropeScaleY + 0.1f, _ropeStartScaleY);
                if(ropePosY == _ropeStartY && ropeScaleY == _ropeStartScaleY)
                {
                    _ropeState = RopeState.FollowPatrol;
                }
                break;
        }

        if(enabled != _ropeRenderer.enabled)
        {
            _ropeRenderer.enabled = enabled;
        }
        if(ropePosY != _ropeTransform.localPosition.y)
        {
            _ropeTransform.localPosition = new Vector3(_ropeTransform.localPosition.x, ropePosY, _ropeTransform.localPosition.z);
        }
        if(ropeTextureOffsetY != _ropeRenderer.material.mainTextureOffset.y)
        {
            _ropeRenderer.material.mainTextureOffset = new Vector2(0, ropeTextureOffsetY);
        }
        if(ropeScaleY != _ropeTransform.localScale.y)
        {
            _ropeTransform.localScale = new Vector3(_ropeTransform.localScale.x, ropeScaleY, _ropeTransform.localScale.z);
            // Texture scale follows the scale ratio so the texture is not stretched; half the rest
            // scale gives texture scale 0.5.
            _ropeRenderer.material.mainTextureScale = new Vector2(1, _ropeTransform.localScale.y / _ropeStartScaleY);
        }
    }

    protected override void OnSyncEvent(SyncEvent syncEvent)
    {
        base.OnSyncEvent(syncEvent);
        switch (syncEvent.Type)
        {
            case SyncEvent.EventType.AIState:
            {
                AIState_SyncEvent aIState_SyncEvent = new AIState_SyncEvent(syncEvent);
                // Fight music starts when a synced state change requests the entrance state.
                if (aIState_SyncEvent.GoToStates.ContainsKey("AIStateSpiderEntrance"))
                {
                    GameFlow.MusicController.PlayMusic(this.FightMusic, MusicDefines.MusicPlayMode.Loop, MusicDefines.MusicChannelType.Contextual, MusicDefines.PlayingPriority.Medium, 0f);
                }
            }
            break;
            case SyncEvent.EventType.AiHealth:
            {
                AiHealth_SyncEvent aiHealth_SyncEvent = new AiHealth_SyncEvent(syncEvent);
                // Health events with origin "-1" do not flash; any other origin starts a
                // black-to-red flash.
                if (aiHealth_SyncEvent.Origin != "-1")
                {
                    _flashableObject.Start(2, _darkColor, _lightColor, 0.25f, this);
                }
            }
            break;
        }
    }

    /// <summary>
    /// Returns the first activated state that is not one of the phase container states; if several
    /// qualify, dictionary order decides, and null means none.
    /// </summary>
    protected override AIState GetActiveState()
    {
        foreach (KeyValuePair<string, AIState> stateEntry in _states)
        {
            if (stateEntry.Value.StateActivated && stateEntry.Value.GetType() != typeof(AIStateSpiderBase) && stateEntry.Value.GetType() != typeof(AIStateSpiderPhase1)
                && stateEntry.Value.GetType() != typeof(AIStateSpiderPhase2) && stateEntry.Value.GetType() != typeof(AIStateSpiderPhase3)
                && stateEntry.Value.GetType() != typeof(AIStateSpiderPhaseTeaser))
            {
                return stateEntry.Value;
            }
        }
        return null;
    }

    protected override void ProcessAIDieSyncEvent(AIDie_SyncEvent syncEvent)
    {
        // Resets the stored data before recording the new death event and position, then shifts
        // the boss.
        this._deathData = default(AIController.DeathData);
        this._deathData.DeathEvent = syncEvent;
        this._deathData.DeathPos = transform.position;

        ScootDiePosition();
    }


    public void ScootDiePosition()
    {
        //scoot it closer to us and up
        Vector3 position = transform.position;
        // Only Z changes, to a fixed 1.75; X and Y are kept.
        position.z = 1.750f;
        transform.position = position;
    }

    public void DisableSpiderBoss()
    {
        // Deactivates the whole object, which also stops its Update.
        this.gameObject.active = false;
    }

    /// <summary>
    /// Get the position on which the player should spawn for the boss cutscene
    /// </summary>
    public Vector3 GetCutscenePosition()
    {
        // Sorting gives every client the same rank order: avatars {12, 5, 9} sort to [5, 9, 12],
        // so the local avatar 9 gets spawnPos[1], and a fifth player wraps to spawnPos[0].
        List<int> avatarIDs = new List<int>();
        foreach (int id in GameFlow.RoomManager.Avatars.Keys)
        {
            avatarIDs.Add(id);
        }
        avatarIDs.Sort();

        int avatarOffset = 0;
        // If the local ID is missing, avatarOffset ends at Count; ranks past the last spawn point
        // wrap around.
        for (; avatarOffset < avatarIDs.Count; avatarOffset++)
        {
            if (avatarIDs[avatarOffset] == GameGlobals.CharacterInfos.PlayerInfos.User.GetId())
            {
                break;
            }
        }

        return spawnPos[avatarOffset % spawnPos.Length];
    }

    // Impact VFX
    public void OnProjectileHit(ProjectileHit_SyncEvent syncEvent)
    {
        // Plays HitFX at the boss's transform.
        _particlesController.PlayParticles(this.HitFX, transform, -1, this.transform.position);
    }

    // Impact VFX
    public void OnMeleeHit(MeleeHit_SyncEvent syncEvent)
    {
        _particlesController.PlayParticles(this.HitFX, transform, -1, this.transform.position);
    }

    #region interface IFlashableObject
    public void ISetColor(Color color)
    {
        // Only the first material's emission color is changed.
        _renderer.materials[0].SetColor("_Emission", color);
    }
    #endregion
}
