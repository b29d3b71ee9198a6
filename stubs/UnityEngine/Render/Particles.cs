// Stand-in for the game engine (UnityEngine): legacy particles keep their settings; no particle is simulated
namespace UnityEngine
{
	public partial class ParticleEmitter : Component
	{
		public bool enabled = true;
		public bool emit = true;
		public float minEmission = 50f;
		public float maxEmission = 50f;
		public float minEnergy = 3f;
		public float maxEnergy = 3f;
		public float maxSize = 0.1f;
		public Vector3 localVelocity;
		public Vector3 worldVelocity;
		// Nothing is simulated, so no particle is alive.
		public int particleCount { get { return 0; } }
		public void ClearParticles() { }
	}

	public partial class ParticleAnimator : Component
	{
		public bool autodestruct;
	}

	public partial class ParticleRenderer : Renderer { }
}
