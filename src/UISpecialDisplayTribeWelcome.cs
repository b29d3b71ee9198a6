/*
 * Shows three items side by side. The displayed item goes in the middle slot Item2, flanked by the
 * items whose ids are in PackItemId[0] (Item1) and PackItemId[1] (Item3). Each slot gets its icon,
 * name, description, cooldown and stats, with stats wrapped one icon per line. A slot with a null
 * container or item stays untouched.
 */
using A2m.Server;
using UnityEngine;

public class UISpecialDisplayTribeWelcome : UISpecialDisplayBase
{
	/// <summary>
	/// Both entries are read, so the array needs at least two ids.
	/// </summary>
	public int[] PackItemId = new int[2];

	public override void SetItemToDisplay(ItemDescription itemToDisplay)
	{
		this.SetItemInfo(GameGlobals.ItemHandler.GetItemFromId(this.PackItemId[0]), base.transform.FindChild("Item1"));
		this.SetItemInfo(itemToDisplay, base.transform.FindChild("Item2"));
		this.SetItemInfo(GameGlobals.ItemHandler.GetItemFromId(this.PackItemId[1]), base.transform.FindChild("Item3"));
	}

	private void SetItemInfo(ItemDescription itemToDisplay, Transform parentContainer)
	{
		if (parentContainer != null && itemToDisplay != null)
		{
			this.SetItemIcon(parentContainer.FindChild("ItemIcon"), itemToDisplay);
			this.SetItemName(parentContainer.FindChild("ItemName"), itemToDisplay);
			this.SetItemDescription(parentContainer.FindChild("ItemDescription"), itemToDisplay);
			this.SetItemCooldown(parentContainer.FindChild("ItemCooldown"), itemToDisplay);
			this.SetItemStats(parentContainer.FindChild("ItemStats"), itemToDisplay, 1);
		}
	}
}
