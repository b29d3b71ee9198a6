/*
 * Shrinks a UI container from its top edge as a cooldown runs, so the overlay's visible part sinks
 * toward its bottom and vanishes when the time is up. The SetDuration and SetExpiry overloads fix
 * the total duration and the expiry moment. The remaining and elapsed getters derive progress from
 * the wall clock. Play starts a coroutine that reapplies the eased height once per second. Start
 * must run first: it records the original rectangle that the loop measures from and that ForceStop
 * restores.
 */
using System;
using System.Collections;
using UnityEngine;

//-------------------------------------------
// UICooldownTimerOverlay Class
// Overlays itself over another UILabel and expands/contracts based on a specified time value (e.g. cooldown timer)
//
//-------------------------------------------
[AddComponentMenu("UI/Components/Labels/Others/Cooldown timer overlay")]
public class UICooldownTimerOverlay : UIContainer
{
    /// <summary>
    /// IsDone compares the clamped elapsed fraction to this, so it turns true only once the wall
    /// clock reaches the expiry.
    /// </summary>
    private const float DONE_PERCENTAGE = 1.0f;
    public GemoetricUtils.EasingPresets EasingStrategy;

    // Time that is selected, e.g. 1 minutes or 15 seconds
    private int duration = 0;
    private DateTime expiry = DateTime.MinValue;
    private DateTime startTime = DateTime.MinValue;

    // Controls
    private volatile bool isPlaying = false;
    private UILabel background = null;
    private Rect originalOuterWindowParams;

    public override void Start()
    {
        base.Start();
        background = gameObject.transform.GetComponentInChildren<UILabel>();

        // Keep track of control's original dimensions
        this.originalOuterWindowParams = this.RenderWindow.WindowParams;

        this.ForceStop();
    }

    public UICooldownTimerOverlay SetDuration(int duration)
    {
        return SetDuration(duration, DateTime.Now);
    }

    public UICooldownTimerOverlay SetDuration(int duration, DateTime startTime)
    {
        this.duration = duration;
        // The expiry is counted from the current time, not from the given startTime.
        this.expiry = DateTime.Now.AddSeconds(duration);
        this.startTime = startTime;
        return this;
    }

    public UICooldownTimerOverlay SetDuration(int remainingDuration, int totalDuration)
    {
        this.duration = totalDuration;
        this.expiry = DateTime.Now.AddSeconds(remainingDuration);
        // The start is worked back from the expiry: 20 s remaining of a 60 s total puts it 40 s in
        // the past.
        this.startTime = expiry.Subtract(new TimeSpan(0, 0, totalDuration));
        return this;
    }
    public UICooldownTimerOverlay SetExpiry(DateTime expiry)
    {
        return SetExpiry(expiry, DateTime.Now);
    }
    
    public UICooldownTimerOverlay SetExpiry(DateTime expiry, DateTime startTime)
    {
        // Rounded up to whole seconds, so an expiry 30.5 s after startTime gives a duration of 31.
        this.duration = (int)Math.Ceiling(expiry.Subtract(startTime).TotalSeconds);
        this.expiry = expiry;
        this.startTime = startTime;

        return this;
    }

    public UICooldownTimerOverlay SetExpiry(DateTime expiry, int totalDuration)
    {
        this.duration = totalDuration;
        this.expiry = expiry;
        this.startTime = expiry.Subtract(new TimeSpan(0, 0, totalDuration));

        return this;
    }

    public int GetElapsedDuration()
    {
        return this.duration - this.GetRemainingDuration();
    }
    public float GetElapsedDurationPercentage()
    {
        // A zero or negative duration counts as fully elapsed, so IsDone is true at once and the
        // eased height uses a remaining fraction of 0.
        if (duration < 1)
        {
            Debug.LogWarning("Duration is < 1, return 1 for duration " + duration);
            return 1.0f;
        }

        return Mathf.Clamp01((float)this.GetElapsedDuration() / duration);
    }
    
    public int GetRemainingDuration()
    {
        // Rounded up, so 15.2 s left reads as 16 and the value reaches zero or below only at or
        // after the expiry; with a 60 s duration that gives 44 elapsed, about 0.73 of the whole.
        return (int)Math.Ceiling(expiry.Subtract(DateTime.Now).TotalSeconds);
    }
    public float GetRemainingDurationPercentage()
    {
        return 1.0f - this.GetElapsedDurationPercentage();
    }

    public bool IsDone()
    {
        return (this.GetElapsedDurationPercentage() >= DONE_PERCENTAGE);
    }

    public void Play()
    {
        this.SetDisplay(true);
        this.isPlaying = true;
        StartCoroutine(PlayLoop());
    }

    public void Stop()
    {
        if (this.isPlaying)
        {
            this.ForceStop();
        }
    }

    private IEnumerator PlayLoop()
    {
        float originalHeight = this.originalOuterWindowParams.height;
        float originalYMin = this.originalOuterWindowParams.yMin;

        while (this.isPlaying)
        {
            float newHeight = GetEasedHeight();
            float yPushdown = (originalHeight - newHeight);

            // For the current UIContainer, push down and expand its height (based on cooldown timer)
            this.RenderWindow.WindowParams.yMin = originalYMin + yPushdown;
            this.RenderWindow.WindowParams.height = newHeight;

            // For the child label, anchor it to the bottom
            this.background.RenderWindow.WindowParams.yMin = yPushdown * -1;

            if (this.IsDone())
            {
                break;
            }

            yield return new WaitForSeconds(1f);
        }

        this.Stop();
    }

    private void ForceStop()
    {
        this.isPlaying = false;
        this.SetDisplay(false);

        // Reset
        this.RenderWindow.WindowParams = this.originalOuterWindowParams;
        this.background.RenderWindow.WindowParams.yMin = 0f;
    }

    private float GetEasedHeight()
    {
        return this.originalOuterWindowParams.height - GemoetricUtils.Easing.Ease(this.EasingStrategy, this.GetRemainingDurationPercentage(), this.originalOuterWindowParams.height, 0f);
    }
}
