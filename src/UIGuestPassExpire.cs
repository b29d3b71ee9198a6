/*
 * Handles the guest-pass-expired popup. Clicking Become a Member opens the membership flow,
 * reports the answer, and closes the menu.
 */
using UnityEngine;

public class UIGuestPassExpire : MonoBehaviour
{
	private bool _becomeAMemberClicked;

	public bool WasBecomeAMemberClicked()
	{
		return _becomeAMemberClicked;
	}

	private void Start()
	{
		_becomeAMemberClicked = false;
	}

	private void QuitMenu()
	{
		GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.GuestPassExpired);
	}

	public void BecomeAMemberClicked(string param)
	{
		// The menu container's Data must hold a bool. That value is passed on as the second
		// argument of the answer.
		bool wasEndingGP = (bool) GameFlow.HUDWindow.GuestPassExpired.MenuContainer.Data;
		GameFlow.HUDWindow.BecomeAMember("Guest Pass Expired");

		if (wasEndingGP)
		{
			GameGlobals.CharacterHandler.GuestPassExpirePopupAnswer(true, true);
		}
		else
		{
			GameGlobals.CharacterHandler.GuestPassExpirePopupAnswer(true, false);
		}
		_becomeAMemberClicked = true;

		Omniture.LogOmniture("MQStats.linkGPassExpired");
		QuitMenu();
	}
}
