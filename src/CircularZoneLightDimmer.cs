/*
 * Blends three child lights between their start-up settings and configured under-water settings
 * according to how close the scene camera is to Center. Start captures each light's colour and
 * intensity as the over-water values. Each Update computes a 0–1 factor from the camera's distance
 * and applies it to the lights named main, up and back.
 */
using UnityEngine;
using System;

class CircularZoneLightDimmer : MonoBehaviour
{
    public UnityEngine.Vector3 Center = new UnityEngine.Vector3();
    public UnityEngine.Vector3 CurrentPos = new UnityEngine.Vector3(); // for debugging
    public float DarkestRadius = 0f;
    public float BeginFadeRadius = 0f;
    public float CurrentDistance =0f; // for debugging
    public float Factor = 0f; // for debugging

    public UnityEngine.Light UpLight
    {
        get { return  GetLight("up"); }
    }

    public UnityEngine.Light MainLight
    {
        get { return GetLight("main"); }
    }

    public UnityEngine.Light BackLight
    {
        get { return GetLight("back"); }
    }

    /// <summary>
    /// Only direct children are searched, by exact name; the light properties repeat this search on
    /// every access.
    /// </summary>
    public UnityEngine.Light GetLight(string lightName)
    {
        foreach (Transform aim in transform)
        {
            if (aim.name == lightName)
            {
                return aim.gameObject.GetComponent<UnityEngine.Light>();
            }
        }

        GameFlow.LogError("Light"+lightName+" not found!");
        return null;
    }

    public Color MainLightColorUnderWater = Color.black;
    public float MainLightIntensityUnderWater = 1;

    public Color UpLightColorUnderWater = Color.black;
    public float UpLightIntensityUnderWater = 1;

    public Color BackLightColorUnderWater = Color.black;
    public float BackLightIntensityUnderWater = 1;

    private Color _mainLightColorOverWater = Color.black;
    private float _mainLightIntensityOverWater = 1;

    private Color _upLightColorOverWater = Color.black;
    private float _upLightIntensityOverWater = 1;

    private Color _backLightColorOverWater = Color.black;
    private float _backLightIntensityOverWater = 1; 

    public void Start()
    {
        _mainLightColorOverWater = MainLight.color;
        _mainLightIntensityOverWater = MainLight.intensity;
        
        _upLightColorOverWater = UpLight.color;
        _upLightIntensityOverWater = UpLight.intensity;

        _backLightColorOverWater = BackLight.color;
        _backLightIntensityOverWater = BackLight.intensity;
    }

    public void InterpolateLight(Light  light, float factor, Color overCol, Color underCol, float overI, float underI)
    {
        // Linear blend: factor 0 gives the over-water values and 1 the under-water ones; e.g.
        // factor 0.25 with intensities 1 and 0.2 gives 0.8.
        light.color = overCol*(1 - factor) + underCol*factor;
        light.intensity = overI*(1 - factor) + underI*factor;
    }

    public void InterpolateLight( float val)
    {
        InterpolateLight(MainLight, val, _mainLightColorOverWater, MainLightColorUnderWater, _mainLightIntensityOverWater, MainLightIntensityUnderWater);
        InterpolateLight(UpLight, val, _upLightColorOverWater, UpLightColorUnderWater, _upLightIntensityOverWater, UpLightIntensityUnderWater);
        InterpolateLight(BackLight, val, _backLightColorOverWater, BackLightColorUnderWater, _backLightIntensityOverWater, BackLightIntensityUnderWater);
    }

    public void Update()
    {
        if (GameFlow.SceneCamera != null)
        {			
            CurrentPos = GameFlow.SceneCamera.transform.position;
            Vector3 cameraPos = CurrentPos - Center;
            // Distance is measured in the x–y plane only; z is ignored.
            CurrentDistance = (float)Math.Sqrt((cameraPos.x * cameraPos.x) + (cameraPos.y * cameraPos.y));
            float fadeRangeRadius = BeginFadeRadius -  DarkestRadius;
            // Factor rises from 0 at BeginFadeRadius to 1 at DarkestRadius: with radii 10 and 30,
            // distance 20 gives 1 − 10/20 = 0.5, and distance 5 gives 1.25, clamped to 1.
            Factor = 1 - (CurrentDistance - DarkestRadius) / fadeRangeRadius;
            if (Factor > 1) Factor = 1;
            if (Factor < 0) Factor = 0;
            // At or beyond BeginFadeRadius the lights return to their over-water values.
            if (CurrentDistance < BeginFadeRadius) 
            { 
                InterpolateLight( Factor);
            }
            else
            {
                InterpolateLight(0);
            }
        } 
    }	

    public void OnDrawGizmosSelected() {
	}
}
