/*
 * Runs the spider's web attack as an AI state with six timed events: WebIn, four shot slots and
 * WebOut, each matching a method here that crossfades an animation. On entering, OnAIStateIn keeps
 * only as many shot slots as the current phase allows and zeroes the rest. Projectiles are
 * launched from server sync events, using a prefab fetched from an asset bundle at Start.
 */
using UnityEngine;
using A2m.Server;

public class AIStateSpiderWebs : AIState
{
    [MQConstant]
    public float WebInTime;
    [MQConstant]
    public float WebShootTime;
    [MQConstant]
    public float WebOutTime;
    [MQConstant]
    public int[] NumberOfShotPerPhase;
    [MQConstant]
    public string ProjectilePrefabName;
    [MQConstant]
    public string OnProjectileDestroyedPrefabCreation;
    [MQConstant]
    public float ProjectileSpeedY;
    [MQConstant]
    public float ProjectileSpeedMaxX;
    public AnimationClip AnimWebIn;
    public AnimationClip AnimWebLoop;
    public AnimationClip AnimWebOut;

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
                new AIDataEvent(WebInTime, "WebIn"),
                new AIDataEvent(WebShootTime, "Shoot1"),
                new AIDataEvent(WebShootTime, "Shoot2"),
                new AIDataEvent(WebShootTime, "Shoot3"),
                new AIDataEvent(WebShootTime, "Shoot4"),
                new AIDataEvent(WebOutTime, "WebOut")
			};

        State = new AI_State(events);
        State.Observers += this;

        _animationController.AddAnim(AnimWebIn, "WebsIn", WrapMode.Loop);
        _animationController.AddAnim(AnimWebLoop, "WebsLoop", WrapMode.Loop);
        _animationController.AddAnim(AnimWebOut, "WebsOut", WrapMode.Loop);

        _bossController = GetComponent<SpiderBossController>();

        if (!string.IsNullOrEmpty(ProjectilePrefabName))
        {
            GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnProjectileDownloaded, null, ProjectilePrefabName, false);
        }
    }

    public override void OnAIStateIn()
    {
        // The phase must be a valid index into NumberOfShotPerPhase.
        int phase = _bossController.CurrentPhase;
        // For example, 2 shots in this phase keep Shoot1 and Shoot2 at WebShootTime and set Shoot3
        // and Shoot4 to 0. Values above 4 behave like 4, and 0 or less sets every slot to 0.
        State.SetTime("Shoot1", NumberOfShotPerPhase[phase] >= 1 ? WebShootTime : 0.0f);
        State.SetTime("Shoot2", NumberOfShotPerPhase[phase] >= 2 ? WebShootTime : 0.0f);
        State.SetTime("Shoot3", NumberOfShotPerPhase[phase] >= 3 ? WebShootTime : 0.0f);
        State.SetTime("Shoot4", NumberOfShotPerPhase[phase] >= 4 ? WebShootTime : 0.0f);
        State.RecalculateTimes();
    }

    public void WebIn()
    {
        _animationController.CrossFade("WebsIn", 0.3f);
    }

    public void Shoot1()
    {
        _animationController.CrossFade("WebsLoop", 0.1f);
    }

    public void Shoot2()
    {
        _animationController.CrossFade("WebsLoop", 0.1f);
    }

    public void Shoot3()
    {
        _animationController.CrossFade("WebsLoop", 0.1f);
    }

    public void Shoot4()
    {
        _animationController.CrossFade("WebsLoop", 0.1f);
    }

    public void WebOut()
    {
        _animationController.CrossFade("WebsOut", 0.3f);    
    }

    void OnProjectileDownloaded(string name, object data)
    {
        // Until this callback runs, _projectilePrefab is null and is passed to LaunchHelper that
        // way.
        _projectilePrefab = GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(name) as GameObject;
    }

    public void OnProjectileLaunched(AILaunchItem_SyncEvent syncEvent)
    {
        // Sync events that arrive while this state is not active are ignored.
        if (_state.Activated)
        {
            ProjectileController.LaunchHelper(syncEvent, transform.position.z, _projectilePrefab, _enemyController);
        }
    }
}
