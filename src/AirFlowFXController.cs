/*
 * Drives sound, particle and camera-shake effects from the flow ratio of an AirFlowController that
 * is found by its scene ID. Start registers the two sound banks, finds the particle script and
 * seeds the last-play flag. Once the flow controller is resolved, each Update decides whether the
 * ratio lies in either end band, sets each enabled flow's volume by how far into its band the
 * ratio is, and starts or stops particles and camera shake only when the play decision changes.
 * The two SoundScript fields keep the playing sounds between frames and are cleared whenever
 * playback stops.
 */
using UnityEngine;

[AddComponentMenu("GameObjects/Hazards/AirFlowFXController")]
public class AirFlowFXController : DataComponentAccessor
{
    [MQ] public string SyncOnAirFlowGoID;
    [MQ] public float Velocity;
    [MQ] public float Energy;
    public string Flow1SoundToPlay;
    public string Flow2SoundToPlay;
    [MQ] public float Flow1SoundVolume;
    [MQ] public float Flow2SoundVolume;
    [MQ] public bool PlayOnFlow1;
    [MQ] public bool PlayOnFlow2;
    [System.Serializable]
    public class CamShakeParams
    {
        public float Intensity;
        public float Frequency;
    }
    public CamShakeParams CameraShakeParams;

    public bool SetEmitterFromParams = true;
    AirFlowController _airFlowController = null;
    ParticleScript _particleScript = null;

    SoundController _soundController;
    SoundScript _flow1SoundScript = null;
    SoundScript _flow2SoundScript = null;

    /// <summary>
    /// Width of each end band of the flow ratio. Flow 1 plays below 0.2, flow 2 plays above 0.8,
    /// and the volume scales linearly across each band.
    /// </summary>
    float CUTOFF_RATIO_FLOW = 0.2f;

    /// <summary>
    /// Previous frame's play decision, so particle and shake changes happen only on transitions. It
    /// is seeded from PlayFromStart so an emitter that already plays at start is not started again.
    /// </summary>
    bool _lastPlay = false;

    // Use this for initialization
    void Start() {
        SetFXParams();
        _soundController = GetComponent<SoundController>();
        if (_soundController != null) {
            _soundController.AddSoundBank(Flow1SoundToPlay);
            _soundController.AddSoundBank(Flow2SoundToPlay);
        }

        _particleScript = GetComponentInChildren<ParticleScript>();
        if (_particleScript == null) {
            _particleScript = GetComponent<ParticleScript>();
        }

        if (_particleScript != null) {
            _lastPlay = _particleScript.PlayFromStart;
        }
    }

    public void SetFXParams()
    {
        if (SetEmitterFromParams) {

            // Velocity is applied along local X, and both energy bounds are set to the same value,
            // which gives every child emitter one fixed particle lifetime.
            ParticleEmitter[] emitters = GetComponentsInChildren<ParticleEmitter>();
            foreach (ParticleEmitter emitter in emitters) {
                emitter.localVelocity = new Vector3(Velocity, 0, 0);
                emitter.minEnergy = Energy;
                emitter.maxEnergy = Energy; 
            }
        }
    }

    // Update is called once per frame
    void Update() {

        // The controller is looked up every frame until it is found. The frame that finds it does
        // no effect work.
        if (_airFlowController == null) {
            GameObject flowGO = GameFlow.GetSceneObject(SyncOnAirFlowGoID);
            if (flowGO != null) {
                _airFlowController = flowGO.GetComponent<AirFlowController>();
            }
        } else {
            float ratio = _airFlowController.CurrentFlowRatio;

            // Example: with a ratio of 0.1 and PlayOnFlow1 set, 0.1 < 0.2, so play is true. With a
            // ratio of 0.5 neither band holds, so all sound stops.
            bool play = (_airFlowController.Active) && ((ratio < CUTOFF_RATIO_FLOW && PlayOnFlow1) || (ratio > 1.0f - CUTOFF_RATIO_FLOW && PlayOnFlow2));

            if (play) {
                if (PlayOnFlow1) {
                    string soundName = Flow1SoundToPlay;
                    // A non-empty sound name on the flow controller overrides this component's own
                    // name.
                    if (!string.IsNullOrEmpty(_airFlowController.Flow1SoundToPlay)) {
                        soundName = _airFlowController.Flow1SoundToPlay;
                    }
                    // Volume falls from full at ratio 0 to zero at the cutoff. A ratio of 0.05
                    // gives (0.2 - 0.05) / 0.2 = 0.75 times Flow1SoundVolume.
                    AdjustSoundVolume(soundName, ref _flow1SoundScript, (((CUTOFF_RATIO_FLOW - ratio) / CUTOFF_RATIO_FLOW) * Flow1SoundVolume));
                }
                if (PlayOnFlow2) {                    
                    string soundName = Flow2SoundToPlay;
                    if (!string.IsNullOrEmpty(_airFlowController.Flow2SoundToPlay)) {
                        soundName = _airFlowController.Flow2SoundToPlay;
                    }
                    // Volume rises from zero at ratio 0.8 to full at 1. A ratio of 0.9 gives (0.9
                    // - 0.8) / 0.2 = 0.5 times Flow2SoundVolume.
                    AdjustSoundVolume(soundName, ref _flow2SoundScript, (((ratio - (1.0f - CUTOFF_RATIO_FLOW)) / CUTOFF_RATIO_FLOW) * Flow2SoundVolume));
                }
            } else {

                if (_soundController != null) {
                    _soundController.StopAllSound();
                }

                // With the cached scripts cleared, the next play stores whatever script PlaySound
                // returns instead of setting volume on the old ones.
                _flow1SoundScript = null;
                _flow2SoundScript = null;
            }
            
            if (play && !_lastPlay) {
                if (_particleScript != null) {
                    _particleScript.StartEmit(); 
                }

                if (CameraShakeParams.Intensity != 0) {
                    // float.MaxValue is passed while playing and 0.75 when stopping. An Intensity
                    // of 0 skips the shake in both branches.
                    GameFlow.CameraManager.SetCamShake(float.MaxValue, CameraShakeParams.Intensity, CameraShakeParams.Frequency);
                }
                _lastPlay = true;

                
            } else if (!play && _lastPlay) {
                if (_particleScript != null) {
                    _particleScript.StopEmit(); 
                }

                if (CameraShakeParams.Intensity != 0) {
                    GameFlow.CameraManager.SetCamShake(0.75f, CameraShakeParams.Intensity, CameraShakeParams.Frequency);
                }
                _lastPlay = false;
            }
        }       
    }

    /// <summary>
    /// Starts the named sound through the SoundController only when it is not already playing, and
    /// stores the returned script in the caller's field. The volume is set only when
    /// SetEmitterFromParams is true and a script is held, so with no SoundController no volume is
    /// ever set.
    /// </summary>
    void AdjustSoundVolume(string soundName, ref SoundScript soundScript, float soundVolume) {
        if (_soundController != null) {
            if (!_soundController.IsSoundPlaying(soundName)) {
                soundScript = _soundController.PlaySound(soundName, transform, -1, true, 1.0f);
            }
        }

        if (SetEmitterFromParams && soundScript != null) {
            soundScript.SetAudioVolume(soundVolume);
        }
    }
}
