/*
 * Each frame pushes the air flow onto particle effects: every ParticleEmitter under each active
 * playing effect gets worldVelocity equal to AirFlowController.CurrentFlow times
 * VelocityMultiplier.
 */
using UnityEngine;

[AddComponentMenu("Scripts/WaterFlowFXController")]
public class WaterFlowFXController : MonoBehaviour
{
	private AirFlowController _airFlowController;

	private ParticlesController _particleController;

	public float VelocityMultiplier = 1f;

	private void Start()
	{
		// Both components must be on this same GameObject; they are looked up once here.
		_particleController = GetComponent<ParticlesController>();
		_airFlowController = GetComponent<AirFlowController>();
	}

	private void Update()
	{
		foreach (ParticleScript value in _particleController.PlayingFx.Values)
		{
			if (!value.gameObject.active)
			{
				continue;
			}
			ParticleEmitter[] componentsInChildren = value.GetComponentsInChildren<ParticleEmitter>();
			foreach (ParticleEmitter particleEmitter in componentsInChildren)
			{
				particleEmitter.worldVelocity = _airFlowController.CurrentFlow * VelocityMultiplier;
			}
		}
	}
}
