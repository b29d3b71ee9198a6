/*
 * Holds the item an inspector shows and its icon. The one-argument SetItem looks the icon up by
 * the item's prefab name and uses null for a null item. RemoveItem clears both fields.
 */
using UnityEngine;
using A2m.Server;

//Add this on any UIItem component to use the inspector manager
[AddComponentMenu("UI/Inspector/UIItemInspector")]
public class UIItemInspector : UIInspectable 
{
    public InspectorDefines.InspectedObjectType InspectedObjectType = InspectorDefines.InspectedObjectType.InventoryItem;
    public string DefaultName;
    public Texture2D ItemIcon;
    public ItemDescription GameItem;
    public bool ShowSaleAndDiscount = false;
    public bool AddDelayBeforeInspectDisplay = false;

    public void SetItem(ItemDescription item)
    {
        GameItem = item;
        SetItem(item, item != null ? GameFlow.IconBankManager.GetItemIcon(item.PrefabName) : null);
    }

    public void SetItem(ItemDescription item, Texture2D itemIcon)
    {
        ItemIcon = itemIcon;
        GameItem = item;
    }

    public void RemoveItem()
    {
        SetItem(null, null);
    }

}
