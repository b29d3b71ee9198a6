/*
 * Filters physics trigger events down to the "Player"-tagged collider and passes them to optional
 * enter, stay and exit delegates, adding a timed exit. Enter records the collider and the time;
 * each stay refreshes the time, or runs enter itself if no enter was seen. Update calls exit once
 * FORCE_EXIT_DELAY seconds pass without a refresh. Exit resets the time to -1, so it fires at most
 * once per entry. The owner must call Update every frame and forward its trigger events here.
 */
using UnityEngine;

public class TriggerHandler
{
    // force exit happen if mobile didn't fire the trigger exit event for a long time
    private const float FORCE_EXIT_DELAY = 0.4f;
    public delegate void OnTriggerDelegate(Collider hit);

    private OnTriggerDelegate _onTriggerEnter;
    private OnTriggerDelegate _onTriggerStay;
    private OnTriggerDelegate _onTriggerExit;

    private Collider  _inTriggerObject;
    /// <summary>
    /// -1 means no player is inside; any other value is the Time.time of the last enter or stay.
    /// Example: a last stay at 10.0 forces an exit at the first Update at or after 10.4.
    /// </summary>
    private float _timeSinceLastTriggered = -1;

    public TriggerHandler(OnTriggerDelegate onTriggerEnter, OnTriggerDelegate onTriggerStay, OnTriggerDelegate onTriggerExit)
    {
        _onTriggerEnter = onTriggerEnter;
        _onTriggerStay = onTriggerStay;
        _onTriggerExit = onTriggerExit;
    }

    public virtual void Update()
    {
        // check if time to auto exit trigger
        if (_timeSinceLastTriggered != -1)
        {
            // auto trigger if needed
            if (Time.time - _timeSinceLastTriggered >= FORCE_EXIT_DELAY)
            {
                OnTriggerExit(_inTriggerObject);
            }
        }
    }

    public void OnTriggerEnter(Collider hit)
    {
        if (hit.gameObject.tag == "Player" && !GameFlow.IsLoadingScreenEnable())
        {
            _timeSinceLastTriggered = Time.time;
            _inTriggerObject = hit;

            if (_onTriggerEnter != null)
            {
                _onTriggerEnter(hit);
            }
        }
    }

    public void OnTriggerStay(Collider hit)
    {
        if (hit.gameObject.tag == "Player")
        {
            if (_timeSinceLastTriggered == -1)
            {
                OnTriggerEnter(hit);
            }
            else
            {
                _timeSinceLastTriggered = Time.time;

                if (_onTriggerStay != null)
                {
                    _onTriggerStay(hit);
                }
            }
        }
    }

    public void OnTriggerExit(Collider hit)
    {
        if (hit != null && hit.gameObject.tag == "Player" && _timeSinceLastTriggered != -1)
        {
            _timeSinceLastTriggered = -1;

            if (_onTriggerExit != null)
            {
                _onTriggerExit(hit);
            }
            _inTriggerObject = null;
        }
    }
}
