/*
 * Relic showcase that fills the BackgroundImage, ItemIcon, ItemName, ItemDescription, TribeIcon
 * and TribeName children through the base helpers. A missing child yields null from FindChild and
 * is skipped.
 */
using A2m.Server;
using UnityEngine;

public class UISpecialDisplayRelic : UISpecialDisplayBase
{
	public override void SetItemToDisplay(ItemDescription itemToDisplay)
	{
		this.SetBackgroundImage(base.transform.FindChild("BackgroundImage"), itemToDisplay);
		this.SetItemIcon(base.transform.FindChild("ItemIcon"), itemToDisplay);
		this.SetItemName(base.transform.FindChild("ItemName"), itemToDisplay);
		this.SetItemDescription(base.transform.FindChild("ItemDescription"), itemToDisplay);
		this.SetTribeIcon(base.transform.FindChild("TribeIcon"), itemToDisplay);
		this.SetTribeName(base.transform.FindChild("TribeName"), itemToDisplay);
	}
}
