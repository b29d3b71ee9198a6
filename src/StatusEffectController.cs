/*
 * Base component for a status effect and its lifecycle. A prefab copy serves as a template:
 * StatusEffectHit writes the sound and particle names onto it, clones it, and calls Init on the
 * clone. Init attaches the clone to the target, starts the sounds and calls the StatusEffectIn
 * hook. Each frame, Update runs StatusEffectLoop, which handles warning flashes and the end of
 * zero-duration effects, and keeps the effect on a joint. OnDestroy runs the StatusEffectOut hook
 * once, fades the effects, stops the sounds and stamps a time. The game object is removed 5
 * seconds after that stamp. Subclasses override the In, Loop and Out hooks.
 */
using UnityEngine;
using System.Collections.Generic;
using A2m.Server;
using EffectDefines;

public class StatusEffectController : MonoBehaviour
{
	// FX
	public string ActivationFX;
	public string ActiveFX;

	// Sounds
	public string ActivateSFX;
	public string ActiveSFX;
	public string WarningSFX;

	public bool PositiveEffect = false;
	public Texture2D UIEffectTexture = null;

	protected GameObject _attachedTo;
	/// <summary>
	/// Seconds after the start at which the warning flash begins. A value of 0 or less turns the
	/// warning off.
	/// </summary>
	protected int _effectWarningTime;
	/// <summary>
	/// A value of 0 makes the effect end itself after 10 seconds. A value of -1 keeps the player's
	/// hurt state from starting in StatusEffectIn.
	/// </summary>
	protected int _effectDuration;
	protected int _effectValue;
	protected ItemEffectType _effectType;
	public string PrefabFrom = null;
	protected bool _applyed;

	protected bool _warningStarted = false;
    protected SoundController _soundController;

	/// <summary>
	/// A value of -1 means the effect is not timed, or that the zero-duration end has already
	/// fired. StatusEffectLoop checks for this value.
	/// </summary>
	protected float _effectStartTime = -1f;
	/// <summary>
	/// Stays at -1 until OnDestroy runs. A positive value starts the 5-second countdown in
	/// UpdateNow.
	/// </summary>
	protected float _destroyStartTime = -1f;

	/// <summary>
	/// When this is set, UpdateNow moves the effect to the joint each frame instead of parenting
	/// it.
	/// </summary>
	protected Transform _linkedToJoint = null;

	protected bool alreadyDestroyed = false;

    protected EnemyController _enemyController = null;

    void Awake()
    {
    }

	public GameObject StatusEffectHit (GameObject hitObj, string prefabFrom, ItemEffectType effectType, int effectValue, int effectDuration, int effectWarning)
	{
		// The sound and particle lists are written to this template component before Instantiate,
		// so the clone is made with these lists already set.
		SoundController soundController = GetComponent<SoundController>(); 
		if (soundController != null)
		{
			soundController.SoundName = new List<string>();
			soundController.SoundName.Add(ActivateSFX);
			soundController.SoundName.Add(ActiveSFX);
			soundController.SoundName.Add(WarningSFX);
		}

		ParticlesController particlesController = GetComponent<ParticlesController>(); 
		if (particlesController != null)
		{
			particlesController.PrefabParticles = new List<string>();

			if (!string.IsNullOrEmpty(ActivationFX))
				particlesController.PrefabParticles.Add(ActivationFX);
			if (!string.IsNullOrEmpty(ActiveFX))
				particlesController.PrefabParticles.Add(ActiveFX);
		}

		// The clone, not this template, receives Init and is attached to hitObj. The template
		// stays where it is.
		GameObject instanced = (GameObject) Instantiate(gameObject, Vector3.zero, Quaternion.identity); 
		
		StatusEffectController statusEffect = instanced.GetComponent<StatusEffectController>();
		statusEffect.Init (hitObj, prefabFrom, effectType, effectValue, effectDuration, effectWarning);
		
		return instanced;
	}
	
	public bool Init (GameObject attachTo, string prefabFrom, ItemEffectType effectType, int effectValue, int duration, int warningTime)
	{
		_effectStartTime = Time.time;

		_attachedTo = attachTo;

		_effectDuration = duration;
		_effectValue = effectValue;
		_effectType = effectType;
		_effectWarningTime = warningTime;
		PrefabFrom = prefabFrom;

        _enemyController = _attachedTo.GetComponent<EnemyController>();

		// A character with a SlaveController and an ActiveFX follows its ParticlesController's
		// default joint. This expects that component to exist. Any other target gets this object
		// parented at its position instead.
		if (attachTo.GetComponent<SlaveController>() != null && !string.IsNullOrEmpty(ActiveFX))
		{
			ParticlesController particlesController = attachTo.GetComponent<ParticlesController>();
			_linkedToJoint = particlesController.DefaultParticlesJoints;
		}
		else
		{
			this.transform.position = _attachedTo.transform.position;
			this.transform.parent = _attachedTo.transform;
		}

		_soundController = GetComponent<SoundController>(); 
		if (_soundController != null)
		{
			if (!string.IsNullOrEmpty(ActivateSFX))
			{
				_soundController.AddSoundBank(ActivateSFX);
				_soundController.PlaySound(ActivateSFX, _attachedTo.transform, -1);
			}
			if (!string.IsNullOrEmpty(ActiveSFX))
			{
				_soundController.AddSoundBank(ActiveSFX);
				_soundController.PlaySound(ActiveSFX, _attachedTo.transform, -1);
			}
			
			if (!string.IsNullOrEmpty(WarningSFX))
				_soundController.AddSoundBank(WarningSFX);
		}
		
		alreadyDestroyed = false;
		
		// Runs after all fields are set, because overrides read _attachedTo, _effectType and
		// PrefabFrom. The UpdateNow call after it runs the first loop without waiting a frame.
		StatusEffectIn();
		
		UpdateNow();
		
		return true;
	}
	
