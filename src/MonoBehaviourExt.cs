/*
 * Base MonoBehaviour that counts frames and sums frame times to report an average frame rate, and
 * times each update with a stopwatch. Start resets the counters, enables measurement and registers
 * any subclass whose type name contains "Controller" with GameFlow.DebugToolsManager. Update
 * starts the stopwatch and counts the frame. UpdateEnd reads that stopwatch, so it must run after
 * Update in the same frame while enabled.
 */
using System;
using System.Diagnostics;

public class MonoBehaviourExt : UnityEngine.MonoBehaviour
{
    int _updateCount;
    float _sumDeltas;
    Stopwatch _sw;
    double _swElapsedTotal;
    double _swAverage;
    protected bool _enabled = false;
    protected UnityEngine.Renderer _myrenderer;

    public virtual void Awake()
    {
    }

    public virtual void Start ()
    {
        _updateCount = 0;
        _sumDeltas = 0.0f;
        _swElapsedTotal = 0;
        _swAverage = 0;
        
        _enabled = true;
        _myrenderer = GetComponentInChildren<UnityEngine.Renderer>();

        string mtype = GetType().Name;
        if(mtype.Contains("Controller"))
        {
            UnityEngine.Debug.Log("LDI:MonoBehaviourExt.Start name " + GetType().Name);
            GameFlow.DebugToolsManager.AddMonoScript(this);
        }
    }
        
    public virtual void Update ()
    {
        if(_enabled)
        {
             _sw = Stopwatch.StartNew();
            UpdateCount(UnityEngine.Time.deltaTime);
        }
    }

    public virtual void UpdateEnd()
    {
        if (_enabled)
        {
            double tt  = _sw.Elapsed.TotalMilliseconds;

            // Milliseconds are divided by 1000, so the total and the average are in seconds; for
            // example, 0.5 s over 100 updates gives an average of 0.005 s.
            _swElapsedTotal += (tt/1000.0f);

            _swAverage = _swElapsedTotal / _updateCount;
        } 
    }

    public void SetEnable(bool enable)
    {
        _enabled = enable;
    }

    public bool IsEnabled()
    {
        return _enabled;
    }

    public void EnableRenderer()
    {
        _myrenderer.enabled = true;
    }

    public void UpdateCount(float delta)
    {
        _sumDeltas += delta;
        _updateCount++;
    }

    public void ResetUpdateCount()
    {
        _updateCount = 0;
        _sumDeltas = 0;
    }

    public int GetUpdateCount()
    {
        return _updateCount;
    }

    public string GetAverageFPS()
    {
        // Frames are divided by summed seconds, so 60 updates over 1.2 s give 50. With no updates
        // since a reset this is 0/0, which gives NaN.
        float fps = _updateCount / _sumDeltas;
        string strFPS = "Avg. FPS " + fps;
        return strFPS;
    }
} 
