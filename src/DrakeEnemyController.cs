/*
 * Tracks a drake enemy's immunity and spin flags. Each flag is tied to a particle effect that
 * plays when the flag turns on and stops when it turns off. A deflected projectile or melee hit
 * plays a deflection sound and effect.
 */
using UnityEngine;

[AddComponentMenu("Characters/Controllers/DrakeEnemyController")]
public class DrakeEnemyController : AIStateMachine
{
	//Effects Stuff
	public string InvincibilityFX;
	public string DeflectFX;
	public string SpinFX;
	public string ProjectileDeflectionSound;

	private bool _isImmune = true;
	/// <summary>
	/// Starts true, so the SetIsSpinning(false) call in Start takes effect and stops SpinFX at
	/// startup.
	/// </summary>
	private bool _isSpinning = true;

	public override void Start () 
	{
		base.Start();
		SetIsSpinning(false);
	}

	public void SetIsImmune(bool immune)
	{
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

	public void SetIsSpinning(bool spinning)
	{
		// Calls with the current value do nothing, so an effect is never restarted or stopped
		// twice.
		if(spinning != _isSpinning)
		{
			_isSpinning = spinning;
			
			if (_isSpinning)
			{
				_particlesController.PlayParticles(SpinFX, transform, -1, transform.position);
			}
			else
			{
				_particlesController.StopParticles(SpinFX);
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
