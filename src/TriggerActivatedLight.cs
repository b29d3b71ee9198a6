using System;
using UnityEngine;

/// <summary>
/// TriggerActivatedLight allows you to create a fake light beacon that can be placed anywhere in the level and only
/// appears when the player gets inside the trigger radius.
/// </summary>
[AddComponentMenu("GameObjects/Lights/TriggerActivatedLight")]
public class TriggerActivatedLight : DataComponentAccessor
{
	private bool _debugging = false;
	/// <summary>
	/// Default radii added to LightRange by SetDefaultRadiuses.
	/// </summary>
	public static float DefaultBlackRadius = 8.0f;
	public static float DefaultWhiteRadius = 4.0f;
	
	[MQ] public float Radius = 10.0f;  // This is how far away from the center of the game object to go before becoming visible
	/// <summary>
	/// A fraction of Radius, not a distance; FadeDistance gives it in world units.
	/// </summary>
	[MQ] public float FadeRadius = 0.5f; // This is how far away from the center of the game object to go before becoming tranparent
	[MQ] public bool DoFlicker;
	[MQ] public Vector3 LightColor = new Vector3( 1.0f, 0.0f, 0.0f );
	[MQ] public float LightIntensity = 4.0f;
	[MQ] public float LightRange = 10.0f;
	[MQ] public float LightSpotAngle = 1.0f;
	[MQ] public float FlickerAmplitude = 1.0f;
	[MQ] public float FlickerBaseTimeScale = 8.0f;
	[MQ] public float FlickerRandomTimeScale = 16.0f;

	// The following are calculated properties used to protect against doing calculations every Update() call
	private UnityEngine.Light[] _lights;
	private float[] _lightintensities;

	// instance variables
	private bool _isInside = false;

	public float FadeDistance
	{
		get
		{
			return Radius * FadeRadius;
		}
		
		set
		{
			// Stored as a fraction of the current Radius, so Radius must be set first and must not
			// be zero.
			float ratio = value / Radius;
			
			FadeRadius = ratio;
		}
	}
	
	public float UnityLightRange
	{
		get
		{
			Light light = (Light) this.gameObject.GetComponent("Light");
			return light.range;
		}
		
		set
		{
			Light light = (Light) this.gameObject.GetComponent("Light");
			light.range = value;
		}
	}
	public Light Light
	{
		get
		{
			Light light = (Light) this.gameObject.GetComponentInChildren<Light>();
			if(light == null)
			{
				GameFlow.LogError("TriggerActivatedLight " + this.gameObject.name + " no Light found!");
			}
			return light;
		}
	}
	
	public Light[] Lights
	{
		get
		{
			// Looks up again while the cache is empty, so a child with no lights searches on every
			// access.
			if(_lights == null || _lights.Length == 0)
			{
				_lights = (Light[]) this.gameObject.GetComponentsInChildren<Light>();
				if(_lights == null || _lights.Length == 0)
				{
					GameFlow.LogError("TriggerActivatedLight " + this.gameObject.name + " no Light[] found!");
				}
			}
			return _lights;
		}
	}
	
	void BackupIntensities()
	{
		Light[] lights = Lights;
		_lightintensities = new float[lights.Length];
		for(int i = 0; i < _lightintensities.Length; i++)
		{
			_lightintensities[i] = lights[i].intensity;
		}
	}
	void RestoreIntensities()
	{
		Light[] lights = Lights;
		_lightintensities = new float[lights.Length];
		for(int i = 0; i < _lightintensities.Length; i++)
		{
			lights[i].intensity = _lightintensities[i];
		}
	}
	
	// Use this for initialization
	void Start()
	{
		foreach(Light light in Lights)
		{
			//Only render Monkey Light in Player Culling Mask
			light.cullingMask = -1 - (1 << 19);
			light.renderMode = LightRenderMode.ForcePixel;
		}
		ApplyLightParameters();
		// The intensities are saved after ApplyLightParameters, so fading scales the configured
		// intensity.
		BackupIntensities();
        SetLightsEnabled();
		this.ActivateTrigger ();
	}
	
