/*
 * Turns health updates for a breakable scene object into visible reactions. SetHealth compares
 * each new value with the previous one and chooses to resist, hurt, break or revive; the first
 * call only marks the object initialized, and breaks it if it starts dead. Break sets the death
 * flags and plays the death effects, then Update polls until the death clip stops before
 * OnDeathSequenceOver spawns leftovers and destroys or hides the object. Start must run first,
 * because it fetches the components and registers every clip name the reactions cross-fade to.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

[AddComponentMenu("GameObjects/Breakables/BreakableObjStatus")]
[RequireComponent(typeof(BoxCollider))]
[RequireComponent(typeof(AnimationController))]
[RequireComponent(typeof(BreakableEventController))]
public class BreakableObjStatus : InterObjStatus, IFlashableObject
{
	[MQAttributeSerializePrefabValue]
	public int NbOfHitToBreak;
	public AnimationClip AnimationDeath;
	public AnimationClip AnimationDead;
	public Mesh BrokenMesh;
	public string DeathFX;
	public string HitFX;
	public AnimationClip AnimationHit;
	public string HitSFX;
	public AnimationClip AnimationDamaged;
	public GameObject[] SpawningPrefabs;
	public bool HideOnDeath;
	public bool BreakableHealthBar;
	[MQ]
	public string OnKillMessageReceiver = string.Empty;
	[MQ]
	public bool EnemyTarget;
	private AnimationController _animationController;
	private ParticlesController _particlesController;
	private BoxCollider _boxCollider;
	private CameraScript _cameraScript;
	/// <summary>
	/// _dead is what IsDead reports; _deathSequenceStarted stays true only until Update sees the
	/// death clip finish.
	/// </summary>
	private bool _dead;
	private bool _deathSequenceStarted;
	public bool BreakOnDeath = true;
	public List<AnimationClip> AnimationsHurt = new List<AnimationClip>();
	public List<AnimationClip> AnimationsDamaged = new List<AnimationClip>();
	private SoundController _soundController;
	/// <summary>
	/// False until the first SetHealth call; that call sets up state without playing any reaction.
	/// </summary>
	private bool _initialized;
	/// <summary>
	/// Lets the single AnimationDamaged clip play only once, on the first hurt at or below half
	/// health.
	/// </summary>
	private bool _damaged;
	public bool DestroyOnDeath = true;
	private Renderer _renderer;
	private MeshFilter _meshFilter;
	public Action<int, int> OnHurt;
	[MQ]
	public bool LocalCollision = true;
	private FlashableObject _flashableObject = new FlashableObject();

	public bool IsDead
	{
		get
		{
			return _dead;
		}
	}

	public void ISetColor(Color color)
	{
		SetColor(color);
	}

	/// <summary>
	/// Expects health, max health and generic level as invariant-culture integers. With fewer than
	/// three args nothing changes, and a non-numeric arg makes int.Parse throw.
	/// </summary>
	public void OnInitData(List<string> args)
	{
		LogFacade.debug(LogFacade.Context.Breakable, "BreakableObjStatus.OnInitData " + base.gameObject.name, base.gameObject);
		if (args.Count < 3)
		{
			return;
		}
		int health = int.Parse(args[0], CultureInfo.InvariantCulture);
		MaxHealth = int.Parse(args[1], CultureInfo.InvariantCulture);
		GenericLevel = int.Parse(args[2], CultureInfo.InvariantCulture);
		if (_enemyLifeBar != null)
		{
			_enemyLifeBar.ChooseBackground(GenericLevel, Stars);
		}
		// Damage is the missing health, e.g. args "3" and "8" give health 3 and damage 5. Origin
		// "Init" means an already initialized object stores the values without a reaction.
		SetHealth("Init", health, MaxHealth - health);
		ObjectUniqueId objectUniqueId = GetComponent<ObjectUniqueId>();
		if (objectUniqueId != null)
		{
			GameFlow.RoomManager.PushEventInLocalQueue(new AiHealth_SyncEvent(objectUniqueId.ObjectId, 0f, health, 0, -1, -1, "Init", false, true));
		}
	}

	/// <summary>
	/// Runs before Start, so base.Start already sees whether this object wants a life bar.
	/// </summary>
	protected new virtual void Awake()
	{
		UseHealthBar = BreakableHealthBar;
	}

	public override void Start()
	{
		base.Start();
		_particlesController = GetComponent<ParticlesController>();
		_soundController = GetComponent<SoundController>();
		_cameraScript = GetComponent<CameraScript>();
		_boxCollider = GetComponent<BoxCollider>();
		_meshFilter = GetComponentInChildren<MeshFilter>();
		_renderer = GetComponentInChildren<SkinnedMeshRenderer>();
		if (_renderer == null)
		{
			_renderer = GetComponentInChildren<MeshRenderer>();
		}
		if (_soundController != null && _soundController.SoundName.Count > 0)
		{
			_soundController.AddSoundBank(_soundController.SoundName[0]);
		}
		_animationController = GetComponent<AnimationController>();
		// Registers the legacy Animation component; the names added below are the ones Resist,
		// Break and Hurt cross-fade to.
		_animationController.RegisterAnimation(base.gameObject.animation);
		_animationController.AddAnim(AnimationDeath, "death", WrapMode.ClampForever);
		_animationController.AddAnim(AnimationDead, "dead", WrapMode.Loop);
		_animationController.AddAnim(AnimationDamaged, "damaged", WrapMode.ClampForever);
		_animationController.AddAnim(AnimationHit, "Hit", WrapMode.ClampForever);
		// Hurt clips are named Hurt0, Hurt1 and so on and play once; the matching Damaged clips
		// loop, and Hurt pairs them by index.
		for (int i = 0; i < AnimationsHurt.Count; i++)
		{
			_animationController.AddAnim(AnimationsHurt[i], "Hurt" + i, WrapMode.ClampForever);
		}
		for (int j = 0; j < AnimationsDamaged.Count; j++)
		{
			_animationController.AddAnim(AnimationsDamaged[j], "Damaged" + j, WrapMode.Loop);
		}
		EnableCollision(true);
	}

	private void Update()
	{
		_flashableObject.Update(Time.deltaTime);
		// With no death clip, or when BreakOnDeath is false and no clip was started, the sequence
		// ends on the frame after Break.
		if (_deathSequenceStarted && (AnimationDeath == null || !_animationController.IsPlaying("death")))
		{
			_deathSequenceStarted = false;
			OnDeathSequenceOver();
		}
	}

	/// <summary>
	/// Checks run in order: unchanged health resists, a drop to zero or below breaks, any other
	/// drop hurts, and a rise from exactly 0 revives. E.g. 5→5 resists, 2→0 breaks, 5→3 hurts, 0→4
	/// revives; a rise from a positive value such as 3→6 is only stored.
	/// </summary>
	public void SetHealth(string origin, int health, int damage)
	{
		int previousHealth = Health;
		Health = health;
		Damage = damage;
		if (!_initialized)
		{
			InitializeHealth();
		}
		else if (origin != "Init")
		{
			if (previousHealth == Health)
			{
				Resist();
			}
			else if (Dead() && !_dead)
			{
				Break();
			}
			else if (Health < previousHealth)
			{
				Hurt();
			}
			else if (previousHealth < Health && previousHealth == 0)
			{
				Revive();
			}
		}
	}

	private void InitializeHealth()
	{
		_initialized = true;
		if (Dead())
		{
			Break();
		}
	}

	private void Resist()
	{
		if (AnimationHit != null)
		{
			string currentlyPlayingAnimationName = _animationController.CurrentlyPlayingAnimationName;
			_animationController.CrossFade("Hit", 0.1f);
			// Only a looping clip is queued back, and only when nothing else is queued, so an idle
			// loop resumes after the hit.
			if (!_animationController.IsAnimQueued() && !string.IsNullOrEmpty(currentlyPlayingAnimationName) && _animationController.GetWrapMode(currentlyPlayingAnimationName) == WrapMode.Loop)
			{
				_animationController.CrossFadeQueued(currentlyPlayingAnimationName, 0.1f);
			}
		}
		if (!string.IsNullOrEmpty(HitFX))
		{
			_particlesController.PlayParticles(HitFX, base.transform, -1, base.transform.position);
		}
	}

	private void Break()
	{
		// Both flags are set before the message, so receivers of OnObjectDeath already see IsDead
		// as true.
		_deathSequenceStarted = true;
		_dead = true;
		SendMessage("OnObjectDeath", null, SendMessageOptions.DontRequireReceiver);
		// Without BreakOnDeath only the flags and the message change; Update still runs the
		// end-of-death step.
		if (BreakOnDeath)
		{
			EnableCollision(false);
			if (AnimationDeath != null)
			{
				_animationController.CrossFade("death", 0.1f);
			}
			if (AnimationDead != null)
			{
				_animationController.CrossFadeQueued("dead", 0.1f);
			}
			if (BrokenMesh != null && _meshFilter != null)
			{
				_meshFilter.mesh = BrokenMesh;
			}
			if ((bool)_soundController && _soundController.SoundName.Count > 0 && !string.IsNullOrEmpty(_soundController.SoundName[0]))
			{
				_soundController.PlaySound(_soundController.SoundName[0], base.transform, -1, false, 1f);
			}
			if (_particlesController != null && !string.IsNullOrEmpty(DeathFX))
			{
				_particlesController.StopAllParticles();
				_particlesController.PlayParticles(DeathFX, base.transform, -1, base.transform.position);
			}
		}
	}

	protected virtual void Hurt()
	{
		_flashableObject.Start(2, Color.white, Color.red, 0.1f, this, false, false, null);
		SendMessage("OnHurt", null, SendMessageOptions.DontRequireReceiver);
		if (!string.IsNullOrEmpty(HitSFX))
		{
			_soundController.PlaySound(HitSFX, base.transform, -1, true, 1f);
		}
		// A single AnimationDamaged clip takes priority over the hurt lists.
		if (AnimationDamaged != null)
		{
			if (AtHalfHealth() && !_damaged)
			{
				_damaged = true;
				_animationController.CrossFade("damaged", 0.1f);
			}
		}
		else if (AnimationsHurt.Count > 0)
		{
			int hurtState = GetHurtState();
			// Both lists need an entry for this state, since each Hurt clip is followed by its
			// Damaged loop.
			if (hurtState < AnimationsHurt.Count && hurtState < AnimationsDamaged.Count)
			{
				_animationController.CrossFade("Hurt" + hurtState, 0.1f);
				_animationController.CrossFadeQueued("Damaged" + hurtState, 0.1f);
			}
		}
		if (OnHurt != null)
		{
			OnHurt(Health, MaxHealth);
		}
	}

	/// <summary>
	/// Clearing both flags also cancels an end-of-death step that Update has not yet run, then the
	/// object is shown and made solid again.
	/// </summary>
	private void Revive()
	{
		_dead = false;
		_deathSequenceStarted = false;
		DisplayObject(true);
		EnableCollision(true);
		SendMessage("OnObjectRevive", null, SendMessageOptions.DontRequireReceiver);
	}

	private void OnDeathSequenceOver()
	{
		if (_cameraScript != null)
		{
			_cameraScript.StartCameraScript();
		}
		GameObject[] spawningPrefabs = SpawningPrefabs;
		foreach (GameObject prefab in spawningPrefabs)
		{
			GameObject leftover = (GameObject)UnityEngine.Object.Instantiate(prefab, Vector3.zero, Quaternion.identity);
			leftover.transform.parent = base.gameObject.transform;
		}
		// DestroyOnDeath wins over HideOnDeath; with neither set, the object stays visible in its
		// broken state.
		if (DestroyOnDeath)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
		else if (HideOnDeath)
		{
			DisplayObject(false);
		}
	}

	/// <summary>
	/// Uses float division, so 4 of 8 gives 0.5 and counts as half health.
	/// </summary>
	private bool AtHalfHealth()
	{
		return (float)Health / MaxHealth <= 0.5f;
	}

	/// <summary>
	/// Splits MaxHealth into equal bands, one per hurt clip, with lower health giving a higher
	/// index; callers check that the list is non-empty. E.g. MaxHealth 9 with 3 clips gives
	/// bandSize 3, and health 7, 4 and 1 give states 0, 1 and 2.
	/// </summary>
	private int GetHurtState()
	{
		int bandSize = Mathf.Max(1, MaxHealth / AnimationsHurt.Count);
		return AnimationsHurt.Count - Health / bandSize - 1;
	}

	private void DisplayObject(bool display)
	{
		if (_renderer != null)
		{
			_renderer.enabled = display;
		}
	}

	/// <summary>
	/// A trigger collider reports overlaps but does not block, so only an alive object with
	/// LocalCollision set is solid.
	/// </summary>
	private void EnableCollision(bool enable)
	{
		if (_boxCollider != null)
		{
			_boxCollider.isTrigger = !(enable && LocalCollision);
		}
	}

	private void SetColor(Color color)
	{
		if (_renderer != null)
		{
			for (int i = 0; i < _renderer.materials.Length; i++)
			{
				if (_renderer.materials[i] != null)
				{
					_renderer.materials[i].color = color;
				}
			}
		}
	}
}
