/*
 * Points a tutorial step at the Yes button of an open confirmation dialog, checking the generic
 * confirmation message before the purchase confirmation variant. SetFocus resolves that button and
 * starts its tutorial flash, then lets the base class focus it and register the click handler.
 * OnDisable stops the flash again, using the same dialog order.
 */
using UnityEngine;
using A2m.Server;

[AddComponentMenu("UI/Tutorial/Steps/ConfirmationInteraction")]

public class ConfirmationInteraction : UIBaseTurorialInteraction
{
    protected override void OnDisable()
    {
        base.OnDisable();

        if (GameFlow.HUDWindow.ConfirmationMsg.Menu != null && UIItem != null)
        {
            ((UIButton)UIItem).SetTutorialFlash(false);
        }
        //NC Mall Confirmation variations
        else if (GameFlow.HUDWindow.NcMallPurchaseConfirmationMenu.Menu != null && UIItem != null)
        {
            ((UIButton)UIItem).SetTutorialFlash(false);
        }
    }

    public override Rect SetFocus()
    {
        GetInteractionElement();

        if (UIItem != null)
        {
            base.SetFocus();
        }
        // When UIItem is null, GetUIRect returns an all-zero rect, and the base focus logic is
        // skipped.
        return GetUIRect(UIItem);
    }

    private void GetInteractionElement()
    {
        if (GameFlow.HUDWindow.ConfirmationMsg.Menu != null)
        {
            UIItem = GameFlow.HUDWindow.ConfirmationMsg.Menu.transform.FindChild("Yes").GetComponent<UIButton>();
            ((UIButton)UIItem).SetTutorialFlash(true);
        }
        //NC Mall Confirmation variations
        else if (GameFlow.HUDWindow.NcMallPurchaseConfirmationMenu.Menu != null)
        {
            // In the purchase variant the No button is hidden, which leaves the flashing Yes
            // button as the only choice.
            UIBaseComponent noButton = GameFlow.HUDWindow.NcMallPurchaseConfirmationMenu.Menu.transform.FindChild("No").GetComponent<UIButton>();
            noButton.SetDisplay(false);
            UIItem = GameFlow.HUDWindow.NcMallPurchaseConfirmationMenu.Menu.transform.FindChild("Yes").GetComponent<UIButton>();
            ((UIButton)UIItem).SetTutorialFlash(true);
        }
    }

    private void OpenBuyItemMenu(string menuOpened, object data)
    {
        GameFlow.HUDWindow.MenuInstantiateDone -= OpenBuyItemMenu;

        if (menuOpened == GameFlow.HUDWindow.NcMallPurchaseConfirmationMenu.MenuName || menuOpened == GameFlow.HUDWindow.ConfirmationMsg.MenuName)
        {
            SetFocus();
        }
    }
}
