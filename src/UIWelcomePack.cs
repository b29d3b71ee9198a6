/*
 * Shows what a pack item contains. It gets the pack's item-id-to-quantity map from the vendor
 * catalog, picks a background and a slot layout, and fills that layout's slots. Level-1 packs use
 * their own background and slot set. Other packs show a level header and choose a layout by how
 * many distinct items the map holds. Each filled slot gets an icon, a member-only marker, a
 * quantity label and an inspector item, and any slot past the map's count is disabled and hidden.
 */
using System.Collections.Generic;
using A2m.Server;
using UnityEngine;

public class UIWelcomePack : MonoBehaviour
{
    #region Member Variables

    // GUI elements.
    public UILabel LevelHeader;
    public UILabel Level1Background;
    public UILabel Layout3Background;
    public UILabel Layout5Background;
    public UIContainer LayoutLevel1Contianer;
    public UIContainer Layout4Contianer;
    public UIContainer Layout5Contianer;
    public GameObject[] LayoutLevel1Items;
    public GameObject[] Layout4Items;
    public GameObject[] Layout5Items;
    /// <summary>
    /// Quantities below this show an empty label; with the default of 2, a single item shows no
    /// "x1".
    /// </summary>
    public int MinimumQuantity = 2;

    

    #endregion

	#region Public Methods

    public void ShowPackContents(ItemDescription itemDescription)
    {
        Dictionary<int, int> itemQuantityMap = GameFlow.VendorCatalogsXML.GetSuperPacksItemQuantityMap(itemDescription.ItemId);
        SelectBackground(itemDescription, itemQuantityMap);
        PopulateItems(itemDescription, itemQuantityMap);
    }

    void SelectBackground(ItemDescription itemDescription, Dictionary<int, int> itemQuantityMap)
    {
        // Hides all backgrounds.
        LevelHeader.SetDisplay(false);
        Level1Background.SetDisplay(false);
        Layout3Background.SetDisplay(false);
        Layout5Background.SetDisplay(false);
        // For level 1 packs.
        if (itemDescription.LevelRequired == 1)
        {
            Level1Background.SetDisplay(true);
            return;
        }

        LevelHeader.SetDisplay(true);
        LevelHeader.SetText("Level " + itemDescription.LevelRequired);
        // Fewer than 4 distinct items use the 3-layout background; 4 or more use the 5-layout
        // background.
        if (itemQuantityMap.Count < 4)
        {
            Layout3Background.SetDisplay(true);
        }
        else
        {
            Layout5Background.SetDisplay(true);
        }
    }

    void PopulateItems(ItemDescription itemDescription, Dictionary<int, int> itemQuantityMap)
    {
        // Hidden by default.
        LayoutLevel1Contianer.SetDisplay(false);
        Layout4Contianer.SetDisplay(false);
        Layout5Contianer.SetDisplay(false);

        GameObject[] containersToUse;
        if (itemDescription.LevelRequired == 1)
        {
            LayoutLevel1Contianer.SetDisplay(true);
            containersToUse = LayoutLevel1Items;
        }
        else if (itemQuantityMap.Count == 4)
        {
            Layout4Contianer.SetDisplay(true);
            containersToUse = Layout4Items;
        }
        else
        {
            Layout5Contianer.SetDisplay(true);
            containersToUse = Layout5Items;
        }

        int index = 0;
        // The dictionary's enumeration order decides which slot each item lands in.
        foreach (KeyValuePair<int, int> pair in itemQuantityMap)
        {
            int itemId = pair.Key;
            int quantity = pair.Value;

            // Items beyond the available slots are logged and not shown.
            if (index >= containersToUse.Length)
            {
                Debug.LogError(string.Format("More items in this pack ({0}) than there are item containers ({1}) to show them.", itemQuantityMap.Count, containersToUse.Length));
                break;
            }

            ItemDescription currentItem = GameGlobals.ItemHandler.GetItemFromId(itemId);
            Texture2D itemIcon = GameFlow.IconBankManager.GetItemIcon(currentItem.PrefabName);

            UIContainer container = containersToUse[index].GetComponent<UIContainer>();
            container.SetDisplay(true);
            // Both display and enabled are set, and the loop at the end reverses both for unused
            // slots.
            container.enabled = true;

            containersToUse[index].transform.FindChild("Icon").GetComponent<UILabel>().ChangeNormalBackground(itemIcon);
            UILabel memberOnlyIcon = containersToUse[index].transform.FindChild("MemberOnlyIcon").GetComponent<UILabel>();
            if (currentItem.MemberOnly)
            {
                memberOnlyIcon.SetDisplay(true);
                
            }
            else
            {
                memberOnlyIcon.SetDisplay(false);
            }
            Transform quantityObject = containersToUse[index].transform.FindChild("Quantity");
            UILabel quantityLabel = quantityObject.GetComponent<UILabel>();
            // A quantity of 1 counts as none.
            if (quantity >= MinimumQuantity)
            {
                quantityLabel.SetText("x" + quantity);
            }
            else
            {
                quantityLabel.SetText(string.Empty);
            }
                        
            // The inspector sits on the quantity object, so it carries the item description for
            // that slot.
            quantityObject.GetComponent<UIItemInspector>().SetItem(currentItem);

            index++;
        }
        // Fill the rest with disabled containers.
        for (; index < containersToUse.Length; index++)
        {
            UIContainer container = containersToUse[index].GetComponent<UIContainer>();
            container.enabled = false;
            container.SetDisplay(false);
        }
    }

    #endregion
}
