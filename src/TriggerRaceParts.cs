/*
 * Three race parts (a finish line, a torch and a waypoint) each look up a TriggerRace by RaceID
 * through GameFlow.GetSceneObject and register with it once it is found. The lookup is retried
 * every frame until both the scene object and its TriggerRace component exist, so parts may load
 * before the race does. Waypoints and torches report only the player's trigger entries to the
 * race. The race drives the finish line through Activate and Deactivate, which switch its collider
 * between solid and trigger, and calls Reset on torches to make them capturable again.
 */
using LitJson;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("GameObjects/Trigger/TriggerRaceFinishLine")]
public class TriggerRaceFinishLine : DataComponentAccessor
{
	/// <summary>
	/// Name of the scene object carrying the TriggerRace this finish line registers with.
	/// </summary>
	[MQ]
	public string RaceID;
	TriggerRace _triggerRace;
	ParticlesController _particleController;
	[MQ]
	public bool ShouldPlayVFX = true;
	
	// Use this for initialization
	public void Start ()
	{
		_particleController = GetComponent<ParticlesController>();
	}
	
	// Update is called once per frame
	public void Update ()
	{
		// Registration happens at most once per component, because _triggerRace stays set after
		// the first success.
		if(_triggerRace == null)
		{
			GameObject triggerRace = GameFlow.GetSceneObject(RaceID);
			if(triggerRace != null)
			{
				_triggerRace = triggerRace.GetComponent<TriggerRace>();
				if(_triggerRace != null)
				{
					_triggerRace.RegisterFinishLine(this);
				}
			}
		}
		
		// While the collider is solid (after Activate), the first prefab effect is restarted
		// whenever it has stopped. This needs PrefabParticles to hold at least one entry.
		if(ShouldPlayVFX && !collider.isTrigger && !_particleController.IsPlaying(_particleController.PrefabParticles[0]))
		{
			_particleController.PlayParticles(_particleController.PrefabParticles[0], transform, -1, transform.position);
		}
	}
	
	public void Activate()
	{
		// A solid collider blocks the finish; Deactivate turns it back into a trigger volume.
		collider.isTrigger = false;
		if(ShouldPlayVFX)
		{
			_particleController.PlayParticles(_particleController.PrefabParticles[0], transform, -1, transform.position);
		}
	}
	
	public void Deactivate()
	{
		collider.isTrigger = true;
		_particleController.StopAllParticles();
	}
	
	/// <summary>
	/// Returns the ObjectId of an attached ObjectUniqueId, or an empty string when that component
	/// is absent.
	/// </summary>
	public string GetUniqueId()
	{
		ObjectUniqueId objectUniqueId = GetComponent<ObjectUniqueId>();
		if(objectUniqueId != null)
		{
			return objectUniqueId.ObjectId;
		}
		return string.Empty;
	}
}

[AddComponentMenu("GameObjects/Trigger/TriggerRaceTorch")]
public class TriggerRaceTorch : DataComponentAccessor, IFlashableObject
{
	[MQ]
	public string RaceID;
	/// <summary>
	/// Registered under "stand" and "active"; Reset and a capture cross-fade between the two.
	/// </summary>
	public AnimationClip StandAnimationClip;
	public AnimationClip ActiveAnimationClip;
	AnimationController _animationController;
	ParticlesController _particlesController;
	FlashableObject _flashableObject;
	Renderer _renderer;
	TriggerHandler _triggerHandler;
	TriggerRace _triggerRace;
	bool _torchCaptured;
	/// <summary>
	/// Speed passed to every FlashableObject.Start call on this torch.
	/// </summary>
	public float GLOW_SPEED = 0.3f;
	/// <summary>
	/// Holds the renderer's materials as they were before Start swapped in the flashable-shader
	/// copies.
	/// </summary>
	List<Material> _materials = new List<Material>();
	public bool TorchCaptured
	{
		get{ return _torchCaptured; }
	}
	
	// Use this for initialization
	public void Start ()
	{
		_triggerHandler = new TriggerHandler(TriggerEnterCB, null, null);
		_animationController = GetComponent<AnimationController>();
		_particlesController = GetComponent<ParticlesController>();
		_animationController.RegisterAnimation(gameObject.animation);
		_animationController.AddAnim(StandAnimationClip, "stand", WrapMode.ClampForever);
		_animationController.AddAnim(ActiveAnimationClip, "active", WrapMode.ClampForever);
		
		_renderer = GetComponentInChildren<Renderer>();
		_materials.AddRange(_renderer.materials);
		
		// Each material is copied and given the tutorial manager's flashable shader, so ISetColor
		// can drive its "_Emission" colour.
		Material[] copiedMaterial = new Material[_renderer.materials.Length];
		for (int i = 0; i < copiedMaterial.Length; i++)
		{
			copiedMaterial[i] = new Material(_renderer.materials[i]);
			copiedMaterial[i].shader = GameFlow.TutorialManager.FlashableShaderMat.shader;
		}
		_renderer.materials = copiedMaterial;
		
		_flashableObject = new FlashableObject();
		// The idle flash between black and grey starts at once, with int.MaxValue as its first
		// argument.
		_flashableObject.Start(int.MaxValue, Color.black, Color.grey, GLOW_SPEED, this);
	}
	
