/*
 * Keeps a Draicon enemy's immunity flag in step with a looping invincibility effect. Update forces
 * immunity back on every frame that the AIStateWait component is the active state. A deflected
 * projectile or melee hit plays a deflection sound and effect.
 */
using UnityEngine;

[AddComponentMenu("Characters/Controllers/DraiconEnemyController")]
public class DraiconEnemyController : AIStateMachine
{
	//Effects Stuff
	public string InvincibilityFX;
	public string DeflectFX;
	public string ProjectileDeflectionSound;

	private AIStateWait _aiStateWait;

	/// <summary>
	/// Starts true, so the first SetIsImmune(true) does nothing and only a change to false stops
	/// the effect.
	/// </summary>
	private bool _isImmune = true;

	public override void Start () 
	{
		base.Start();

		_aiStateWait = GetComponent<AIStateWait>();
	}

	public override void Update()
	{
		base.Update ();

		bool state_matches = GetActiveState() == _aiStateWait;

		if(state_matches)
		{
			SetIsImmune(true);
		}
	}

	public void SetIsImmune(bool immune)
	{
		// Acting only on a change keeps the per-frame call from Update from restarting the effect.
		if(immune != _isImmune)
		{
			_isImmune = immune;

			if (_isImmune)
			{
				_particlesController.PlayParticles(InvincibilityFX, transform, -1, transform.position);
			}
			else
			{
				_particlesController.StopParticles(InvincibilityFX);
			}
		}
	}

	public void OnProjectileHit(ProjectileHit_SyncEvent syncEvent)
	{
		if (syncEvent.Deflected)
		{
			_soundController.PlaySound(ProjectileDeflectionSound, transform, -1, true);
			_particlesController.PlayParticles(DeflectFX, transform, -1, transform.position);
		}
	}
	
	public void OnMeleeHit(MeleeHit_SyncEvent syncEvent)
	{
		if (syncEvent.Deflected)
		{
			_soundController.PlaySound(ProjectileDeflectionSound, transform, -1, true);
			_particlesController.PlayParticles(DeflectFX, transform, -1, transform.position);
		}
	}

}
