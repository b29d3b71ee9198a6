/*
 * Interaction trigger for an object that a player can charm while carrying a quest item with a
 * specific effect type. Entering the trigger is allowed only with that item. Server Charm sync
 * events then play the charm or charm-out animations. A set delay after a charm, the solid
 * collider turns into a trigger. Leaving the trigger after a charm was sent pushes a false trigger
 * sync event to the server queue.
 */
using UnityEngine;
using System.Collections.Generic;
using A2m.Server;

[AddComponentMenu("GameObjects/MonkeyGadgets/MysticCharmTarget")]
public class MysticCharmTarget : InteractionKeyTrigger
{
	public AnimationClip		AnimationIdle;
	public AnimationClip		AnimationCharm;
	public AnimationClip		AnimationCharmed;
	public AnimationClip		AnimationCharmOut;

	[MQ]
	public Vector3				CollisionSize = Vector3.zero;
	[MQ]
	public Vector3				CollisionCenter = Vector3.zero;
	[MQ]
	public float				CollisionRemovalDelay = 3;

	private AnimationController	_animationController;
	private Collider			_solidCollider;
	private int					_objectId;
	private bool				_charm;
	private float				_charmTime;
	private bool				_charmSent;

    public override void Start()
	{
		base.Start();

		_animationController = GetComponent<AnimationController>();
		_solidCollider = gameObject.transform.FindChild("CharmCollider").collider;

        // If the id fails to parse, _objectId stays 0.
        int.TryParse(_usedTransformed.GetComponent<ObjectUniqueId>().ObjectId, out _objectId);

		BoxCollider	box = GetComponent<BoxCollider>();

		// A zero vector keeps the box collider's own size or center.
		if (CollisionSize != Vector3.zero)
			box.size = CollisionSize;

		if (CollisionCenter != Vector3.zero)
			box.center = CollisionCenter;

		if (_animationController != null)
		{
            _animationController.RegisterAnimation(gameObject.animation);

			_animationController.AddAnim(AnimationIdle, "idle", WrapMode.Loop);
			_animationController.AddAnim(AnimationCharm, "charm", WrapMode.ClampForever);
			_animationController.AddAnim(AnimationCharmed, "charmed", WrapMode.Loop);
			_animationController.AddAnim(AnimationCharmOut, "charmOut", WrapMode.ClampForever);

            _animationController.CrossFadeQueued("idle");
		}
	}

    protected override void Update()
	{
        base.Update();

        // Latches the send flag from the base class, so the exit handler knows a charm request
        // went out.
        if (_isSend && !_charmSent)
        	_charmSent = true;

		// After the charm has lasted longer than the delay, the collider lets the player through;
		// a Charm false event makes it solid again.
		if (_charm && Clock.time > _charmTime + CollisionRemovalDelay)
			_solidCollider.isTrigger = true;
	}

    protected override void TriggerEnterCB(Collider hit)
	{
		if (hit.tag == "Player")
		{
            if (GameFlow.Slave != null)
                AttachTo = GameFlow.Slave.transform;

		 	bool	haveItem = false;

            List<ItemDescription>	items = GameFlow.InventoryManager.GetItemsWithKey(ItemFilterCategory.Quests);

            // Looks for any quest item that carries an effect with TypeId 67.
            foreach (ItemDescription item in items)
                foreach (ItemEffect itemEffect in item.ItemEffects)
                    if (itemEffect.TypeId == 67)
				    {
						haveItem = true;
						break;
				    }

			// While the collider is a trigger, further interaction is refused.
			if (haveItem && !_solidCollider.isTrigger)
	            base.TriggerEnterCB(hit);
		}
	}

	protected override void TriggerExitCB(Collider hit)
	{
    	if (hit.gameObject.tag == "Player" && _playerIn && _charmSent)
   		{
    		Trigger_SyncEvent 	syncEvent = new Trigger_SyncEvent(_objectId.ToString(), Clock.time, false, string.Empty, false);

            GameFlow.RoomManager.PushEventInServerQueue(syncEvent);

            _charmSent = false;
		}

        base.TriggerExitCB(hit);
	}

    private void OnSyncEvent(SyncEvent receivedEvent)
    {
        // exit if no animation (wrong scene)
        if (_animationController == null)
            return;

 		if (receivedEvent.Type == SyncEvent.EventType.Charm)
		{
			Charm_SyncEvent		syncEvent = new Charm_SyncEvent(receivedEvent);

			_charm = syncEvent.Charm;
			_charmTime = syncEvent.TriggerTime;

			// Uses up the item if it is still in the inventory, hides the interaction key, then
			// plays charm followed by the looping charmed state.
			if (syncEvent.Charm)
			{
                ItemDescription     itemUsed = GameFlow.InventoryManager.GetItemInfoFromInventoryByID(syncEvent.ItemId);
                if (itemUsed != null)
        			GameFlow.PlayerStatus.ItemUsed(itemUsed);

				GameFlow.HUDWindow.InteractionKey.DisplayKey(false, this);

				_animationController.CrossFade("charm", 0.5f);
				_animationController.CrossFadeQueued("charmed");
			}
			else
			{
				_solidCollider.isTrigger = false;

				_animationController.CrossFade("charmOut", 0.1f);
				_animationController.CrossFadeQueued("idle");
			}
		}
    }
}
