/*
 * Finds the child lights at Start, records their colour and intensity, and blends each toward its
 * underwater setting whenever InterpolateLight is called. Start must run first, since before it
 * InterpolateLight does nothing.
 */
using UnityEngine;

// Blends the child lights "up", "main" and "back" between their starting (over-water) look and the
// underwater settings; subclasses drive factor (0 over water, 1 under water).
public class UnderwaterLightSwitcher : MonoBehaviour
{
	public Color UpLightColorUnderWater = Color.black;
	public float UpLightIntensityUnderWater = 1f;
	public Color MainLightColorUnderWater = Color.black;
	public float MainLightIntensityUnderWater = 1f;
	public Color BackLightColorUnderWater = Color.black;
	public float BackLightIntensityUnderWater = 1f;

	public float currentHeight; // camera height, for debugging
	public float factor;

	private Light[] _lights;
	private Color[] _overColors;
	private float[] _overIntensities;

	public virtual void Start()
	{
		string[] names = { "up", "main", "back" };
		_lights = new Light[names.Length];
		_overColors = new Color[names.Length];
		_overIntensities = new float[names.Length];
		for (int i = 0; i < names.Length; i++)
		{
			Transform child = transform.FindChild(names[i]);
			// A missing child, or one without a Light, leaves a null entry that InterpolateLight
			// skips.
			_lights[i] = child != null ? child.GetComponent<Light>() : null;
			if (_lights[i] != null)
			{
				_overColors[i] = _lights[i].color;
				_overIntensities[i] = _lights[i].intensity;
			}
		}
	}

	public void InterpolateLight(float val)
	{
		if (_lights == null)
			return;

		Color[] underColors = { UpLightColorUnderWater, MainLightColorUnderWater, BackLightColorUnderWater };
		float[] underIntensities = { UpLightIntensityUnderWater, MainLightIntensityUnderWater, BackLightIntensityUnderWater };
		for (int i = 0; i < _lights.Length; i++)
		{
			if (_lights[i] == null)
				continue;
			// Linear blend: val 0 restores the recorded look and 1 gives the underwater one. With
			// intensity 2 over water and 1 under, val 0.25 gives 2*0.75 + 1*0.25 = 1.75; values
			// outside 0 to 1 extrapolate.
			_lights[i].color = _overColors[i] * (1 - val) + underColors[i] * val;
			_lights[i].intensity = _overIntensities[i] * (1 - val) + underIntensities[i] * val;
		}
	}
}