	void Update ()
	{
		UpdateNow();

        // ensure proper destruction
        if (!alreadyDestroyed && _enemyController != null && _enemyController.IsDead)
            OnDestroy();
    }
	
	void UpdateNow()
	{
		if (!alreadyDestroyed)
		{
			StatusEffectLoop();

			if (_linkedToJoint != null)
			{
				transform.position = _linkedToJoint.position;
			}
		}
			
		// Destroy this controller
		if (_destroyStartTime > 0 && Time.time - _destroyStartTime > 5f)
			Destroy(this.gameObject);
	}
	
	protected virtual void StatusEffectIn ()
	{
		if (_attachedTo != null)
		{
			SlaveController slaveController = _attachedTo.GetComponent<SlaveController>();
			EnemyController enemyController = _attachedTo.GetComponent<EnemyController>();
			
			// The local player is hurt only by a damage effect whose duration is not -1. An enemy
			// gets ApplyStatusFX(true), which StatusEffectOut pairs with ApplyStatusFX(false).
			if (slaveController && slaveController.CharacterName.Equals(GameGlobals.CharacterInfos.PlayerInfos.Character.Name))
			{
				if (  GameFlow.PlayerController != null && _effectDuration != -1 && StatusEffects.IsDamageEffect(_effectType) )
					GameFlow.PlayerController.StateHurt.GoToHurt(PrefabFrom, _effectType);
			}
			else if (enemyController != null)
			{
				enemyController.ApplyStatusFX(_effectType, true);
			}
		}
	}
	
	protected virtual void StatusEffectLoop ()
	{
		// Fires once the time since start exceeds the warning time. The effect needs a nonzero
		// duration, a live start time and a positive warning time.
		if (_effectDuration != 0 && _effectStartTime != -1f && _effectWarningTime > 0 && Time.time - _effectStartTime > _effectWarningTime)
		{
			
			// FLASHING EFFECT
			SlaveController slaveController = _attachedTo.GetComponent<SlaveController>();
			if (!_warningStarted && slaveController != null)
			{
				// Set before the setup below, so the flashing and the switch from ActiveSFX to
				// WarningSFX happen only once.
				_warningStarted = true;
				
				slaveController.SetColor(new Color(1f, 1f, 1f));
				
				// Start flashing
				float flashingTime = 0.25F;
				// Flashes fill the time between the warning and the end. For example, duration 10
				// and warning 7 with 0.25 seconds per flash give 3 / 0.25 = 12 flashes.
				int numFlash = (int)((_effectDuration - _effectWarningTime) / flashingTime);
				slaveController.StartFlashing(numFlash, Color.white, new Color(5f, 5f, 5f, 1f), flashingTime, false);
				
				if (!string.IsNullOrEmpty(ActiveSFX) && _soundController != null)
                    _soundController.StopSoundByName(ActiveSFX);

				if (!string.IsNullOrEmpty(WarningSFX) && _soundController != null)
					_soundController.PlaySound(WarningSFX, _attachedTo.transform, -1);
			}
		}
		
		// We need to auto destroy
		if (_effectDuration == 0 && _effectStartTime != -1f && Time.time - _effectStartTime > 10f)
		{
			// Reset before OnDestroy, so the 10-second end for zero-duration effects fires only
			// once.
			_effectStartTime = -1f;
			OnDestroy();
		}
	}
	
	/// <summary>
	/// Restarts the timer used by the warning and by the 10-second end. It does not clear
	/// _warningStarted.
	/// </summary>
	public void ResetStartTime ()
	{
		_effectStartTime = Time.time;
	}

	protected virtual void StatusEffectOut ()
	{
		if (_attachedTo != null)
		{
			EnemyController enemyController = _attachedTo.GetComponent<EnemyController>();
			
			if (enemyController != null)
			{
				enemyController.ApplyStatusFX(_effectType, false);
			}
		}
	}
	
	/// <summary>
	/// Public, and called from this class. Unity also calls a method with this name when the object
	/// is destroyed. The alreadyDestroyed check keeps StatusEffectOut to one run. The fades, the
	/// stops and the time stamp still run on every call.
	/// </summary>
	public void OnDestroy()
	{
		if (!alreadyDestroyed)
		{
			alreadyDestroyed = true;
			
			StatusEffectOut();
		}
		
		ParticlesController particlesController = GetComponent<ParticlesController>(); 
		if (particlesController != null && !string.IsNullOrEmpty(ActiveFX))
		{
			particlesController.FadeParticles(ActiveFX);
		}

		if (!string.IsNullOrEmpty(ActivateSFX) && _soundController != null)
		{
            _soundController.StopSoundByName(ActivateSFX);
		}
		if (!string.IsNullOrEmpty(ActiveSFX) && _soundController != null)
		{
			_soundController.StopSoundByName(ActiveSFX);
		}
		if (!string.IsNullOrEmpty(WarningSFX) && _soundController != null)
		{
			_soundController.StopSoundByName(WarningSFX);
		}

		// To destroy to child of himself
		_destroyStartTime = Time.time;
	}

}
