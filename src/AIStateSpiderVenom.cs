/*
 * Drives the spider's venom attack as an AI state with two timed events, Shooting and Cooldown. On
 * entering, OnAIStateIn sizes the Shooting window from the boss's current phase. Execute keeps
 * replaying the loop animation until Cooldown crossfades to the out animation. Projectiles are
 * launched from server sync events, using a prefab fetched from an asset bundle at Start.
 */
using UnityEngine;
using A2m.Server;

public class AIStateSpiderVenom : AIState
{
    [MQConstant]
    public string ProjectilePrefabName;
    [MQConstant]
    public float FirstProjectileSpeedX;
    [MQConstant]
    public float SecondProjectileSpeedX;
    [MQConstant]
    public float SecondProjectileSpeedY;
    [MQConstant]
    public float[] TimeDelayBetweenShotPerPhase;
    [MQConstant]
    public int[] NumberOfSalvoPerPhase;
    [MQConstant]
    public float[] TimeDelayBetweenEverySalvoPerPhase;
    [MQConstant]
    public float CooldownTime;  
    public AnimationClip AnimIn;
    public AnimationClip AnimLoop;
    public AnimationClip AnimOut;

    protected GameObject _projectilePrefab;
    protected SpiderBossController _bossController;

    public AI_State State
    {
        get { return _state as AI_State; }
        set { _state = value; }
    }

    public override void Start()
    {
        base.Start();

        AIDataEvent[] events = new AIDataEvent[]
			{
                new AIDataEvent(0.0f, "Shooting"),
                new AIDataEvent(CooldownTime, "Cooldown")
			};
        State = new AI_State(events);
        State.Observers += this;

        _animationController.AddAnim(AnimIn, "VenomIn", WrapMode.Once);
        _animationController.AddAnim(AnimLoop, "VenomLoop", WrapMode.Once);
        _animationController.AddAnim(AnimOut, "VenomOut", WrapMode.Loop);

        _bossController = GetComponent<SpiderBossController>();

        if (!string.IsNullOrEmpty(ProjectilePrefabName))
        {
            GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnProjectileDownloaded, null, ProjectilePrefabName, false);
        }
    }

    public override void OnAIStateIn()
    {
        _animationController.CrossFade("VenomIn", 0.3f);

        // The current phase indexes all three per-phase arrays, so each array needs an entry for
        // every phase the boss can reach.
        int phase = _bossController.CurrentPhase;
        // For example, 0.5 s between shots, 1 s between salvos and 3 salvos give (0.5 + 1) * 3 + 1
        // = 5.5 seconds.
        float timeToShoot = (TimeDelayBetweenShotPerPhase[phase] + TimeDelayBetweenEverySalvoPerPhase[phase]) * NumberOfSalvoPerPhase[phase] + 1.0f;
        State.SetTime("Shooting", timeToShoot);
        State.RecalculateTimes();
    }

    public override void Execute()
    {
        // VenomLoop is added with WrapMode.Once, so this check restarts it whenever it ends.
        // VenomOut loops, so once Cooldown starts it this condition stays false.
        if (!_animationController.IsPlaying("VenomIn") && !_animationController.IsPlaying("VenomLoop") && !_animationController.IsPlaying("VenomOut"))
        {
            _animationController.CrossFade("VenomLoop", 0.1f);
        }
    }

    public void Cooldown()
    {
        _animationController.CrossFade("VenomOut", 0.1f);
    }

    void OnProjectileDownloaded(string name, object data)
    {
        _projectilePrefab = GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(name) as GameObject;
    }

    public void OnProjectileLaunched(AILaunchItem_SyncEvent syncEvent)
    {
        if (_state.Activated)
        {
            ProjectileController.LaunchHelper(syncEvent, transform.position.z, _projectilePrefab, _enemyController);
        }
    }
}