	/// <summary>
	/// Clears the capture flag so the player can capture this torch again, and restores the stand
	/// pose, particles and idle flash as in Start.
	/// </summary>
	public void Reset()
	{
		_torchCaptured = false;
		_animationController.CrossFade("stand", 0.1f);
		_particlesController.StopAllParticles();
		_flashableObject.Start(int.MaxValue, Color.black, Color.grey, GLOW_SPEED, this);
	}
	
	// Update is called once per frame
	public void Update ()
	{
		if(_triggerRace == null)
		{
			GameObject triggerRace = GameFlow.GetSceneObject(RaceID);
			if(triggerRace != null)
			{
				_triggerRace = triggerRace.GetComponent<TriggerRace>();
				if(_triggerRace != null)
				{
					_triggerRace.RegisterTorch(this);
				}
			}
		}
		
		if (_flashableObject != null)
		{
			_flashableObject.Update(Time.deltaTime);
		}
	}
	
	void OnTriggerEnter(Collider hit)
	{
		if(enabled)
		{
			_triggerHandler.OnTriggerEnter(hit);
		}
	}
	
	void OnTriggerStay(Collider hit)
	{
		if(enabled)
		{
			_triggerHandler.OnTriggerStay(hit);
		}
	}
	
	void OnTriggerExit(Collider hit)
	{
		if(enabled)
		{
			_triggerHandler.OnTriggerExit(hit);
		}
	}
	
	/// <summary>
	/// Any collider entering while the torch is uncaptured and registered restarts the flash with
	/// the one-shot grey-to-black arguments. Only the player's own GameObject, matched by instance
	/// ID, captures the torch; the flag then blocks repeat captures until Reset.
	/// </summary>
	protected void TriggerEnterCB(Collider hit)
	{
		if(_triggerRace != null && !_torchCaptured)
		{
			if(hit.gameObject.GetInstanceID() == GameFlow.Player.GetInstanceID())
			{
				_torchCaptured = true;
				_triggerRace.TorchCaptured(this, hit.gameObject);
				_animationController.CrossFade("active", 0.1f);
				_particlesController.PlayParticles("FX_CRS_MiniGameTorch01", transform, -1, transform.position);
			}
			
			_flashableObject.Stop();
			_flashableObject.Start(1, Color.grey, Color.black, GLOW_SPEED, this, true);
		}
	}
	
	public string GetUniqueId()
	{
		ObjectUniqueId objectUniqueId = GetComponent<ObjectUniqueId>();
		if(objectUniqueId != null)
		{
			return objectUniqueId.ObjectId;
		}
		return string.Empty;
	}
	
	#region IFlashableObject implementation
	/// <summary>
	/// Called back by FlashableObject with the current flash colour, which is written to
	/// "_Emission" on every material of the renderer.
	/// </summary>
	public void ISetColor(Color color)
	{
		for (int i = 0; i < _renderer.materials.Length; i++) 
		{
			_renderer.materials[i].SetColor("_Emission", color);
		}
	}
	#endregion
}

[AddComponentMenu("GameObjects/Trigger/TriggerRaceWaypoint")]
public class TriggerRaceWaypoint : DataComponentAccessor
{
	[MQ]
	public string RaceID;
	/// <summary>
	/// Position of this waypoint in the race; the waypoint itself never reads it.
	/// </summary>
	[MQ]
	public int RaceWaypointIndex;
	TriggerHandler _triggerHandler;
	TriggerRace _triggerRace;
	
	
	// Use this for initialization
	public void Start ()
	{
		_triggerHandler = new TriggerHandler(TriggerEnterCB, null, null);
	}
	
	// Update is called once per frame
	public void Update ()
	{
		if(_triggerRace == null)
		{
			GameObject triggerRace = GameFlow.GetSceneObject(RaceID);
			if(triggerRace != null)
			{
				_triggerRace = triggerRace.GetComponent<TriggerRace>();
				if(_triggerRace != null)
				{
					_triggerRace.RegisterWaypoint(this);
				}
			}
		}
	}
	
	void OnTriggerEnter(Collider hit)
	{
		if(enabled)
		{
			_triggerHandler.OnTriggerEnter(hit);
		}
	}
	
	void OnTriggerStay(Collider hit)
	{
		if(enabled)
		{
			_triggerHandler.OnTriggerStay(hit);
		}
	}
	
	void OnTriggerExit(Collider hit)
	{
		if(enabled)
		{
			_triggerHandler.OnTriggerExit(hit);
		}
	}
	
	/// <summary>
	/// Only entries by the player's GameObject, compared by instance ID, are forwarded to the race;
	/// other colliders are ignored.
	/// </summary>
	protected void TriggerEnterCB(Collider hit)
	{
		if(_triggerRace != null)
		{
			if(hit.gameObject.GetInstanceID() == GameFlow.Player.GetInstanceID())
			{
				_triggerRace.WaypointReached(this, hit.gameObject);
			}
		}
	}
	
	public string GetUniqueId()
	{
		ObjectUniqueId objectUniqueId = GetComponent<ObjectUniqueId>();
		if(objectUniqueId != null)
		{
			return objectUniqueId.ObjectId;
		}
		return string.Empty;
	}
}
