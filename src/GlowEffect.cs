using UnityEngine;

// The camera's glow image effect; glowIntensity scales the glow. Rendering is the engine's part.
public class GlowEffect : MonoBehaviour
{
	public float glowIntensity = 1.5f;
}
