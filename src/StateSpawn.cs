/*
 * Runs the respawn state. In clears status effects, velocity, sync data and the underwater layer.
 * Execute does nothing while a level is loading. On its first frame after that, it plays the spawn
 * clip, moves the avatar to the current spawn point and brings plane colliders, HUD and listeners
 * in line with the avatar's plane. It shows the zone title only on the component's first spawn,
 * and switches to idle once the clip ends; Out then sets GameFlow.SpawnDone.
 */
using UnityEngine;

[RequireComponent(typeof(StateMachine))]
[AddComponentMenu("Characters/States/Core/Spawn")]
public class StateSpawn : State
{
    public Transform SpawnPoint;
    public string AnimationSpawn;

    /// <summary>
    /// Per-entry guard so placement and plane setup run once, on the first frame after loading
    /// ends.
    /// </summary>
    private bool _spawned;
    private AnimationController _animationController;
    private AvatarController _avatarController;
    private PlayerController _playerController;
    private InterObjStatus _avatarStatus;
    /// <summary>
    /// Cleared after the first placement, so the zone title and chat zone change happen once per
    /// component lifetime.
    /// </summary>
    private bool _firstSpawn = true;

    public void Start()
    {
        _avatarStatus = gameObject.GetComponent<InterObjStatus>();
        _animationController = GetComponent<AnimationController>();
        _avatarController = GetComponent<AvatarController>();
        _playerController = GetComponent<PlayerController>();
        AddAnims();
    }

    public override void In()
    {
        _spawned = false;
        _avatarController.StatusEffectsManager.RemoveAllStatusEffects(false);
        _avatarController.AvatarPhys.StopVelocity();
        _playerController.AvatarSyncEventGenerator.ResetPlayerData();
        _avatarController.UnsetUnderwaterLayer(null);
    }

    public override void Execute()
    {
        // Both placement and the idle exit wait while a level is loading.
        if (!Application.isLoadingLevel)
        {
            if (!_spawned)
            {
                _animationController.Play("spawn");
                _spawned = true;
                if (_avatarController.CurrentSpawnPoint != null)
                {
                    transform.position = _avatarController.CurrentSpawnPoint.transform.position;
                    // The plane comes from the spawn point; without one, the previous OnBackPlane
                    // value is kept and still broadcast below.
                    _avatarStatus.OnBackPlane = _avatarController.CurrentSpawnPoint.IsOnBackPlane();
                    if (GameFlow.AcessibilityPointLogger != null)
                    {
                        GameFlow.AcessibilityPointLogger.ScrapRecord = true;
                    }
                }

                GameFlow.SceneBuilder.OnChangePlaneActivateColliders(_avatarStatus.OnBackPlane);
                GameFlow.HUDWindow.InGameUIPlane1.SetDisplay(_avatarStatus.OnBackPlane);
                GameFlow.HUDWindow.InGameUIPlane0.SetDisplay(!_avatarStatus.OnBackPlane);
                // Plane index 1 is the back plane and 0 the front.
                GameFlow.FireChangePlane( _avatarStatus.OnBackPlane ? 1 : 0 );

                if(_firstSpawn)
                {
                    GameFlow.HUDWindow.SetZoneTitle(GameFlow.DisplayLevelName);
                    GameFlow.ChatManager.NewZone(GameFlow.DisplayLevelName);

                    if(string.IsNullOrEmpty(GameFlow.DisplayLevelName))
                    {
                        Debug.LogError("Level with no ingame name !!!!!!!");
                    }
                }
                _firstSpawn = false;
            }
            SpawnToIdle_Trans();
        }
    }

    public override void Out()
    {
        GameFlow.SpawnDone = true;
    }

    private void SpawnToIdle_Trans()
    {
        // Needs _spawned so the exit cannot fire before the spawn clip has started.
        if (!_animationController.IsPlaying("spawn") && _spawned)
            GetSM().ChangeState(typeof (StateIdle));
    }

    private void AddAnims()
    {
       _animationController.AddAnim(AnimationSpawn, "spawn", WrapMode.ClampForever); 
    }
}
