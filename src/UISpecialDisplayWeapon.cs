/*
 * Weapon showcase that fills the background, icon, description, name, cooldown and stats children.
 * Passing int.MaxValue as the line limit keeps all stat icons on one line.
 */
using A2m.Server;
using UnityEngine;

public class UISpecialDisplayWeapon : UISpecialDisplayBase
{
	public override void SetItemToDisplay(ItemDescription itemToDisplay)
	{
		this.SetBackgroundImage(base.transform.FindChild("BackgroundImage"), itemToDisplay);
		this.SetItemIcon(base.transform.FindChild("ItemIcon"), itemToDisplay);
		this.SetItemDescription(base.transform.FindChild("ItemDescription"), itemToDisplay);
		this.SetItemName(base.transform.FindChild("ItemName"), itemToDisplay);
		this.SetItemCooldown(base.transform.FindChild("ItemCooldown"), itemToDisplay);
		this.SetItemStats(base.transform.FindChild("ItemStats"), itemToDisplay, 2147483647);
	}
}
