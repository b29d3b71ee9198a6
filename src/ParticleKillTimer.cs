using UnityEngine;

[AddComponentMenu(("FX/ParticleKillTimer"))]
public class ParticleKillTimer : MonoBehaviour 
{
    public float StopEmitTimer = 0;
    ParticleEmitter pe;
    float _startTime;

    void Start()
    {
        pe = GetComponent<ParticleEmitter>();
        _startTime = Time.time;
    }

    void OnEnable()
    {
        // Re-enabling restarts the countdown; Start also sets it for the first run.
        _startTime = Time.time;
    }

    // Update is called once per frame
    void Update()
    {
        // Turn off the emitter if the time is expired
        if (Time.time - _startTime > StopEmitTimer)
        {
            pe.emit = false;
        }
    }
}
