/*
 * When the avatar enters the trigger, this queues a Trigger_SyncEvent in the room manager's server
 * queue. The event carries this object's unique ID, the clock time and the slave's name.
 */
using UnityEngine;

[AddComponentMenu("GameObjects/Trigger/GoToTrigger")]
public class GoToTrigger : MonoBehaviour
{
    private RoomManager _roomManager;

    private void Awake()
    {

    }

    private void Start()
    {
        _roomManager = GameFlow.RoomManager;
    }

    private void OnTriggerEnter(Collider hit)
    {
        AvatarController avatarController = hit.GetComponent<AvatarController>();
        // Nothing is sent unless the collider has an AvatarController and GameFlow.Slave exists.
        if (avatarController != null && GameFlow.Slave != null)
        {
            // This needs an ObjectUniqueId on the same object.
            ObjectUniqueId ouid = GetComponent<ObjectUniqueId>();
            Trigger_SyncEvent syncEvt = new Trigger_SyncEvent(ouid.ObjectId, Clock.time, false, GameFlow.Slave.name, true);
            _roomManager.PushEventInServerQueue(syncEvt);
        }
    }
}
