/*
 * Climbable hook that sizes its trigger zone from tunable values, decides whether an avatar is
 * close enough to vertical from the hook point, and shows the interaction key accordingly. Hooking
 * and releasing each play a one-shot animation followed by a looping pose. Each local change is
 * pushed to the server queue, while received sync events replay it without pushing again.
 */
#define A2M_CLIENT_SIDE
using System;
using UnityEngine;

[AddComponentMenu("GameObjects/Hook/Hook")]
public class Hook : DataComponentAccessor
{
	public bool CanClimbUp = true;
	public float UpMove = .2f;
	public float DownMove = .2f;
	/// <summary>
	/// Threshold for CanHookOn: the avatar passes when 1 minus the absolute cosine to vertical is
	/// below it, so 0.8 accepts any direction whose vertical component exceeds 0.2 of its length.
	/// </summary>
	public float Angle	 = .8f;

    public AnimationClip AnimationHooked;
    public AnimationClip AnimationHookStand;
    public AnimationClip AnimationHookRelease;
    public AnimationClip AnimationStand;

    [MQ]
	public float HookWidth	 = 10;
	[MQ]
	public float HookHeight 	 = 9;
	[MQ]
	public float HookCenterX 	 = 0;
	[MQ]
	public float HookCenterY 	 = -3;

	/// <summary>
	/// Both are found in Start by child name, so they stay null before Start runs.
	/// </summary>
	Transform 	_hook;
	Collider   _hookZone;

    AnimationController _animationController;
    ObjectUniqueId _objectUniqueId;

    public Transform HookPoint
    {
        get
        {
            return _hook;
        }
    }

    public Collider HookCollider
    {
        get
        {
            return _hookZone;
        }
    }

	void Start()
	{
		_hook = gameObject.transform.FindChild("Hook");
		_hookZone = gameObject.transform.FindChild("HookZone").collider;
		
		BoxCollider box = _hookZone.GetComponent<BoxCollider>();
		// Width and height come from the tunable fields, while depth is fixed at 5 units.
		box.size = new Vector3(HookWidth, HookHeight, 5);
		box.center = new Vector3(HookCenterX, HookCenterY, 0);

        _animationController = GetComponent<AnimationController>();
        _objectUniqueId = GetComponent<ObjectUniqueId>();

        if (_animationController != null)
        {
            // The names given here are the ones PlayAnimationHook, OnSyncEvent and the
            // playing-animation checks refer to.
            _animationController.RegisterAnimation(gameObject.animation);
            _animationController.AddAnim(AnimationStand, "hookStand", WrapMode.Loop);
            _animationController.AddAnim(AnimationHooked, "hooked", WrapMode.Once);
            _animationController.AddAnim(AnimationHookStand, "hookedStand", WrapMode.Loop);
            _animationController.AddAnim(AnimationHookRelease, "hookRelease", WrapMode.Once);
        }
	}

	public void DisplayInteractiveKey(bool display, Transform avatarTransform)
	{
		Vector3 pos = avatarTransform.position;
		// Tests from a point 0.9 units above the avatar's origin rather than at its feet.
		pos.y = pos.y + .9f;

		bool displayKey = ((display == true) && 
                           ((CanHookOn(pos, true) == true) ||
							(CanHookOn(pos, false) == true)));

		GameFlow.HUDWindow.InteractionKey.DisplayKey(displayKey, this, avatarTransform);
	} 

	public bool CanHookOn(Vector3 avatarPosition, bool hookDown)
	{
        // Without this ability access the hook is never usable, which also hides the interaction
        // key.
        if (PlayerAbilityAccessTracker.DoesPlayHaveAbilityAccess(PlayerAbilityAccessTracker.Abilities.CHIMFOO_ABILITY) == false)
        {
            return false;
        }

		Vector3 direction = avatarPosition - _hook.position;
        direction.Normalize();
		
        Vector3 hookDirection = new Vector3(0, -1, 0);
		if (hookDown == true)
		{
			hookDirection.y = 1;
		}

        float dot = Vector3.Dot(direction, hookDirection);
		// Example: an avatar straight below gives an absolute dot of 1 and a score of 0, which
		// passes; one level with the hook gives 0 and a score of 1, which fails for any Angle up
		// to 1.
		if ((1 - Mathf.Abs(dot)) < Angle)
		{
            return true;
		}

        return false;
	}

    public void PlayAnimationHook(bool play)
    {
        if ((_animationController != null) &&
            (AnimationHooked != null))
        {
            string id = string.Empty;

            if (_objectUniqueId != null)
            {
                id = _objectUniqueId.ObjectId;
            }
            else
            {
                // Without an ObjectUniqueId, the object name is used as the sync id.
                id = this.name;
            }

            if (play == true)
            {
                // Skips when the hooked pair is already playing, so repeated calls neither restart
                // the animation nor push duplicate events.
                if ((_animationController.CurrentlyPlayingAnimationName != "hooked") &&
                   (_animationController.CurrentlyPlayingAnimationName != "hookedStand"))
                {
                    // Play the Cross Fade animation
                    _animationController.CrossFade("hooked", 0.1f);
                    _animationController.CrossFadeQueued("hookedStand", 0.1f);

                    // Only the one-shot animation name is sent; receivers queue the looping pose
                    // themselves in OnSyncEvent.
                    Animation_SyncEvent evt = new Animation_SyncEvent(id, Clock.time, false, "hooked", 
                                                                      1, 0, 0);
                    GameFlow.RoomManager.PushEventInServerQueue(evt);
                }
            }
            else
            {
                if ((_animationController.CurrentlyPlayingAnimationName != "hookRelease") &&
                   (_animationController.CurrentlyPlayingAnimationName != "hookStand"))
                {
                    // Play the Cross Fade animation
                    _animationController.CrossFade("hookRelease", 0.1f);
                    _animationController.CrossFadeQueued("hookStand", 0.1f);

                    Animation_SyncEvent evt = new Animation_SyncEvent(id, Clock.time, false, "hookRelease",
                                                                      1, 0, 0);
                    GameFlow.RoomManager.PushEventInServerQueue(evt);
                }
            }
        }
    }

    void OnSyncEvent(SyncEvent receivedEvent)
    {
        if ((_animationController != null) &&
            (receivedEvent.Type == SyncEvent.EventType.Animation))
        {
            Animation_SyncEvent evt = new Animation_SyncEvent(receivedEvent);

            if (evt.AnimName == "hooked")
            {
                // Play the Cross Fade animation
                _animationController.CrossFade("hooked", 0.1f);
                _animationController.CrossFadeQueued("hookedStand", 0.1f);
            }
            else if (evt.AnimName == "hookRelease")
            {
                // Play the Cross Fade animation
                _animationController.CrossFade("hookRelease", 0.1f);
                _animationController.CrossFadeQueued("hookStand", 0.1f);
            }
        }
    }
}
