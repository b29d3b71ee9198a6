using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Weather/WeatherManager")]
public class WeatherManager : MonoBehaviour
{

////////////////////////////////////////////////////////////////////////////////////////  SNOW MOUNTAIN LEVELS  ////////////////////////////////////////////////////


    // preset values.  dont change
    public Texture2D[] 		FrostedWindowEffects;
	public int AtmosphericTestMode = 0; // change this to test out
	
    // set this to change curremnt weather level

    public int              TestSnowSet = 1;    // used for in-editor testing
    public int              CurrentWeatherLevel = 0;
    public int              PreviousWeatherLevel = 0;
    public TriggerWeather.WeatherGUIEffect  ApplyGUIEffect = TriggerWeather.WeatherGUIEffect.None;

    /// <summary>
    /// Keys are scene objects mapped to the weather level at which they emit.
    /// </summary>
    private Dictionary<GameObject, int> _activeWeatherNodes = new Dictionary<GameObject, int>();

    private float _fadeDuration = 0.1f;
    private float _fadeTimer    = 0.0f; // base time on current framerate

    private TriggerWeather.WeatherGUIEffect defaultGUIEffect = TriggerWeather.WeatherGUIEffect.FrostedEffect;

    void Awake()
    {
        GameFlow.WeatherManager = this;
        GameFlow.OnChangeLevel += this.OnChangeLevel;
    }

    void OnDestroy()
    {
        GameFlow.WeatherManager = null;
        GameFlow.OnChangeLevel -= this.OnChangeLevel;
    }
	
    /// <summary>
    /// Level changes destroy all nodes, so the registry is cleared and the level forced to 0
    /// without a fade.
    /// </summary>
    public void OnChangeLevel()
    {
        // every weather node is destroy so there is no need to update the weather
        ResetWeather(0);
    }

    void OnGUI()
    {
        if(ApplyGUIEffect == TriggerWeather.WeatherGUIEffect.None)
        {
            return;
        }

        if (CurrentWeatherLevel > 0) {
            if (_fadeTimer > 0.0f) {
                _fadeTimer -= Time.deltaTime;
                // Alpha goes from 1 to 0 as the timer runs out, so the new overlay fades in with 1
                // - alpha.
                float alpha = _fadeTimer / _fadeDuration;
                GUI.color = new Color(1.0f, 1.0f, 1.0f, 1f-alpha);
                GUI.DrawTexture(new Rect(0,0,Screen.width,Screen.height), FrostedWindowEffects[CurrentWeatherLevel - 1], ScaleMode.StretchToFill);
            } else {
                _fadeTimer = 0.0f;
                GUI.color = Color.white;
                GUI.DrawTexture(new Rect(0,0,Screen.width,Screen.height), FrostedWindowEffects[CurrentWeatherLevel - 1], ScaleMode.StretchToFill);
            }
        } else if (PreviousWeatherLevel > 0) {
            if (_fadeTimer > 0.0f) {
                _fadeTimer -= Time.deltaTime;
                float alpha = _fadeTimer / _fadeDuration;
                // With no current level the previous overlay fades out over the same duration and
                // then stops drawing.
                GUI.color = new Color(1.0f, 1.0f, 1.0f, alpha);
                GUI.DrawTexture(new Rect(0,0,Screen.width,Screen.height), FrostedWindowEffects[PreviousWeatherLevel - 1], ScaleMode.StretchToFill);
            } else {
                _fadeTimer = 0.0f;
            }
        }
    }

    void Update() 
    {
        // Nodes are switched once per level change, not every frame.
        if (CurrentWeatherLevel != PreviousWeatherLevel) {
            // when weather effect happens, enable the correct nodes, disable everything else. reset back to defaults.  run this only once instead of every frame.

            UpdateWeatherNodes(CurrentWeatherLevel);

            PreviousWeatherLevel = CurrentWeatherLevel;
        }
    }

    private void ResetWeather(int level) {                
        // -1 matches no node level, so every node is silenced before the registry is dropped.
        UpdateWeatherNodes(-1);
        CurrentWeatherLevel = level;
        PreviousWeatherLevel = level;                
        _activeWeatherNodes = new Dictionary<GameObject, int>();
    }

    public void UpdateWeatherNodes(int newlevel) 
    {
        // loop through all our registered nodes make sure they are set correctly
        foreach(KeyValuePair<GameObject, int> entry in _activeWeatherNodes) 
        {
            int level = entry.Value;

            // skip null gameobjects.
            if (entry.Key == null) 
            {
                continue;
            }
            
            ParticleScript particles = entry.Key.GetComponent<ParticleScript>();

            if(particles != null)
            { 
                if(newlevel >= 0 && level == newlevel) 
                {
                    particles.EnableEmitter(true);
                    particles.RestoreEmissions();
                }
                else 
                {
                    // Nodes for other levels are muted through their emission rate rather than
                    // disabled.
                    particles.AdjustEmissions(0, 0);                    
                }
            }
        }
    }

    // Don't remove. It is used from flash
    public void ChangeWeatherLevel(int newlevel) 
    {
        ChangeWeatherLevel(newlevel, defaultGUIEffect);
    }

    public void ChangeWeatherLevel(int newlevel, TriggerWeather.WeatherGUIEffect guiEffect) 
    {
        // A negative effect value keeps the current overlay mode and only changes the level.
        if((int)guiEffect >= 0)
        {
            ApplyGUIEffect = guiEffect;
        }

        if (CurrentWeatherLevel == newlevel) 
        {
            return;
        }
        
        PreviousWeatherLevel = CurrentWeatherLevel;
        CurrentWeatherLevel = newlevel;
        // Restarts the fade; the node switch happens in the next Update.
        _fadeTimer = _fadeDuration;
    }

    public void RegisterWeatherNode(GameObject node, int level) 
    {
        // this fixes some strange issue with data being changed after initial registration 
        if (_activeWeatherNodes.ContainsKey(node)) {
            _activeWeatherNodes.Remove(node);
        }

        _activeWeatherNodes.Add(node, level);
    }
}
