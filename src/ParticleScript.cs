/*
 * Drives a pooled particle effect built on legacy Unity ParticleEmitter, ParticleRenderer and
 * ParticleAnimator components found under this object. Awake records each emitter's emission
 * range. Activate and Deactivate turn the effect on and off for the pool. Update handles the start
 * delay, the one-shot end check and the timed shutdown. Emission rates are scaled from the
 * recorded values by the game's quality setting, and again whenever that setting changes while the
 * effect is active. StopEmit and ClearEmit set a fading flag that blocks restarts of one-shot
 * effects until the next Activate.
 */
#region Using Directives

using System.Collections.Generic;
using UnityEngine;

#endregion
[AddComponentMenu("FX/ParticleScript")]
public class ParticleScript : PoolObject
{
    #region Public Data
    #region Private Structure
    /// <summary>
    /// Per-emitter emission range; min and max feed quality scaling, while the default pair is only
    /// read by RestoreEmissions.
    /// </summary>
    private struct ParticleEmissionAttributes
    {
        public float min;
        public float max;
        // need default values to revert back after scale control
        public float default_min;
        public float default_max;
    }
    #endregion

    #region Public Members
    /// <summary>
    /// A value of -1 marks a dynamic instance: Start activates it once, repeat Activate calls are
    /// ignored, and a one-shot dynamic instance is destroyed on Deactivate.
    /// </summary>
    public int PoolMaxInstance = 1;
    public bool PlayFromStart;
    public float PlayDelay;
    public bool OneShot = true;
    public bool RestartIfAlreadyPlaying = true;
    public bool AnimationLinked;
    /// <summary>
    /// Seconds after Activate before Update deactivates the effect; zero turns the timer off.
    /// </summary>
    public float AutoDeativateTime;
    public bool NotifyOnDeactivate;
    public bool AlignTexture;
	public bool NotParented;

    #endregion

    #region Private Members
    private Component[] _particlesEmitters;
    private Component[] _particlesAnimators;
    private Component[] _particlesRenderers;
    private Component[] _meshRenderers;
    private ParticlesController _particlesController;
    private float _startTime;
    private bool _fading;

    /// <summary>
    /// Filled once in Awake, so emitters added to children later are never calibrated or restored.
    /// </summary>
    private Dictionary<ParticleEmitter, ParticleEmissionAttributes> _dictParticleEmitter =
        new Dictionary<ParticleEmitter, ParticleEmissionAttributes>();
    #endregion
    #endregion
    #region Properties
    public Component[] ParticlesEmitters
    {
        get
        {
            return _particlesEmitters;
        }
    }

    /// <summary>
    /// Used by Deactivate to unbind transforms and to report one-shot completion; it may stay null.
    /// </summary>
    public ParticlesController ParticlesController
    {
        get
        {
            return _particlesController;
        }

        set
        {
            _particlesController = value;
        }
    }
    #endregion

    #region MonoBehaviour Methods
    private void Awake()
    {
        _particlesEmitters = GetComponentsInChildren<ParticleEmitter>();
        _particlesRenderers = GetComponentsInChildren<ParticleRenderer>();
        _meshRenderers = GetComponentsInChildren<MeshRenderer>();

        bool emit;
        // A positive delay keeps every emitter disabled here until Update counts the delay down to
        // zero.
        if (PlayDelay > 0)
            emit = false;
        else
            emit = true;

        foreach (ParticleEmitter emitter in _particlesEmitters)
        {
            ParticleEmissionAttributes atr = new ParticleEmissionAttributes();
            atr.min = emitter.minEmission;
            atr.max = emitter.maxEmission;

            //store default as well
            atr.default_min = emitter.minEmission;
            atr.default_max = emitter.maxEmission;

            emitter.enabled = emit;
            _dictParticleEmitter.Add(emitter, atr);
        }
    }

    private void Start()
    {
        var sound = GetComponent<SoundController>();
        bool empty = true;
        if (sound != null)
        {
            empty = false;
        }

        // The object stays active only when a SoundController sits on it; otherwise it starts
        // hidden and waits for Activate.
        gameObject.active = !empty;

        CalibrateEmission(!empty, true);

        enabled = true;
        _particlesAnimators = GetComponentsInChildren<ParticleAnimator>();
        foreach (ParticleAnimator animator in _particlesAnimators)
        {
            // Without this the animator would destroy the object once its particles die, and the
            // pooled instance could not be reused.
            animator.autodestruct = false;
        }

        // Mirrors the texture horizontally to match a flipped transform, e.g. localScale.x of -2
        // turns a texture scale of (1, 1) into (-1, 1).
        if (AlignTexture)
        {
            foreach (ParticleRenderer particle in _particlesRenderers)
            {
                if (particle.material != null)
                {
                    Vector2 v = particle.material.GetTextureScale("_MainTex");
                    particle.material.SetTextureScale("_MainTex",
                                                      new Vector2(v.x *
                                                                  Mathf.Sign(
                                                                      transform.localScale.x),
                                                                  v.y));
                }
            }
        }

        if (PoolMaxInstance == -1)
        {
            SetToDynamicInstance();
            Activate();
        }
    }

