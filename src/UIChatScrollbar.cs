using UnityEngine;

[AddComponentMenu("UI/HUD/Windows/SubWindow/Chat/UIChatScrollbar")]
public class UIChatScrollbar : UIScrollbar
{
    /**
     * Update the scrollbar position
     * 
     * @param height The actual textchat total height
     */
    public void UpdateScrollbarPosition(float height)
    {
        // The current total text height becomes both the minimum and the current value, placing
        // the bar at that end.
        this.MinValue = height;
        this.SetValue(height);
    }
}
