/// <summary>
/// Pemet les gameObjects de type items collectable( grains de sels, armes, etc...)
/// </summary>

using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

[AddComponentMenu("GameObjects/Items/CollectibleController")]
public class CollectibleController : DataComponentAccessor
{
    public enum CollectibleState
	{
		NotActive,
		Active,
		Collected,
	}

    /// <summary>
    /// Filled from ObjectUniqueId in Start; it identifies this object in the trigger events sent to
    /// the server.
    /// </summary>
    protected string _objectID = null;
    protected Renderer[] _renderers = null;
    protected CollectibleState _state = CollectibleState.Active;

    protected SoundController _soundController;
    protected ParticlesController _particleController;

    /// <summary>
    /// _lock blocks pickup requests; _following is set while the item flies toward its collector.
    /// </summary>
    bool _lock = false;
    bool _following = false;
    GameObject _followedObject = null;
    float FollowingSpeed = 1.0f;
    float Acceleration = 0.5f;
    float _timeSafeToDestroy;

	public string FxOnCollect = "FX_Collect";
	protected bool _soundPlayed = false;
    /// <summary>
    /// Limits each object to one pickup event until Reset clears it.
    /// </summary>
    private bool _alreadySent = false;

    public bool Following
    {
        get { return _following; }
    }

    public bool Lock
    {
        set { _lock = value; }
    }

    public CollectibleState State
    {
        get { return _state; }
    }

    protected virtual void Awake()
    {
        _particleController = GetComponent<ParticlesController>();
        _renderers = GetComponentsInChildren<Renderer>();
        InitSounds();
    }

    protected virtual void Start()
    {
        ObjectUniqueId UniqueIdComponent = GetComponent<ObjectUniqueId>();
        if (UniqueIdComponent != null)
        {
            _objectID = UniqueIdComponent.ObjectId;
        }
    }

    /// <summary>
    /// Touching the player sends a single trigger event to the server. The item itself reacts only
    /// when the server's trigger event comes back through OnSyncEvent.
    /// </summary>
    public virtual void OnTriggerEnter(Collider hit)
    {
        if ( !_following && !_lock && hit.tag == "Player" && !_alreadySent)
        {
            _alreadySent = true;
            Trigger_SyncEvent _event = new Trigger_SyncEvent(_objectID, Clock.time, false, GameFlow.Slave.name, true);
            GameFlow.RoomManager.PushEventInServerQueue(_event);
        }
    }

    /// <summary>
    /// Sends the same request as OnTriggerEnter, for pickups that do not come from a collision.
    /// </summary>
    public void OnPickupByPlayer()
    {
        if (!_following && !_lock && !_alreadySent)
        {
            _alreadySent = true;
            Trigger_SyncEvent _event = new Trigger_SyncEvent(_objectID, Clock.time, false, GameFlow.Slave.name, true);
            GameFlow.RoomManager.PushEventInServerQueue(_event);
        }
    }

	/// <summary>
	/// Speed grows by 0.5 each frame and the Lerp factor is deltaTime times speed. For example,
	/// after 10 frames speed is 6, and at 0.02 s a frame the item covers 12% of the remaining gap.
	/// </summary>
	protected virtual void Update()
	{
		if ( _following )
		{            
            FollowingSpeed += Acceleration;
            transform.position = Vector3.Lerp(transform.position, _followedObject.transform.position, Time.deltaTime * FollowingSpeed);

            // Within 1 unit it stops following and hides only the first non-null renderer. It
            // schedules destruction for 0.4 seconds after the collect started, less the time
            // already spent flying.
            if (Vector3.Distance(transform.position, _followedObject.transform.position) < 1.0f)
            {
                _following = false;

                foreach (Renderer _renderer in _renderers)
                {
                    if (_renderer != null)
                    {
                        _renderer.enabled = false;
                        break;
                    }
                }
                                                
                GameObject.Destroy(gameObject, _timeSafeToDestroy - Time.time);
            }
		}
	}

