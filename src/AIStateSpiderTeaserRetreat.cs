/*
 * Plays the teaser spider's retreat as an AI state. Four timed events (Transition, Talk, Die,
 * Shake) name the methods below, and this object observes the state. Transition starts the retreat
 * animation and the death particles. Die reshapes every child box collider and loops the die
 * animation. Shake requests orb drops when the death data asks for them, then shakes the camera.
 */
using UnityEngine;
using A2m.Server;

public class AIStateSpiderTeaserRetreat : AIState
{
    [MQConstant]
	public float TransTime;
	[MQConstant]
	public float DieDuration;
    [MQConstant]
    public float TalkDuration;
    public string DeathFX;
    [MQ]
    public int DoorToOpenID;
    public AnimationClip AnimTrans;
    public AnimationClip AnimDie;
    public AnimationClip AnimTalk;
    public float ShakeDelay = 3.5f; 

    SpiderBossController _spiderController;
    BoxCollider[] _boxCollider;

	public override void Start()
	{
		base.Start();
        AIDataEvent[] events = new AIDataEvent[]
			{
                new AIDataEvent(TransTime, "Transition"),
                new AIDataEvent(TalkDuration, "Talk"),
                new AIDataEvent(DieDuration - ShakeDelay, "Die"),
                new AIDataEvent(ShakeDelay, "Shake")
			};
		
		_state = new AI_State(events);
		((AI_State)_state).Observers += this;
		
        _boxCollider = GetComponentsInChildren<BoxCollider>(true);
        _spiderController = GetComponent<SpiderBossController>();
        _animationController.AddAnim(AnimTrans, "Retreat", WrapMode.Once);
        _animationController.AddAnim(AnimDie, "Die", WrapMode.Loop);
        _animationController.AddAnim(AnimTalk, "DefeatTalk", WrapMode.Once);
	}

    public void Transition()
	{
        SendMessage("StartTeaserSpiderBossOutro", null, SendMessageOptions.DontRequireReceiver);
        _animationController.CrossFade("Retreat", 0.3f);
        _particlesController.PlayParticles(DeathFX, null, -1, transform.position);
	}

    public void Talk()
    {
    }

    public void Die()
	{
        // Applies the same fixed center and size to every box collider found in the children at
        // Start, including inactive ones.
        foreach (BoxCollider boxCollider in _boxCollider)
        {
            boxCollider.center = new Vector3(0, -1.2f, 2.5f);
            boxCollider.size = new Vector3(3.6f, 5.66f, 3f);
        }

        _animationController.CrossFade("Die", 0.3f);
	}

    public void Shake()
    {
        if (_spiderController.DeathData.DeathEvent != null)
        {
            if (_spiderController.DeathData.DeathEvent.SpawnItemQuantity > 0)
            {
                var orbPrefabLocator = _spiderController.DeathData;
                GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(AIController.OnSpawnOrbDownloaded, orbPrefabLocator, GameFlow.HUDWindow.TribeOrb, false);
            }
        }
        GameFlow.CameraManager.SetCamShake(0.5f, 2f, 25f);
    }
}
