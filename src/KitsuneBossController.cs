/*
 * Adds the Kitsune boss's visual effects to BossController. Each phase sync dispatches the base's
 * current attack and step to a per-attack handler, which toggles color flashing, spawns and moves
 * dash effects, or shows the rune slave. Update fades the rune slave's tint as it loses health and
 * slides the dash's moving effect between two points over two seconds. The rune slave is looked up
 * by scene object name on phase syncs until it is found.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
[AddComponentMenu("Characters/Controllers/KitsuneController")]
public class KitsuneBossController : BossController
{
	private GameObject _dashBurst;
	private GameObject _movingEffect;
	private Vector3 _movingFXPositionFrom = Vector3.zero;
	private Vector3 _movingFXPositionTo = Vector3.zero;
	private float _movingStartTime;
	private float _movingLenght = 2f;
	private InterObjStatus _runeSlave;
	private MeshRenderer _runeSlaveRenderer;
	private int _runeHealth = 6;
	private int _currentRuneHealth;
	public override void SetPhaseSync(PhaseSync_SyncEvent syncEvent)
	{
		base.SetPhaseSync(syncEvent);
		if (this._runeSlave == null)
		{
			GameObject runeSlaveObject = GameObject.Find("RuneSlaveAIComponent_50");
			if (runeSlaveObject)
			{
				this._runeSlave = runeSlaveObject.GetComponent<InterObjStatus>();
				this._runeSlaveRenderer = runeSlaveObject.transform.GetComponentInChildren<MeshRenderer>();
			}
		}
		// Attack numbers outside 1 to 5 do nothing.
		switch (this._currentAttack)
		{
		case 1:
			this.EnergyBurst(this._currentStep);
			break;
		case 2:
			this.TailLash(this._currentStep);
			break;
		case 3:
			this.BlindingDash(this._currentStep);
			break;
		case 4:
			this.TailSpin(this._currentStep);
			break;
		case 5:
			this.EnergyExplosion(this._currentStep);
			break;
		}
	}
	public override void Update()
	{
		base.Update();
		// Recomputes only when the rune slave's health has changed since the last recorded value.
		if (this._runeSlave && this._runeSlaveRenderer && this._currentRuneHealth != this._runeSlave.Health)
		{
			// Only the first 6 points of damage change the tint, and alpha falls by 21/255 per
			// point. Example: max 10 and health 8 give damage 2 and alpha (6 - 2) * 21 / 255 ≈
			// 0.33. At damage 6 alpha is 0, and past that the tint stays as it was.
			if (this._runeSlave.MaxHealth - this._runeSlave.Health <= this._runeHealth)
			{
				Color color = this._runeSlaveRenderer.materials[0].GetColor("_TintColor");
				color.a = (this._runeHealth - (this._runeSlave.MaxHealth - this._runeSlave.Health)) * 21f / 255f;
				this._runeSlaveRenderer.materials[0].SetColor("_TintColor", new Color(color.r, color.g, color.b, color.a));
			}
			this._currentRuneHealth = this._runeSlave.Health;
		}
		// Zero marks a position as unset. Movement runs only once BlindingDash has set both the
		// start (step 4) and the target (step 2), and step 1 zeroes both. The Slerp factor reaches
		// 1 two seconds after step 2, and Vector3.Slerp clamps it there.
		if (this._movingFXPositionTo != Vector3.zero & this._movingFXPositionFrom != Vector3.zero)
		{
			this._movingEffect.transform.position = Vector3.Slerp(this._movingFXPositionFrom, this._movingFXPositionTo, (Clock.time - this._movingStartTime) / this._movingLenght);
		}
	}
	public void EnergyBurst(int currentStep)
	{
	}
	public void TailLash(int currentStep)
	{
		// Flashing is turned on at step 4 and off at step 2; other steps leave it as it is.
		if (currentStep == 4)
		{
			this._flashColor = true;
		}
		else if (currentStep == 2)
		{
			this._flashColor = false;
		}
	}
	public void TailSpin(int currentStep)
	{
		// Same toggle, with step 2 turning it on and step 1 turning it off.
		if (currentStep == 2)
		{
			this._flashColor = true;
		}
		else if (currentStep == 1)
		{
			this._flashColor = false;
		}
	}
	public void BlindingDash(int currentStep)
	{
		if (currentStep == 4)
		{
			if (this.KeyFX01 != null)
			{
				// Destroyed at once so only one burst instance exists. The new burst is spawned 3
				// units left, 1 up and 5 lower in z from the boss.
				if (this._dashBurst != null)
				{
					UnityEngine.Object.DestroyImmediate(this._dashBurst);
				}
				this._dashBurst = (UnityEngine.Object.Instantiate(this.KeyFX01, new Vector3(base.transform.position.x - 3f, base.transform.position.y + 1f, base.transform.position.z - 5f), Quaternion.identity) as GameObject);
			}
			if (this.KeyFX02 != null)
			{
				this._movingFXPositionFrom = new Vector3(base.transform.position.x, base.transform.position.y + 1f, base.transform.position.z - 5f);
				this._movingEffect = (UnityEngine.Object.Instantiate(this.KeyFX02, this._movingFXPositionFrom, Quaternion.identity) as GameObject);
			}
		}
		else if (currentStep == 3)
		{
			// Step 3 hides the boss mesh and every child particle renderer; step 1 turns them back
			// on.
			this._skinnedMeshRenderer.renderer.enabled = false;
			ParticleRenderer[] particleRenderers = base.transform.GetComponentsInChildren<ParticleRenderer>();
			for (int i = 0; i < particleRenderers.Length; i++)
			{
				ParticleRenderer particleRenderer = particleRenderers[i];
				particleRenderer.renderer.enabled = false;
			}
		}
		else if (currentStep == 2)
		{
			this._movingFXPositionTo = new Vector3(base.transform.position.x, base.transform.position.y + 2f, base.transform.position.z - 5f);
			this._movingStartTime = Clock.time;
		}
		else if (currentStep == 1)
		{
			this._skinnedMeshRenderer.renderer.enabled = true;
			ParticleRenderer[] particleRenderers = base.transform.GetComponentsInChildren<ParticleRenderer>();
			for (int i = 0; i < particleRenderers.Length; i++)
			{
				ParticleRenderer particleRenderer = particleRenderers[i];
				particleRenderer.renderer.enabled = true;
			}
			// Ends the moving effect and clears the markers so Update stops moving it. A second
			// burst is then spawned 1 unit higher than the step 4 burst.
			if (this._movingEffect != null)
			{
				UnityEngine.Object.Destroy(this._movingEffect);
			}
			this._movingFXPositionTo = Vector3.zero;
			this._movingFXPositionFrom = Vector3.zero;
			this._movingStartTime = 0f;
			if (this.KeyFX01 != null)
			{
				if (this._dashBurst != null)
				{
					UnityEngine.Object.DestroyImmediate(this._dashBurst);
				}
				this._dashBurst = (UnityEngine.Object.Instantiate(this.KeyFX01, new Vector3(base.transform.position.x - 3f, base.transform.position.y + 2f, base.transform.position.z - 5f), Quaternion.identity) as GameObject);
			}
		}
	}
	public void EnergyExplosion(int currentStep)
	{
		// Uses _runeSlaveRenderer found during SetPhaseSync. Step 4 shows the rune slave and step
		// 1 hides it.
		if (currentStep == 4)
		{
			this._runeSlaveRenderer.renderer.enabled = true;
		}
		else if (currentStep == 1)
		{
			this._runeSlaveRenderer.renderer.enabled = false;
		}
	}
}
