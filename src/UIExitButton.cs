/*
 * Closes the window set in WindowToClose. Start caches that window's UIContainer and swaps the
 * click data for the window's name. OnClick can hand the close to the HUD window. QuitMenu hides
 * the window, or, while the notification container is open, moves that container on to its next
 * popup instead.
 */
using UnityEngine;

/// <summary>
/// UI exit button. As the UIButton method doesn't work with windows when inheriting, use OnClick.
/// </summary>
[AddComponentMenu("UI/Components/Buttons/Others/ExitButton")]
public class UIExitButton : UIButton 
{
	public GameObject WindowToClose;
	public bool SendToHudWindow;

	private UIContainer _windowToClose;
	private string _initialMsg;
	
	public override void Start()
	{
		ClickOnRelease = true;
		base.Start();
		_windowToClose = WindowToClose.GetComponent<UIContainer>();
		// Keeps the configured click data so QuitMenu can still pass it with CloseMenu after the
		// click data is replaced by the window name.
		_initialMsg = MessageDataOnClick; 
		MessageDataOnClick = _windowToClose.name;
	}
	
	public void QuitMenu()
	{
		if(_windowToClose != null)
		{
			if(string.IsNullOrEmpty(this.SoundOnClick))
			{
				GameFlow.HUDWindow.PlayUISound("OnSelect");
			}
			
			if(GameFlow.HUDWindow.IsMenuOpen(GameFlow.HUDWindow.NotificationInfoContainer))
			{
				GameFlow.HUDWindow.NotificationInfoContainer.Menu.GetComponent<UINotificationInfoContainer>().ShowNextPopupOrClose();
			}
			else
			{
				_windowToClose.SetDisplay(false);
				
				_windowToClose.SendMessage("CloseMenu", _initialMsg, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
	
	public override void OnClick()
	{			
		base.OnClick();
			
		if(this.MessageOnClick != string.Empty && SendToHudWindow && GameFlow.HUDWindow != null)
		{
			GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.Menus[WindowToClose.name]);
		}
	}
}
