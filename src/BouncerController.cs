/*
 * Provides bounce velocities and a direction test for a bouncer, and plays its bounce animation
 * and sound. AvatarBounceCallback plays the sound and pushes an "ActivateBouncing" animation sync
 * event to RoomManager. OnSyncEvent replays the clip and sound for received animation events. If a
 * ProceduralBounce component is present or there is no AnimationController, OnSyncEvent instead
 * sends DoProceduralBounce. Bounce360 replaces the fixed up-or-down impulse with one aimed away
 * from the collider center, for sphere colliders or X-axis capsules.
 */
using UnityEngine;
using A2m.Server;

[AddComponentMenu("GameObjects/Bouncers/BouncerController")]
[RequireComponent(typeof(AnimationController))]
public class BouncerController : DataComponentAccessor
{
	[MQ]
	public float BounceVerticalVelocity = 20.0f;
	
	[MQ]
	public float BounceHorizontalVelocity = 3.0f;

	[MQ]
	public float BounceHorizontalInputVelocity = 6.5f;

	public bool Bounce360;

	public AnimationClip AnimationBouncing;
	public AnimationClip AnimationStand;

    public string BouncingSound = string.Empty;

	public bool DebugLocalAnim;

	private AnimationController _animationController;
	private SoundController _soundController;

	private SphereCollider _sphereCollider;
	private CapsuleCollider _capsuleCollider;
	
	private bool _procedural;
	
	public void Awake()
	{
		// OnSyncEvent checks this flag so that procedural bouncers skip clip playback.
		if (gameObject.GetComponent<ProceduralBounce>() != null)
			_procedural = true;
		
		_animationController = GetComponent<AnimationController>();
		_soundController = GetComponent<SoundController>();
	}
	
	public void Start()
	{
		if (_animationController != null && gameObject.animation)
			_animationController.RegisterAnimation(gameObject.animation);

		if (_soundController != null)
		{
			_soundController.AddSoundBank(BouncingSound);
		}

		_sphereCollider = GetComponent<SphereCollider>();
		_capsuleCollider = GetComponent<CapsuleCollider>();
		
		if (_animationController != null)
		{
			_animationController.AddAnim(AnimationBouncing, "ActivateBouncing", WrapMode.Once);
			// The stand loop starts only when AddAnim reports success for it.
			if (_animationController.AddAnim(AnimationStand, "StandBouncer", WrapMode.Loop))
				_animationController.CrossFade("StandBouncer", 0.2f);
		}
	}
	
	/// <summary>
	/// Returns (horizontal, vertical). For a sphere, the normal runs from the center to the hit
	/// point, flattened to XY. With defaults, a hit straight right gives (3, 0), and a hit 45°
	/// up-right gives about (2.12, 14.14).
	/// </summary>
	public Vector2 GetBounceVelocity(Vector3 hitPos)
	{
		if (Bounce360)
		{
			if (_sphereCollider)
			{
				Vector3 normal = hitPos-_sphereCollider.bounds.center;
				normal.z = 0.0f;
				normal.Normalize();
				
				return new Vector2(Vector3.Dot(normal, Vector3.right)*BounceHorizontalVelocity,
				                   Vector3.Dot(normal, Vector3.up)*BounceVerticalVelocity);
			}
			else if (_capsuleCollider && (_capsuleCollider.direction ==  0))
			{
				// For a capsule along X, a hit within half the height of the center on X bounces
				// straight up or down. Past that, the normal is measured from the point half the
				// height out on the hit side.
				if (Mathf.Abs(hitPos.x - _capsuleCollider.bounds.center.x) < (_capsuleCollider.height/2.0f))
				{
					return new Vector2(0.0f, hitPos.y > _capsuleCollider.bounds.center.y ? BounceVerticalVelocity : -BounceVerticalVelocity);
				}
				else
				{
					Vector3 normal = new Vector3();
					if (hitPos.x > _capsuleCollider.bounds.center.x)
					{
						normal = hitPos - new Vector3(_capsuleCollider.bounds.center.x + (_capsuleCollider.height/2.0f), _capsuleCollider.bounds.center.y, 0.0f);
					}
					else
					{
						normal = hitPos - new Vector3(_capsuleCollider.bounds.center.x - (_capsuleCollider.height/2.0f), _capsuleCollider.bounds.center.y, 0.0f);
					}
					normal.z = 0.0f;
					normal.Normalize();
				
					return new Vector2(Vector3.Dot(normal, Vector3.right)*BounceHorizontalVelocity,
				                   Vector3.Dot(normal, Vector3.up)*BounceVerticalVelocity);
				}
			}
		}

		// This fallback is used when Bounce360 is off or no suitable collider exists. An
		// upside-down bouncer with up.y = -1 gives (3, -20).
		return new Vector2(BounceHorizontalVelocity, Mathf.Sign(transform.up.y)*BounceVerticalVelocity);
	}

