/*
 * Shows a meter that follows a transform on screen and fills as the first party member's oxygen
 * level drops. ShowWaterMeter(true, target) records the target, captures the full bar width on
 * first use and empties the bar. Update then projects the target into an 800×600 UI space,
 * positions the container there, and steps the bar width toward (1 − OxygenLevel) of the reference
 * width. ShowWaterMeter(false) fades the container through its transition, while QuitMenu stops
 * the updates and hides it.
 */
using UnityEngine;

/// <summary>
/// UI Transition used by the Water Meter.
/// Provide an simple In-Out faded transition.
/// </summary>
[AddComponentMenu("UI/HUD/Windows/Others/UIWaterMeter")]
public class UIWaterMeter : MonoBehaviour
{
#region Variables

    public Vector2 MeterOffset;

    private UILabel _meterBack;
    private UIContainer _meterContainer;
    private Transform _waterMeterAttachTo;
    private UITransitionHandler _containerTransition;
    private float _referenceWidth;
    private bool _showWaterMeter;
    private UIPartyMember _player1;

#endregion

#region Life Cycle

    void Awake()
    {
        _player1 = GameFlow.HUDWindow.GroupParty.PartyMembers[0];

        _meterContainer = gameObject.GetComponent<UIContainer>();
        _containerTransition = gameObject.GetComponent<UITransitionHandler>();

        _meterBack = transform.FindChild("Meter_Back").gameObject.GetComponent<UILabel>();
    }

    void Update()
    {
        if (_showWaterMeter)
        {
            // The anchor sits 0.75 world units above the target.
            Vector3 v = GameFlow.SceneCamera.WorldToScreenPoint(new Vector3(_waterMeterAttachTo.position.x, _waterMeterAttachTo.position.y + 0.75f, _waterMeterAttachTo.position.z));
            // Converts screen pixels to the 800×600 layout; for example, on a 1600-pixel-wide
            // screen, x 800 becomes 400.
            v.x = v.x*(800f/Screen.width);
            v.y = v.y*(600f/Screen.height);

            _meterContainer.RenderWindow.WindowParams.x = v.x + MeterOffset.x;
            // Screen y grows upward but UI y grows downward, so the value is flipped against 600.
            _meterContainer.RenderWindow.WindowParams.y = 600 - v.y + MeterOffset.y;
            _meterContainer.SetDisplay(true);

            var progress = 1f - _player1.OxygenLevel;

            // The urgent sound plays below 25% oxygen and starts only when it is not already
            // playing.
            if (_player1.OxygenLevel < 0.25f && !GameFlow.HUDWindow.IsSoundPlaying("OnUrgentWaterMeter")) 
                GameFlow.HUDWindow.PlayUISound("OnUrgentWaterMeter");

            // The bar moves by 1% of its full width per frame.
            float compensation = _referenceWidth*0.01f;
            // increase water level
            if (Mathf.Pow(progress - _meterBack.RenderWindow.WindowParams.width/_referenceWidth, 2) > 0.0004f) //0.0004 = 0.02 * 0.02
            {
                // Example: with progress 0.5 and the bar at 40 of 200 (ratio 0.2), the gap 0.3
                // exceeds 0.02, so the width grows by 2 per frame until it is within 0.02 and then
                // snaps.
                if (progress - _meterBack.RenderWindow.WindowParams.width/_referenceWidth > 0)
                {
                    _meterBack.RenderWindow.WindowParams.width += compensation;
                }
                else
                {
                    _meterBack.RenderWindow.WindowParams.width -= compensation;
                }
            }
            else
            {
                //final step. bring it to exactly its value
                _meterBack.RenderWindow.WindowParams.width = (progress)*_referenceWidth;
            }
        }
    }

#endregion

#region Public Access

    /// <summary>
    /// Called by String State.
    /// Provide a simple transition to show or hide the water meter.
    /// Attach itself to the arg attachTo
    /// </summary>
    public void ShowWaterMeter(bool show, Transform attachTo)
    {
        if (show)
        {
            _showWaterMeter = true;
            _containerTransition.ResetTransition();
            // The width is captured only once and before zeroing, so later shows don't record an
            // empty bar as the reference.
            if (_referenceWidth == 0)
                _referenceWidth = _meterBack.RenderWindow.WindowParams.width;
            _meterBack.RenderWindow.WindowParams.width = 0;
            _waterMeterAttachTo = attachTo;
            _meterContainer.SetAlpha(1.0f);
            
        }
        else
        {
            // Hiding fades the container over 0.5 s; _showWaterMeter stays true, so Update keeps
            // positioning and redisplaying it until QuitMenu.
            _containerTransition.Duration = 0.5f;
            _containerTransition.SetTransition(false);
        }
    }


    public void QuitMenu()
    {
        _showWaterMeter = false;
        _meterBack.RenderWindow.WindowParams.width = 0;
        _meterContainer.SetDisplay(false);
        GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.WaterMeter);
    }

#endregion
}
