using UnityEngine;

public class EtheralCameraFX : MonoBehaviour 
{
	//Effect tweakables.
	public Color EtheralColor = new Color( 0, 0, 1, 0.0f );	
	public float DistanceZ = 2.8f;
	public float PosDist = 0.7f;
	public float FovDist = 7.0f;	
	public float GlowDist = 2.5f;
	public float AlphaDist = 0.4f;
	public float FogDist = 0.005f;
	public float EffectDuration = 0.4f;	

    //State vars.
	private int _effectState; //0 idle, 1 in, 2 out
    private float _effectRemaining = 0.4f;
    
    private float _fLerp;
    private float _planeAlpha;

    //cache the components to be manipulated.
    private bool _initialized = false;
    private float _initialFOV;
    private float _initialGLOW;
    private Camera _cam;
    private GlowEffect _glow;
    private FollowCam _followCam;

    //Hack version of lines.shader only is shared , dont want to create subsidiary materials for every class
    //Will clean this up when we have more UI3D to study, while for now we have no centralized location to call materials.
    private static Material _lineMaterial = null;
    private static void CreateLineMaterial()
    {
        // The material is built once and shared by all instances; the hide flags keep it out of
        // the scene and out of unloads.
        if (!_lineMaterial)
        {
            // Unity has a built-in shader that is useful for drawing // simple colored things.
            _lineMaterial = new Material ("Shader \"Lines/Colored Blended\" {" + 
                                          "SubShader { Pass { " +
                                          "    Blend SrcAlpha OneMinusSrcAlpha " +
                                          "    ZWrite Off Cull Off Fog { Mode Off } " +
                                          "    BindChannels {" +
                                          "      Bind \"vertex\", vertex Bind \"color\", color }" +
                                          "} } }");
            _lineMaterial.hideFlags = HideFlags.HideAndDontSave;
            _lineMaterial.shader.hideFlags = HideFlags.HideAndDontSave;
        }
        // SetPass must run before the GL calls so the quad uses this blended shader.
        _lineMaterial.SetPass(0);
    }

    //Starts the effect fading in or out.
    public void LaunchEtheral(bool status)
    {
        // Restarting the timer means a new call starts from the full duration, even part way
        // through the other fade.
        _effectRemaining = EffectDuration;
        if (status)
        {
            _effectState = 1;
            // The fade in forces black fog; the theme fog comes back only when the fade out ends.
            RenderSettings.fog = true;
            RenderSettings.fogColor = Color.black;
        }
        else
        {
            _effectState = 2;
        }
    }

    private void OnDisable()
    {
        ResetParams();
    }

    //Resets the effect state.
    private void ResetParams()
    {
        _effectRemaining = EffectDuration;
        _effectState = 0;
        _fLerp = 0;
    }

    private bool Init()
    {
        // Components are looked up until all three exist; after that the starting FOV and glow are
        // fixed as the base.
        if (!_initialized)
        {
            _cam = this.GetComponent<Camera>();
            _glow = this.GetComponent<GlowEffect>();
            _followCam = this._cam.GetComponent<FollowCam>();

            //Cant give back anything if there is nothing to manipulate.
            if (_cam == null || _glow == null || _followCam == null) return false;

            _initialized = true;
            _initialFOV = _cam.fieldOfView;
            _initialGLOW = _glow.glowIntensity;
        }

        return true;
    }
	
    //By the time the scene renders, cam positions and effects will be altered 
    //based on the old game state it was in.
    private void LateUpdate()
    {
        if (Init())
        {
            if (_effectState == 1)
            {
                if (_effectRemaining > 0)
                {
                    _effectRemaining -= Time.deltaTime;
                    // Fade in: _fLerp goes 0 to 1, e.g. at 0.1 s left of 0.4 s it is 0.75.
                    _fLerp = Mathf.Lerp(0, 1, 1 - (_effectRemaining / EffectDuration));
                    RenderSettings.fogDensity = _fLerp * FogDist;
                }
                else
                {
                    _effectRemaining = EffectDuration;
                    _effectState = 0;
                }
            }
            else if(_effectState == 2)
            {
                if (_effectRemaining > 0)
                {
                    _effectRemaining -= Time.deltaTime;
                    // Fade out runs the same curve in reverse, from 1 down to 0.
                    _fLerp = Mathf.Lerp(0, 1, _effectRemaining / EffectDuration);
                    RenderSettings.fogDensity = _fLerp * FogDist;
                }
                else
                {
                   GameFlow.SceneData.LevelData.SetFogForTheme ();
                   ResetParams(); 
                }
            }

            // FOV, glow, camera offset and plane alpha all scale with _fLerp, so at 0 they are
            // back to their base values.
            _cam.fieldOfView = _initialFOV + _fLerp * FovDist;
            _glow.glowIntensity = _initialGLOW + _fLerp * GlowDist;
			
            Vector3 offset = new Vector3 (0, 0, _fLerp * PosDist);
            _followCam.SetCamOffset (offset);

            _planeAlpha = _fLerp * AlphaDist;
        }
    }

	//Invoked once per enabled (but they can be disabled).
	private void OnPostRender()
	{
        // The plane is drawn only while the effect is visible.
        if (_fLerp != 0)
        {
            CreateLineMaterial();
            
            // A 20 by 20 quad set DistanceZ along world z from the camera, not along the camera's
            // facing.
            Vector3 offset = new Vector3(0, 0, DistanceZ);

            // Draw the plane
            Vector3 pos = base.transform.position + offset;

            EtheralColor.a = _planeAlpha;

            GL.Begin(GL.QUADS);
            GL.Color(EtheralColor);
            GL.Vertex3(pos.x - 10, pos.y - 10, pos.z);
            GL.Vertex3(pos.x + 10, pos.y - 10, pos.z);
            GL.Vertex3(pos.x + 10, pos.y + 10, pos.z);
            GL.Vertex3(pos.x - 10, pos.y + 10, pos.z);
            GL.End();
        }
	}
}
