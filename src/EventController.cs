/*
 * Base class for objects driven by time-stamped sync events. OnSyncEvent keeps received events
 * sorted by TriggerTime, and ProcessSyncEvents releases each one to the overridable
 * ProcessSyncEvent once the clock passes its time plus _processDelay. GenerateSyncEvents lets a
 * subclass produce events through GenerateSyncEvent and then flushes the outgoing lists to the
 * RoomManager. Without a RoomManager, outgoing events are sent straight back to this object via
 * SendMessage.
 */
using System.Collections.Generic;
using UnityEngine;

public class EventController : DataComponentAccessor
{
    protected RoomManager _roomManager;
    protected float _processDelay;
    protected float _minProcessDelayOffset = 0.0f;
    /// <summary>
    /// Holds the Clock time of the last delay adjustment in OnSyncEvent.
    /// </summary>
    protected float _processUpdateFrequency = 0;
    protected float _pendingProcessDelay = 0;
    protected bool _autoProcessDelay = false;
    public bool InteractionLocked = false;


    protected List<SyncEvent> _syncReceivedEventList = new List<SyncEvent>();
    protected List<SyncEvent> _syncSendEventLocalQueueList = new List<SyncEvent>();
    protected List<SyncEvent> _syncSendEventServerQueueList = new List<SyncEvent>();
    protected string _objectID = string.Empty;

    public string ObjectID
    {
        get { return _objectID; }
    }

    virtual public void Awake()
    {  
    }
    /// <summary>
    /// Resolves the object ID from this object's ObjectUniqueId, else the parent's, else the
    /// GameObject name.
    /// </summary>
    virtual public void Start()
    {
        _roomManager = GameFlow.RoomManager;

        ObjectUniqueId objectUniqueId = GetComponent<ObjectUniqueId>();
        if (objectUniqueId != null)
        {
            _objectID = objectUniqueId.ObjectId;
        }
        else if (transform.parent != null)
        {
            ObjectUniqueId parentUniqueId = transform.parent.GetComponent<ObjectUniqueId>();
            if (parentUniqueId != null)
            {
                _objectID = parentUniqueId.ObjectId;
            }
        }

        if (_objectID == string.Empty)
        {
            _objectID = name;
        }
    }

    /// <summary>
    /// AIInit bypasses the queue and its delay and is processed at once. Other events are inserted
    /// after every event with an equal or earlier TriggerTime: for times 1, 2, 2, 3, a new 2 goes
    /// at index 3, before the 3.
    /// </summary>
    virtual protected void OnSyncEvent(SyncEvent receivedEvent)
    {
        if(receivedEvent.Type == SyncEvent.EventType.AIInit){
            ProcessSyncEvent(receivedEvent);
            return;
        }

        int index = _syncReceivedEventList.Count;
        for (int i = 0; i < _syncReceivedEventList.Count; i++)
        {
            if (_syncReceivedEventList[i].TriggerTime > receivedEvent.TriggerTime)
            {
                index = i;
                break;
            }
        }

        _syncReceivedEventList.Insert(index, receivedEvent);

        // Adapts the delay only for late events that have a trigger time above 0.01. Lateness
        // above the current delay raises it at once. Smaller values are collected and clamped to
        // at most 1 second, and at most every 2 seconds they replace the delay, so it can shrink.
        // Example with no offset: delay 0.5 and lateness 0.2 give pending 0.2, which becomes the
        // delay at the next window.
        if (_autoProcessDelay && receivedEvent.TriggerTime > 0.01f && Clock.time > receivedEvent.TriggerTime)
        {
            float delay = Mathf.Abs(Clock.time - receivedEvent.TriggerTime);
            if (delay > _processDelay)
            {
                _processDelay = delay + _minProcessDelayOffset;
            }
            else
            {
                if (delay > _pendingProcessDelay)
                {
                    _pendingProcessDelay = delay + _minProcessDelayOffset;
                    _pendingProcessDelay = Mathf.Clamp(_pendingProcessDelay, 0, 1.0f);
                }

                if (Clock.time > _processUpdateFrequency + 2)
                {
                    //Change processDelay to pendingProcessDelay to decrease it and retard GenerateSyncEvent
                    if (_pendingProcessDelay != 0)
                    {
                        _processDelay = _pendingProcessDelay;
                    }

                    _pendingProcessDelay = 0;
                    _processUpdateFrequency = Clock.time;
                }
            }
        }
    }
    
    public virtual void ProcessSyncEvents()
    {
        while (_syncReceivedEventList.Count > 0)
        {
            SyncEvent syncEvent = _syncReceivedEventList[0];
            // The list is sorted, so the loop stops at the first event not yet due; an event is
            // removed only after ProcessSyncEvent returns.
            if (Clock.time < syncEvent.TriggerTime + _processDelay || Clock.time == Time.time)
            {
                break;
            }

            ProcessSyncEvent(syncEvent);
			_syncReceivedEventList.RemoveAt(0);
        }
    }
    
    /// <summary>
    /// Outgoing lists are flushed and cleared only when a RoomManager exists; AddSyncEvent puts one
    /// event in both lists.
    /// </summary>
    public virtual void GenerateSyncEvents()
    {
        if (_roomManager != null)
        {
            GenerateSyncEvent();

            foreach (SyncEvent syncEvent in _syncSendEventLocalQueueList)
            {
                _roomManager.PushEventInLocalQueue(syncEvent);
            }

            foreach (SyncEvent syncEvent in _syncSendEventServerQueueList)
            {
                _roomManager.PushEventInServerQueue(syncEvent);
            }

            _syncSendEventLocalQueueList.Clear();
            _syncSendEventServerQueueList.Clear();
        }
    }

    public float GetProcessDelay()
    {
        return _processDelay;
    }
    
    public void AddSyncEventInLocalQueue(SyncEvent syncEvent)
    {
        if (_roomManager != null)
        {
            _syncSendEventLocalQueueList.Add(syncEvent);
        }
        else
        {
            SendMessage("OnSyncEvent", syncEvent, SendMessageOptions.DontRequireReceiver);
        }
    }

    public void AddSyncEventInServerQueue(SyncEvent syncEvent)
    {
        if (_roomManager != null)
        {
            _syncSendEventServerQueueList.Add(syncEvent);
        }
        else
        {
            SendMessage("OnSyncEvent", syncEvent, SendMessageOptions.DontRequireReceiver);
        }
    }

    public void AddSyncEvent(SyncEvent syncEvent)
    {
        if (_roomManager != null)
        {
            _syncSendEventLocalQueueList.Add(syncEvent);
            _syncSendEventServerQueueList.Add(syncEvent);
        }
        else
        {
            SendMessage("OnSyncEvent", syncEvent, SendMessageOptions.DontRequireReceiver);
        }
    }

    virtual protected void ProcessSyncEvent(SyncEvent syncEvent)
    {
    }
    virtual protected void GenerateSyncEvent()
    {
    }
}