    /// <summary>
    /// Looks up the party member whose slave controller has the collector's name; if none matches,
    /// no sound, effect or flight happens.
    /// </summary>
    protected virtual void HandleCollect(string collecterName)
    {
        GameObject go = null;
        foreach (UIPartyMember member in GameFlow.PartyManager.PartyMembers)
        {
            if (member.GetSlaveController() != null && member.GetSlaveController().name == collecterName)
            {
                go = member.GetSlaveController().gameObject;
                break;
            }
        }

        if (go != null)
        {
            PlaySound(collecterName);
            PlayParticle();

            _followedObject = go;
            _following = true;

            _timeSafeToDestroy = Time.time + 0.4f;
        }
    }

    protected void PlaySound(string collecterName)
    {
        if (GameFlow.Slave != null && GameFlow.Player != null)
        {
            float _itemPickVolume = 1.0f;

            // The volume comes from PlayerStatus only when the local player collected, and others
            // play at 1. The first sound name plays at most once per object.
            if (GameFlow.Slave.name == collecterName && GameFlow.PlayerStatus != null)
            {
                _itemPickVolume = GameFlow.PlayerStatus.ItemPickedUp();
            }

            if (_soundController && _soundController.SoundName.Count > 0 && !String.IsNullOrEmpty(_soundController.SoundName[0]) && _soundPlayed == false)
            {
                _soundController.PlaySound(_soundController.SoundName[0], transform, -1, false, _itemPickVolume);
                _soundPlayed = true;
            }
        }
    }

    protected void PlayParticle()
    {
        if (!string.IsNullOrEmpty(FxOnCollect))
        {
            _particleController.PlayParticles(FxOnCollect, transform, -1, transform.position);
        }
    }

    private void InitSounds()
    {
        _soundController = GetComponent<SoundController>();
        if (_soundController != null && _soundController.SoundName.Count > 0)
        {
            _soundController.AddSoundBank(_soundController.SoundName[0]);
        }
    }

    /// <summary>
    /// An args[0] of 0 destroys the object at load; any other value or empty args keep it.
    /// </summary>
    public virtual void OnInitData(List<string> args)
    {
        if (args.Count > 0)
        {
            int _collected = int.Parse(args[0], CultureInfo.InvariantCulture);
            if (_collected == 0)
            {
                Destroy(gameObject);
            }
        }
    }

    /// <summary>
    /// Routes incoming sync events by type to the overridable handlers; other types are ignored.
    /// </summary>
    private void OnSyncEvent(SyncEvent receivedEvent)
    {
        switch (receivedEvent.Type)
        {
            case SyncEvent.EventType.Trigger:
                {
                    ProcessTriggerEvent(new Trigger_SyncEvent(receivedEvent));
                }
                break;
            case SyncEvent.EventType.Dailies:
                {
                    ProcessDailiesEvent(new Dailies_SyncEvent(receivedEvent));
                }
                break;
            case SyncEvent.EventType.PartyChestEvent:
                {
                    ProcessPartyChestEvent(new Trigger_SyncEvent(receivedEvent));
                }
                break;
        }
    }

    protected virtual void ProcessTriggerEvent(Trigger_SyncEvent syncEvent)
    {
        string triggeringAvatarId = syncEvent.TriggeredByID;
        
        HandleCollect(triggeringAvatarId);
    }

    protected virtual void ProcessDailiesEvent(Dailies_SyncEvent syncEvent)
    {
    }

    protected virtual void ProcessPartyChestEvent(Trigger_SyncEvent syncEvent)
    {
    }

    /// <summary>
    /// Ensures a trigger collider exists and allows a new pickup event to be sent.
    /// </summary>
    public void Reset()
    {
        if (collider == null)
        {
            gameObject.AddComponent(typeof(BoxCollider));
        }
        collider.isTrigger = true;
        _alreadySent = false;
    }
}
