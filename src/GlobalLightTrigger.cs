/*
 * Fades six scene lights, found by child name under GameFlow.LightManager, to zero while the
 * player is inside this trigger and back up to their starting intensities after the player leaves.
 * Start records each light's intensity as its ceiling. The trigger callbacks only flip _state, and
 * Update moves every light one step toward zero or its ceiling each frame, with the clamp holding
 * it once it gets there. _inside keeps a single stay from counting as a second entry.
 */
using UnityEngine;

public class GlobalLightTrigger : MonoBehaviour
{

    Light _back;
    Light _backMain;
    Light _main;
    Light _mainMain;
    Light _up;
    Light _upMain;

    /// <summary>
    /// These are placeholders until Start overwrites them with the lights' real intensities, which
    /// then serve as both the fade ceiling and the per-second step size.
    /// </summary>
    float _backStart = 1;
    float _backMainStart = 1;
    float _mainStart = 1;
    float _mainMainStart = 1;
    float _upStart = 1;
    float _upMainStart = 1;

    /// <summary>
    /// The toggles compare states by declaration order, so GoingDown and Off must stay declared
    /// before GoingUp and On.
    /// </summary>
    private enum IntensityLevel
    {
        GoingDown,
        Off,
        GoingUp,
        On
    }

    /// <summary>
    /// Starts at On, so the first entry by the player yields GoingDown and the lights dim.
    /// </summary>
    private IntensityLevel _state = IntensityLevel.On;
    private bool _inside = false;

    /// <summary>
    /// Seconds a full fade takes, because each step is the starting intensity divided by this value
    /// times the frame time.
    /// </summary>
    public float FadeTime = 1;

    // Use this for initialization
    void Start()
    {

        // Each name must match a direct child of GameFlow.LightManager that carries a Light
        // component.
        _back = GameFlow.LightManager.transform.FindChild("back").GetComponent<Light>();
        _backMain = GameFlow.LightManager.transform.FindChild("back_main").GetComponent<Light>();
        _main = GameFlow.LightManager.transform.FindChild("main").GetComponent<Light>();
        _mainMain = GameFlow.LightManager.transform.FindChild("main_main").GetComponent<Light>();
        _up = GameFlow.LightManager.transform.FindChild("up").GetComponent<Light>();
        _upMain = GameFlow.LightManager.transform.FindChild("up_main").GetComponent<Light>();

        // Captured once here, so intensity changes made elsewhere afterwards do not move the fade
        // ceiling.
        _backStart = _back.intensity;
        _backMainStart = _backMain.intensity;
        _mainStart = _main.intensity;
        _mainMainStart = _mainMain.intensity;
        _upStart = _up.intensity;
        _upMainStart = _upMain.intensity;
    }

    protected virtual void OnTriggerEnter(Collider hit)
    {
        if (hit.gameObject.tag == "Player")
        {
            // OnTriggerStay fires on every physics step, so this flag keeps a player who stays
            // inside from toggling the fade again.
            if (!_inside)
            {

                _inside = true;

                ChangeState();

            }
        }
    }

    /// <summary>
    /// Flips the fade direction: On or GoingUp becomes GoingDown, and GoingDown or Off becomes
    /// GoingUp, so a reversal mid-fade continues from the current intensity.
    /// </summary>
    void ChangeState()
    {
        if (_state < IntensityLevel.GoingUp)
        {
            _state = IntensityLevel.GoingUp;
        }
        else
        {
            _state = IntensityLevel.GoingDown;
        }
    }
    /// <summary>
    /// Repeats the entry logic, so a player who is already overlapping while _inside is false, for
    /// example after a missed OnTriggerEnter, still starts the fade.
    /// </summary>
    protected virtual void OnTriggerStay(Collider hit)
    {
        if (hit.gameObject.tag == "Player")
        {
            if (!_inside)
            {

                _inside = true;

                ChangeState();

            }
        }
    }

    protected virtual void OnTriggerExit(Collider hit)
    {
        if (hit.gameObject.tag == "Player")
        {
            if (_inside)
            {
                // Same toggle as ChangeState: an exit after an entry reverses the fade and sends
                // the lights back toward their starting intensities.
                if (_state < IntensityLevel.GoingUp)
                {
                    _state = IntensityLevel.GoingUp;
                }
                else
                {
                    _state = IntensityLevel.GoingDown;
                }

                _inside = false;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (_state == IntensityLevel.GoingDown)
        {
            // Example: a start value of 2, a FadeTime of 1 and a 0.02 s frame give a step of 0.04,
            // so zero is reached after 50 such frames; the clamp stops the value from going below
            // 0.
            _back.intensity -= _backStart / FadeTime * Time.deltaTime;
            _back.intensity = Mathf.Clamp(_back.intensity, 0, _backStart);

            _backMain.intensity -= _backMainStart / FadeTime * Time.deltaTime;
            _backMain.intensity = Mathf.Clamp(_backMain.intensity, 0, _backMainStart);

            _main.intensity -= _mainStart / FadeTime * Time.deltaTime;
            _main.intensity = Mathf.Clamp(_main.intensity, 0, _mainStart);

            _mainMain.intensity -= _mainMainStart / FadeTime * Time.deltaTime;
            _mainMain.intensity = Mathf.Clamp(_mainMain.intensity, 0, _mainMainStart);

            _up.intensity -= _upStart / FadeTime * Time.deltaTime;
            _up.intensity = Mathf.Clamp(_up.intensity, 0, _upStart);

            _upMain.intensity -= _upMainStart / FadeTime * Time.deltaTime;
            _upMain.intensity = Mathf.Clamp(_upMain.intensity, 0, _upMainStart);
        }

        if (_state == IntensityLevel.GoingUp)
        {
            // The rising fade uses the same rate, and clamping to the start value stops it at the
            // original intensity instead of overshooting.
            _back.intensity += _backStart / FadeTime * Time.deltaTime;
            _back.intensity = Mathf.Clamp(_back.intensity, 0, _backStart);

            _backMain.intensity += _backMainStart / FadeTime * Time.deltaTime;
            _backMain.intensity = Mathf.Clamp(_backMain.intensity, 0, _backMainStart);

            _main.intensity += _mainStart / FadeTime * Time.deltaTime;
            _main.intensity = Mathf.Clamp(_main.intensity, 0, _mainStart);

            _mainMain.intensity += _mainMainStart / FadeTime * Time.deltaTime;
            _mainMain.intensity = Mathf.Clamp(_mainMain.intensity, 0, _mainMainStart);

            _up.intensity += _upStart / FadeTime * Time.deltaTime;
            _up.intensity = Mathf.Clamp(_up.intensity, 0, _upStart);

            _upMain.intensity += _upMainStart / FadeTime * Time.deltaTime;
            _upMain.intensity = Mathf.Clamp(_upMain.intensity, 0, _upMainStart);
        }
    }
}
