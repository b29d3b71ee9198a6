/*
 * Runs a timed explosive. Nothing happens until Launch stores a start time and lifetime. Through
 * the second half of that lifetime, Update flashes the mesh between red and white ever faster. At
 * the end it plays the first sound name, spawns the explosion effect at the current position and
 * destroys the object.
 */
using UnityEngine;

[AddComponentMenu("GameObjects/Projectiles/ExplodableController")]
public class ExplodableController : GadgetController {
    public string ExplosionFXPrefab;
    private MeshRenderer _meshRenderer;
    private float _startTime;
    private bool _launched = false;
    SoundController _soundController;
    ParticlesController _particleController;

    float _lifeTime;

    public override void Start()
    {
        _meshRenderer = GetComponentInChildren<MeshRenderer>();
        _soundController = GetComponent<SoundController>();
        _particleController = GetComponent<ParticlesController>();
        if (_soundController != null && _soundController.SoundName.Count>0)
            _soundController.AddSoundBank(_soundController.SoundName[0]);        
    }

    public void Update()
    {
        if (!_launched)
            return;

        if (Clock.time >= _startTime + _lifeTime)
        {
            if (_soundController && _soundController.SoundName.Count > 0 && !string.IsNullOrEmpty(_soundController.SoundName[0]))
                _soundController.PlaySound(_soundController.SoundName[0], transform);

            if (!string.IsNullOrEmpty(ExplosionFXPrefab))
                _particleController.PlayParticles(ExplosionFXPrefab, null, -1, transform.position);
            Kill();
        }
        else if (Clock.time > _startTime + _lifeTime / 2)
        {
            float minPingPongTime = 0.075f;
            float maxPingPongTime = 1f;

            // relTime runs from 0 to 1 across the second half; start 0, lifetime 4 and time 3 give
            // (3 - 0 - 2) / 2 = 0.5.
            float relTime = (Clock.time - _startTime - _lifeTime / 2) / (_lifeTime - _lifeTime / 2);

            // Blends the flash period from 1 s down to 0.075 s; at relTime 0.5 it is 0.5375 s.
            float curPingPongTime = (1 - relTime) * maxPingPongTime + relTime * minPingPongTime;
            // PingPong over one period divided by that period gives a 0 to 1 glow used as the
            // red-to-white factor.
            float glow = Mathf.PingPong(Clock.time, curPingPongTime) / curPingPongTime;

            _meshRenderer.material.color = Color.Lerp(Color.red, Color.white, glow);
        }
    }

    public void Launch(float startTime, float lifeTime)
    {
        _launched = true;
        _startTime = startTime;

        _lifeTime = lifeTime;
    }

    public void Kill()
    {
        Destroy(gameObject);
    }
}
