/*
 * Each frame, once the HUD exists and no loading screen shows, opens the Monkey Blast HUD menu
 * until it reports open, reopening it when closed.
 */
using UnityEngine;

public class MonkeyBlastInitUI : MonoBehaviour
{
    private bool _isInit;
	
	void Update ()
    {
        if(GameFlow.HUDWindow != null)
        {
            if (!_isInit || !GameFlow.HUDWindow.IsMenuOpen(GameFlow.HUDWindow.MonkeyBlastHud))
            {
				if (!GameFlow.IsLoadingScreenEnable())
				{
					_isInit = GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.MonkeyBlastHud);
				}
            }
        }

    }

}
