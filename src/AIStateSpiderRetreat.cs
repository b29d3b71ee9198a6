/*
 * Runs the spider boss's defeat sequence as an AI state. Start builds three timed events
 * (Transition, Talk, Die) whose names match the public methods below, registers this object as the
 * state's observer, and loads the three clips into the animation controller. Transition and Talk
 * only crossfade animations. Die resizes and enables the collider, moves the boss to its death
 * position and, when the death data asks for items, starts the orb bundle download.
 */
using UnityEngine;
using A2m.Server;

public class AIStateSpiderRetreat : AIState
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
    public Vector3 FinalColliderCenter = new Vector3(0, 2f, 2.5f);
    public Vector3 FinalColliderSize = new Vector3(4f, 4f, 4f);

    SpiderBossController _spiderController;
    BoxCollider[] _boxCollider;

	public override void Start()
	{
		base.Start();
        AIDataEvent[] events = new AIDataEvent[]
			{
                new AIDataEvent(TransTime, "Transition"),
                new AIDataEvent(TalkDuration, "Talk"),
                new AIDataEvent(DieDuration, "Die")
			};
		
		_state = new AI_State(events);
		((AI_State)_state).Observers += this;
		
        _boxCollider = GetComponentsInChildren<BoxCollider>(true);
        _spiderController = GetComponent<SpiderBossController>();
        _animationController.AddAnim(AnimTrans, "Transition", WrapMode.Once);
        _animationController.AddAnim(AnimDie, "DieScene", WrapMode.Loop);
        _animationController.AddAnim(AnimTalk, "DyingTalk", WrapMode.Once);
	}

    public void Transition()
	{
        // DontRequireReceiver keeps the call from logging an error when no component on this
        // object handles the message.
        SendMessage("StartSpiderBossOutro", null, SendMessageOptions.DontRequireReceiver);
        _animationController.CrossFade("Transition", 0.3f);
	}

    public void Talk()
    {
        _animationController.CrossFade("DyingTalk", 0.3f);
    }

    public void Die()
	{
        ((BoxCollider)collider).center = FinalColliderCenter;
        ((BoxCollider)collider).size = FinalColliderSize;
        collider.enabled = true;
        _spiderController.ScootDiePosition();
        _animationController.CrossFade("DieScene", 0.3f);
        // Orbs are requested only when a death event exists and its SpawnItemQuantity is above
        // zero; a null event or a zero quantity skips the download.
        if (_spiderController.DeathData.DeathEvent != null)
        {
            if (_spiderController.DeathData.DeathEvent.SpawnItemQuantity > 0)
            {
                var orbPrefabLocator = _spiderController.DeathData;
                GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(AIController.OnSpawnOrbDownloaded, orbPrefabLocator, GameFlow.HUDWindow.TribeOrb, false);
            }
        }
	}
}
