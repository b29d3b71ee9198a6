/*
 * Notification for an item whose delay has finished; only pet eggs get a panel. OpenItem first
 * removes the notification and closes the notification center, then uses the item if its timer has
 * expired at GameGlobals.Now.
 */
using UnityEngine;
using A2m.Server;

public class UIReadyDelayedItemNotification : UIAbstractCategoricalNotification<ItemDescription> {
    private const string CATEGORY_PET_EGG = "PetEgg";
    private const string PET_EGG_OPEN_ANIMATION = "PetEggOpenAnimation";

    protected override void PopulateCategoryContainer(ItemDescription item) {
        if (item.SubCategoryId == ItemSubCategory.EGG)
        {
            UIContainer petEggContainer = GetCategoryContainer(CATEGORY_PET_EGG);
            if (petEggContainer == null) {
                return;
            }

            ShowCategoryContainer(petEggContainer);
        } else {
            Debug.LogWarning("Can't show UIReadyDelayedItemNotification.  Unknown type for " + item.ItemName);
        }
    }

    private void OpenItem() {
        ItemDescription item = GetData();
        GameFlow.HUDWindow.NotificationProxy.RemoveReadyDelayedItemNotification(item);

        CloseNotificationCenter();

        // The notification is removed either way. An item whose timer has not expired is left
        // unused, with a warning.
        if (item.IsDelayUseTimerExpired(GameGlobals.Now)) {
            GameFlow.InventoryManager.UseItem(item);
        } else {
            Debug.LogWarning(item.ItemName + " has already been opened.  Deleting the notification but not starting a new timer.");
        }
    }
}