	public bool IsEditingPrefabDirectly()
	{
		if(Light == null)
		{
			return true;
		}
		return false;
	}
	
	public void ApplyLightParameters()
	{
		if(IsEditingPrefabDirectly())
		{
			return;
		}
		Light light = Light;
		light.color = new Color(LightColor.x, LightColor.y, LightColor.z);
		light.intensity = LightIntensity;
		light.range = LightRange;
		light.spotAngle = LightSpotAngle;
	}
	
	/// <summary>
	/// Do every frame calculations
	/// </summary>
	void Update()
	{
		if(_isInside)
		{

            if (GameFlow.Player != null)
            {
                Vector3 difference = new Vector3();
                difference = this.gameObject.transform.position - GameFlow.Player.transform.position;
                float distance = difference.magnitude;

                float r = Radius;  // The outer Radius of how far away will this be seen at all
                // Fully lit inside fr, off beyond Radius, linear between. With Radius 10 and
                // FadeRadius 0.5, a distance of 7.5 gives 0.5.
                float fr = FadeRadius * Radius; // The Fade Radius - how far away will objects become completely transparent
                float ratio = 0.0f;

                if (distance > Radius)
                {
                    ratio = 0.0f;
                }
                else if (distance < fr)
                {
                    ratio = 1.0f;
                }
                else
                {
                    float difrad = r - fr;
                    // Guards against dividing by a near-zero band when both radii match.
                    if (Math.Abs(difrad) < 0.01f)
                    {
                        ratio = 1.0f;
                    }
                    else
                    {
                        ratio = 1.0f - ((distance - fr) / difrad);
                    }
                }

                if (_debugging)
                {
                    GameFlow.Log("TriggerActivatedLight " + this.gameObject.name + ", Fade Ratio=" + ratio);
                }

                this.FadeLight(ratio);
            }
		}
	}
	
	public void SetLightsEnabled()
	{
		foreach(Light light in Lights)
		{
			light.enabled = _isInside;
		}
	}
	
	public float Flicker(float weight)
	{
		if(!DoFlicker)
		{
			return 0.0f;
		}
		float randomTimeOffset = UnityEngine.Random.value;
		// A new random phase every call, so the sine jumps each frame and flickers instead of
		// waving smoothly; it fades out with the weight.
		float result = this.FlickerAmplitude * weight * (float) Math.Sin(Time.time * this.FlickerBaseTimeScale + randomTimeOffset * this.FlickerRandomTimeScale);
		return result;
	}
	
    public void FadeLight(float val)
    {
		Light[] lights = Lights;
		for(int i = 0; i < lights.Length; i++)
		{
            // The index relies on Lights matching the array saved by BackupIntensities.
            lights[i].intensity = _lightintensities[i] * val + Flicker(val);
		}
    }
	
	public void ActivateTrigger()
	{
		// The trigger sphere is sized from Radius, so changes to Radius after Start do not reach
		// the collider.
		SphereCollider c = (SphereCollider) this.gameObject.GetComponent("SphereCollider");
	
		if(c == null)
		{
			this.gameObject.AddComponent(typeof(SphereCollider));
		}
	
		c = (SphereCollider) this.gameObject.GetComponent("SphereCollider");
		c.center = new Vector3(0.0f, 0.0f, 0.0f);
		c.radius = Radius;
		c.isTrigger = true;
	}
	
    public void SetDefaultRadiuses()
    {
        Radius = TriggerActivatedLight.DefaultBlackRadius + this.LightRange;
        FadeDistance = TriggerActivatedLight.DefaultWhiteRadius + this.LightRange;
    }

	void OnTriggerEnter( Collider hit )
	{
		if(hit.gameObject.tag == "Player")
		{
			_isInside = true;
			if(_debugging)
			{
				GameFlow.Log( " OnTriggerEnter" );
			}
            SetLightsEnabled();
		}
	}
	
	void OnTriggerExit( Collider hit )
	{
		if(hit.gameObject.tag == "Player")
		{
			_isInside = false;
			if(_debugging)
			{
				GameFlow.Log( "OnTriggerExit" );
			}
            SetLightsEnabled();
		}
	}
}