	public float GetHorizontalSign()
	{
		// Returns 0 when the bouncer's up is nearly vertical (|x| <= 0.1), otherwise the sign of
		// up.x.
		return Mathf.Abs(transform.up.x) > 0.1f ? Mathf.Sign(transform.up.x) : 0.0f;
	}

	public void AvatarBounceCallback()
	{
		// Uses the ObjectUniqueId if one is present, otherwise the GameObject name.
		string objectID = string.Empty;
		ObjectUniqueId objUnique = GetComponent<ObjectUniqueId>();

		if (objUnique != null)
		{
			objectID = objUnique.ObjectId;
		}
		else
		{
			objectID = name;
		}

		// Without DebugLocalAnim, the clip is not played here; only the sync event below is
		// pushed.
		if (DebugLocalAnim && _animationController != null && AnimationBouncing != null)
		{
			_animationController.CrossFade("ActivateBouncing", 0.1f);
			if (AnimationStand != null)
			{
				_animationController.PlayQueued("StandBouncer");
			}
		}
		
		Animation_SyncEvent	evt = new Animation_SyncEvent(objectID, Clock.time, false, "ActivateBouncing", 1.0f, 0.0f, 0.0f);
		GameFlow.RoomManager.PushEvent(evt);
		
		if (_soundController != null)
		{
			_soundController.PlaySound(BouncingSound, transform, -1, true);
		}
	}
	
	private void OnSyncEvent(SyncEvent receivedEvent)
	{
		if (receivedEvent.Type == SyncEvent.EventType.Animation)
		{
			Animation_SyncEvent	animEvent = new Animation_SyncEvent(receivedEvent);
			// A procedural bouncer or one without an animation controller delegates to
			// DoProceduralBounce. If nothing receives the message, no error is raised.
			if (_animationController != null && !_procedural)
			{
				if (_animationController.IsAnimationAdded(animEvent.AnimName))
				{
					if (AnimationBouncing != null && animEvent.AnimName == "ActivateBouncing")
					{
						if (_soundController != null)
						{
							_soundController.PlaySound(BouncingSound, transform, -1, true);
						}
						
						_animationController.CrossFade(animEvent.AnimName, 0.1f);
						if (AnimationStand != null)
						{
							_animationController.CrossFadeQueued("StandBouncer", 0.1f);
						}
					}
				}
			}
			else
			{
				gameObject.SendMessage("DoProceduralBounce", SendMessageOptions.DontRequireReceiver);
			}
		}
	}
	
	public bool CanBounceOn(Vector3 hitPos, float velX, float velY)
	{	
		// If both velocity components are under 0.1, the bounce is always allowed. Otherwise it is
		// allowed only when the motion runs against the normal (dot <= 0). On an upright bouncer,
		// falling at (0, -5) passes and rising at (0, 5) fails.
		if (Mathf.Abs(velX) < 0.1f && Mathf.Abs(velY) < 0.1f)
		{
			//	FIRST BOUNCE = FIXED NORMAL
			return true;
		}
		
		Vector3 normal = new Vector3(0, Mathf.Sign(transform.up.y), 0);
		Vector3 motion = new Vector3(velX, velY, 0);
		
		motion.Normalize();

		if (Bounce360)
		{
			if (_sphereCollider)
			{
				// With Bounce360 but neither collider present, the normal stays the fixed vertical
				// one.
				normal = hitPos - _sphereCollider.bounds.center;
			}
			else if (_capsuleCollider)
			{
				normal = hitPos - _capsuleCollider.bounds.center;
			}

			normal.z = 0.0f;
			normal.Normalize();
		}
		
		if (Vector3.Dot(normal, motion) <= 0.0f)
		{
			return true;
		}
		
		return false;
	}
}
