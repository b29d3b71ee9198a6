/*
 * Chat log scroll container with no behaviour beyond its scrollbar base class.
 */
using UnityEngine;

[AddComponentMenu("UI/HUD/Windows/SubWindow/Chat/UIScrollChatLogWindow")]
public class UIScrollChatLogWindow : UIScrollBarsViewedContainer
{
    public UIScrollChatLogWindow()
        : base()
    { }
}
