/*
 * Builds the toast that tells the player a delayed-use item is ready, and reacts to the player's
 * answer to it. The item travels on the toast as PassThruData. CanDisplayDelayedUseToaster is
 * hooked in as the toast's CanDisplay check, and HandleNotificationAction reads the same item back
 * to either use it or hand it to the notification proxy.
 */
using UnityEngine;
using A2m.Server;

public class InventoryToaster {


    #region member variables

    /// <summary>
    /// Seconds the ready toast stays up before UIToasterNotification.Update expires it with the
    /// IGNORE action.
    /// </summary>
    private const float DELAYED_ITEM_READY_TTL = 10f;

    #endregion member variables


    #region member functions

    public static void ShowDelayedItemReady(ItemDescription item) {
        ToasterValueObject vo = new ToasterValueObject();
        vo.Title = item.ItemName + " is ready to open!";
        vo.ToasterPosition = ToasterValueObject.ToasterPositionTypes.INVENTORY_ICON;
        vo.ConfirmationType = ConfirmationDefines.ConfirmationTypes.InventoryItemReady;
        vo.PassThruData = item;
        vo.TtlSeconds = DELAYED_ITEM_READY_TTL;
        vo.CanDisplay += CanDisplayDelayedUseToaster;
        if (Debug.isDebugBuild) Debug.Log("Created queued and queing toast notification: " + vo);
        GameFlow.HUDWindow.ToasterEventsProxy.QueueToasterNotificationMenu(vo);
    }

    public static bool CanDisplayDelayedUseToaster(ToasterValueObject vo) {
        // PassThruData must be exactly ItemDescription; a subclass fails this GetType comparison,
        // and the toast is then reported as not displayable.
        if (vo == null || vo.PassThruData == null || vo.PassThruData.GetType() != typeof(ItemDescription))
            return false;

        ItemDescription item = (ItemDescription)vo.PassThruData;
        return item.HasDelayUseDuration() && item.IsDelayUseTimerExpired(GameGlobals.Now);
    }

    public static void HandleNotificationAction(ToasterValueObject vo) {
        ItemDescription item = vo.PassThruData as ItemDescription;
        if (item == null) {
            Debug.LogWarning("No item found on " + vo);
            return;
        }

        if (!item.HasDelayUseDuration()) {
            // Delay duration must have been cleared in the server
            return;
        }

        if (!item.IsDelayUseTimerExpired(GameGlobals.Now)) {
            if (Debug.isDebugBuild)
                Debug.Log("Delayed item " + item.ItemName +
                    " has already been opened; doing nothing for toast notification action");
            return;
        }

        // Only ACCEPT uses the item; DENY, DISMISS and a timed-out IGNORE all take the else branch
        // and add the ready item to the accumulated notifications instead.
        if (vo.Action == ToasterValueObject.ToasterAction.ACCEPT) {
            GameFlow.InventoryManager.UseItem(item, false);
        }
        else {
            GameFlow.HUDWindow.NotificationProxy.AccumulateReadyDelayedItemNotification(item);
        }
    }

    #endregion member functions
}
