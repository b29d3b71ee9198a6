/*
 * Shows a countdown bar that follows a world transform. ShowMeter records the start time and
 * duration and empties the bar's back. Each frame while shown, Update projects the target into an
 * 800 x 600 layout space and positions the container above it, then sizes the back to the
 * remaining share of the reference width. The bar hides once that share reaches zero or the target
 * is gone. HideMeter starts a half-second transition, and QuitMenu hides the container and closes
 * it through the HUD.
 */
using UnityEngine;

[AddComponentMenu("UI/HUD/Windows/Others/UIMeter")]
public class UIMeter : MonoBehaviour
{	
    private const float		METER_Y_OFFSET = -100f;
    
    private UILabel			_meterBack;
    private UIContainer		_meterContainer;
    private Transform       _meterAttachTo;
    private UITransitionHandler _containerTransition;
    private Vector2         _meterOffset = Vector2.zero;
    private float           _referenceWidth;
    private float           _meterLength;
    private float           _meterStartTime;
    private bool            _showMeter;
    
    void Awake()
    {
        _meterContainer = gameObject.GetComponent<UIContainer>();
        _containerTransition = gameObject.GetComponent<UITransitionHandler>();
        _meterBack = transform.FindChild("Meter_Back").GetComponent<UILabel>();
    }
    
    void Update()
    {
        if(_showMeter)
        {
            if(_meterAttachTo != null)
            {
                Vector3 newMeterPosition = GameFlow.SceneCamera.WorldToScreenPoint(new Vector3(_meterAttachTo.position.x + _meterOffset.x, _meterAttachTo.position.y + _meterOffset.y, _meterAttachTo.position.z));
                // Screen pixels are scaled into the 800 x 600 layout: on a 1600-wide screen, x =
                // 800 becomes 400.
                newMeterPosition.x *= 800f/Screen.width;
                newMeterPosition.y *= 600f/Screen.height;
            
                _meterContainer.RenderWindow.WindowParams.x = newMeterPosition.x - _meterContainer.RenderWindow.WindowParams.width/2;
                // Screen y counts up from the bottom and the layout counts down from the top, so y
                // is flipped, then the offset raises the bar. A projected y of 300 gives 600 - 300
                // - 100 = 200.
                _meterContainer.RenderWindow.WindowParams.y = 600 - newMeterPosition.y + METER_Y_OFFSET;
                _meterContainer.SetDisplay(true);
            
                // With a 4 s length and 1 s elapsed, the share is 0.25, so the back is drawn at
                // 0.75 of the reference width.
                float updatedWidthPercent = (Time.time-_meterStartTime)/_meterLength;
                updatedWidthPercent = 1 - Mathf.Clamp(updatedWidthPercent, 0, 1);
                _meterBack.RenderWindow.WindowParams.width = updatedWidthPercent*_referenceWidth;
            
                if(updatedWidthPercent <= 0)
                    HideMeter();
            }
            else
                HideMeter();
        }
    }
    
    /// <summary>
    /// endTime is an absolute Time.time value; the back width seen on the first call is saved as
    /// the full width, then the back is set to zero.
    /// </summary>
    public void ShowMeter(float endTime, Transform attachTo, Vector2 offset)
    {
        _meterLength = endTime - Time.time;
        _meterStartTime = Time.time;
        _showMeter = true;
        if(_referenceWidth <= 0)
            _referenceWidth = _meterBack.RenderWindow.WindowParams.width;
        _meterBack.RenderWindow.WindowParams.width = 0;
        _meterOffset = offset;
        _meterAttachTo = attachTo;
        // Alpha goes back to 1 because HideMeter's transition may have faded the container.
        _meterContainer.SetAlpha(1.0f);
    }
    
    public void HideMeter()
    {
        _showMeter = false;
        // Only the transition runs here. Clearing _showMeter stops Update from moving or
        // redisplaying the container.
        _containerTransition.Duration = 0.5f;
        _containerTransition.SetTransition(false);
    }

    public void QuitMenu()
    {
        _meterContainer.SetDisplay(false);
        GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.Meter);
    }
}