    private void Update()
    {
        // A one-shot effect ends as soon as no emitter is emitting and none has live particles.
        if (gameObject.active && OneShot && AllParticlesEmittersOff())
            Deactivate();

        if (gameObject.active && (AutoDeativateTime != 0) && ((Time.time - _startTime) > AutoDeativateTime))
            Deactivate();

        if (PlayDelay > 0)
        {
            // The public PlayDelay field itself is decremented, so the delay applies once per
            // component; a later Activate does not wait again.
            PlayDelay -= Time.deltaTime;
            if (PlayDelay <= 0)
            {
                foreach (ParticleEmitter emitter in _particlesEmitters)
                    emitter.enabled = true;

                foreach (MeshRenderer mr in _meshRenderers)
                    mr.enabled = true;
            }
        }
    }
    #endregion

    #region PoolObject Methods
    public override void Activate()
    {
        // An active pooled effect is deactivated first so it restarts cleanly, which also drops
        // the existing quality-change handler before it is added again.
        if (gameObject.active)
        {
            if (PoolMaxInstance != -1)
                Deactivate();
            else
                return;
        }

        gameObject.active = true;
        _fading = false;

        _startTime = Time.time;
        // Paired with the removal in Deactivate so that each activation holds one handler.
        GameFlow.OnQualitySettingsChange += OnQualitySettingsChange;
        CalibrateEmission(true, true);
    }

    public override void Deactivate()
    {
        Deactivate(false);
    }

    /// <summary>
    /// With onScreen true the GameObject stays active, but particles are still cleared and mesh
    /// renderers hidden.
    /// </summary>
    public void Deactivate(bool onScreen)
    {
        if ((_particlesController != null) && (_boundTransform != null) && (GameFlow.PoolManager != null))
        {
            GameFlow.PoolManager.UnbindTransforms(_boundTransform, transform);
        }

        GameFlow.OnQualitySettingsChange -= OnQualitySettingsChange;

        if (!onScreen)
            gameObject.active = false;

        foreach (ParticleEmitter emitter in _particlesEmitters)
            if (emitter != null)
            {
                if (!onScreen)
                    gameObject.active = false;

                emitter.emit = false;
                emitter.ClearParticles();
            }

        foreach (MeshRenderer mr in _meshRenderers)
            mr.enabled = false;

        if (OneShot && _particlesController != null)
            _particlesController.NotifyDeactivate(this);

        if (_dynamicInstance && OneShot)
        {
            // Destroy takes effect at the end of the frame, so the FxDone message below is still
            // sent; DontRequireReceiver avoids an error when no parent handles it.
            Destroy(gameObject);
            if (NotifyOnDeactivate)
                SendMessageUpwards("FxDone", name, SendMessageOptions.DontRequireReceiver);
        }
    }

    public void OnQualitySettingsChange()
    {
        CalibrateEmission(true, false);
    }

    public void EnableEmitter(bool emit)
    {
        // Does nothing before Awake has filled the emitter array, or while a one-shot effect is
        // fading.
        if (_particlesEmitters == null || (_fading && OneShot))
            return;

        foreach (ParticleEmitter emitter in _particlesEmitters)
        {
            emitter.enabled = emit;
        }

        foreach (KeyValuePair<ParticleEmitter, ParticleEmissionAttributes> emitter in _dictParticleEmitter)
        {
            if (emitter.Key != null)
            {
                emitter.Key.emit = emit;
                emitter.Key.gameObject.active = emit;
            }
        }
    }

    #region Private methods

