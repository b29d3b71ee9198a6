/*
 * A breakable spider enemy that shows a health bar and registers six named clips. It starts its
 * idle attack loop at once and forwards damage, death and animation events to a TriggerWowManager
 * found by ManagerID. Setup runs from Start or from the first play request, whichever comes first.
 * The manager is looked up each frame until it is found, and Hurt, OpenDoor, CloseDoor and
 * OnObjectDeath use it directly.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("GameObjects/WowMoment/SpiderBreakable")]
public class SpiderBreakable : BreakableObjStatus
{
    public AnimationClip AnimationSpiderAloneAttackLoop;
    public AnimationClip AnimationSpiderJumpIn;
    public AnimationClip AnimationSpiderAttackLoop;
    public AnimationClip AnimationSpiderHitLoop;
    public AnimationClip AnimationSpiderHurt;
    public AnimationClip AnimationSpiderLeave;

    public string ManagerID;
    private TriggerWowManager _manager;
    private AnimationController _animationController;
    private bool _init;

    [MQ]
    public float CamShakeIntensity = 5.0f;
    [MQ]
    public float CamShakeFrequency = 20.0f;
    [MQ]
    public float CamShakeDuration = 2.5f;

    private List<string> _animations = new List<string>();

    protected override void Awake()
    {
        // Turns on the health bar for this enemy.
        UseHealthBar = true;
    }

    public override void Start()
    {
        base.Start();
        Init();
    }

    public override void OnEnemyLifeBarDownloaded(string prefabName, object data)
    {
        base.OnEnemyLifeBarDownloaded(prefabName, data);
        // Once the base class has set up the downloaded life bar, it is shifted by -25 on x and 15
        // on y.
        _enemyLifeBar.Offset = new Vector2(-25, 15);
    }

    private void Init()
    {
        if (!_init)
        {
            // Only the loop clip plays right away; the others are merely registered, and each name
            // is recorded only if the controller accepted its clip.
            _init = true;
            _animationController = GetComponent<AnimationController>();
            _animationController.RegisterAnimation(gameObject.animation);
            if (_animationController.AddAnim(AnimationSpiderAloneAttackLoop, "loop", WrapMode.Loop))
            {
                // @WOW : added this loop directly in the prefab 3d mesh because it caused the "spider just appear", others animation being played.
                _animations.Add("loop");
                _animationController.Play("loop");
            }

            if (_animationController.AddAnim(AnimationSpiderJumpIn, "jumpIn", WrapMode.Once))
            {
                _animations.Add("jumpIn");
            }

            if (_animationController.AddAnim(AnimationSpiderAttackLoop, "attack", WrapMode.Loop))
            {
                _animations.Add("attack");
            }

            if (_animationController.AddAnim(AnimationSpiderHitLoop, "tickle", WrapMode.Loop))
            {
                _animations.Add("tickle");
            }

            if (_animationController.AddAnim(AnimationSpiderHurt, "hurt", WrapMode.Once))
            {
                _animations.Add("hurt");
            }

            if (_animationController.AddAnim(AnimationSpiderLeave, "leave", WrapMode.ClampForever))
            {
                _animations.Add("leave");
            }
        }
    }

    public void PlayAnimationWow(string name)
    {
        // Calling Init here lets the manager's animation requests work even before Start; unknown
        // names are ignored.
        Init();
        if (_animations.Contains(name))
        {
            _animationController.CrossFade(name, 0.1f);
        }
    }

    public void PlayQueueWow(string name)
    {
        Init();
        if (_animations.Contains(name))
        {
            _animationController.CrossFadeQueued(name, 0.1f);
        }
    }	

	// Update is called once per frame
	void Update () 
	{
        // Retried every frame until the scene object exists and carries a TriggerWowManager; after
        // that the cached reference is kept.
        if (_manager == null)
        {
            GameObject managerAsObj = GameFlow.GetSceneObject(ManagerID);
            if (managerAsObj != null)
            {
                _manager = managerAsObj.GetComponent<TriggerWowManager>();
            }
        }
	}
	
   protected override void Hurt()
    {
        // Damage is handed to the manager instead of being handled here.
        _manager.Hurting();
    }

    // the spider animation event needs it!
   public void OpenDoor()
   {
        _manager.OpenDoor();
    }

    // the spider animation event needs it!
   public void CloseDoor()
   {
        _manager.CloseDoor();
    }

   public void OnObjectDeath()
    {
        _manager.WarriorLeave(); //@WOW
        // After death the box collider becomes a trigger, so it stops blocking while still
        // reporting overlaps.
        GetComponent<BoxCollider>().isTrigger = true; // @WOW
    }
    
    /*
    * Be AWARE
    * the animation file MUST contains an event ( if not the spider won't shake )
    */
    public void CameraShake()
    {
        // Uses the tunable duration, intensity and frequency, by default 2.5 seconds, 5 and 20.
        GameFlow.CameraManager.SetCamShake(CamShakeDuration, CamShakeIntensity, CamShakeFrequency);
    }
    
    public bool IsPlayingAnimation(string animationName)
    {
        return _animationController.IsPlaying(animationName);
    }
}