    /// <summary>
    /// Emission is scaled from the values stored in Awake, not from the emitter's current values,
    /// so repeated calls never compound and any AdjustEmissions values are overwritten. With
    /// changeEmitStatus false only the rates change, which is how quality-change events leave the
    /// play state alone.
    /// </summary>
    private void CalibrateEmission(bool emit, bool changeEmitStatus)
    {
        if (_fading && OneShot)
            changeEmitStatus = false;
        foreach (KeyValuePair<ParticleEmitter, ParticleEmissionAttributes> emitter in _dictParticleEmitter)
        {
            if (emitter.Key != null)
            {
                if (changeEmitStatus)
                {
                    emitter.Key.emit = emit;
                    emitter.Key.gameObject.active = emit;
                }

                if (GameFlow.CurrentGameQualitySettings == GameFlow.GameQualitySettings.Low)
                {
                    // Example: stored max 30 and min 3 on Low give 6 and 0.6, raised to 1; the
                    // floor of 1 applies at every level, and a quality setting outside these three
                    // leaves the rates unchanged.
                    emitter.Key.maxEmission = Mathf.Max(1, emitter.Value.max * 0.2f);
                    emitter.Key.minEmission = Mathf.Max(1, emitter.Value.min * 0.2f);
                }
                else if (GameFlow.CurrentGameQualitySettings == GameFlow.GameQualitySettings.Medium)
                {
                    emitter.Key.maxEmission = Mathf.Max(1, emitter.Value.max * 0.5f);
                    emitter.Key.minEmission = Mathf.Max(1, emitter.Value.min * 0.5f);
                }
                else if (GameFlow.CurrentGameQualitySettings == GameFlow.GameQualitySettings.High)
                {
                    emitter.Key.maxEmission = Mathf.Max(1, emitter.Value.max);
                    emitter.Key.minEmission = Mathf.Max(1, emitter.Value.min);
                }
            }
        }

        if (changeEmitStatus)
            foreach (MeshRenderer mr in _meshRenderers)
            {
                mr.enabled = emit;
            }
    }

    /// <summary>
    /// With no emitters it returns true at once, so a one-shot effect without emitters is
    /// deactivated on its first Update while active.
    /// </summary>
    private bool AllParticlesEmittersOff()
    {
        bool result = true;
        if (_particlesEmitters.Length != 0)
        {
            foreach (ParticleEmitter emitter in _particlesEmitters)
            {
                if (emitter != null)
                {
                    ParticleKillTimer killTimer = emitter.GetComponent<ParticleKillTimer>();

                    if (killTimer == null)
                    {
                        // Without a kill timer, an emitter that has run longer than its minimum
                        // particle energy and still has no particles is treated as finished and
                        // stopped.
                        if(emitter.emit && Time.time - _startTime >  emitter.minEnergy && emitter.particleCount == 0)
                           emitter.emit = false;
                    }

                    if (emitter.emit || emitter.particleCount != 0)
                        result = false;
                }
            }
        }
        return result;
    }
    #endregion
    #endregion

    #region Public Methods
    public void StartEmit()
    {
        if (_fading && OneShot)
            return;

        foreach (ParticleEmitter emitter in _particlesEmitters)
            emitter.emit = true;

        foreach (MeshRenderer mr in _meshRenderers)
            mr.enabled = true;
    }

    public void StopEmit()
    {
        // Setting _fading blocks StartEmit, EnableEmitter and calibration from restarting a
        // one-shot effect until the next Activate clears it.
        _fading = true;

        foreach (ParticleEmitter emitter in _particlesEmitters)
            if (emitter != null)
                emitter.emit = false;

        foreach (MeshRenderer mr in _meshRenderers)
            mr.enabled = false;
    }

    /// <summary>
    /// Like StopEmit, but live particles are removed at once instead of dying out.
    /// </summary>
    public void ClearEmit()
    {
        _fading = true;

        foreach (ParticleEmitter emitter in _particlesEmitters)
            if (emitter != null)
            {
                emitter.emit = false;
                emitter.ClearParticles();
            }

        foreach (MeshRenderer mr in _meshRenderers)
            mr.enabled = false;
    }

    /// <summary>
    /// Writes directly onto the emitters and leaves the stored attributes untouched, so
    /// RestoreEmissions or a later calibration replaces these values.
    /// </summary>
    public void AdjustEmissions(int min, int max)
    {
        foreach (KeyValuePair<ParticleEmitter, ParticleEmissionAttributes> emitter in _dictParticleEmitter)
        {
            if (emitter.Key != null)
            {
                emitter.Key.maxEmission = max;
                emitter.Key.minEmission = min;
            }
        }

    }
    
    /// <summary>
    /// Goes back to the Awake values without quality scaling, unlike CalibrateEmission.
    /// </summary>
    public void RestoreEmissions()
    {        
        foreach (KeyValuePair<ParticleEmitter, ParticleEmissionAttributes> emitter in _dictParticleEmitter)
        {
            if (emitter.Key != null)
            {
                emitter.Key.minEmission = emitter.Value.default_min;
                emitter.Key.maxEmission = emitter.Value.default_max;
            }
        }

    }
    #endregion
}
