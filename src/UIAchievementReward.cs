/*
 * Fills a reward slot by hiding every reward element, then showing only the first reward kind
 * present, checked in order: item, bananas, XP, then a plain title. If none applies, the slot
 * stays empty.
 */
using UnityEngine;
using A2m.Server;

public class UIAchievementReward : MonoBehaviour 
{
	public UILabel BananaReward;
	
	public UILabel ItemRewardIcon;
	
	public UILabel ItemRewardQuantity;
	
	public UILabel XpReward;
	
	public UILabel Description;
	
	public void SetupRewards(AchievementValueObject valueObject)
	{
		BananaReward.SetDisplay(false);
		ItemRewardIcon.SetDisplay(false);
		XpReward.SetDisplay(false);
		ItemRewardQuantity.SetDisplay(false);
		Description.SetText(string.Empty);

		if (!string.IsNullOrEmpty(valueObject.Rewards.RewardIcon))
		{
			string itemId = valueObject.Rewards.RewardIcon;
			// RewardIcon must hold a numeric item id, because int.Parse throws on any other text.
			// The looked-up item's prefab name selects the icon.
			ItemDescription itemDescription = GameGlobals.ItemHandler.GetItemFromId(int.Parse(itemId));
			ItemRewardIcon.Style.normal.background = GameFlow.IconBankManager.GetItemIcon(itemDescription.PrefabName);
			Description.SetText(string.Empty);
			ItemRewardQuantity.SetText(valueObject.Rewards.Quantity.ToString());

			ItemRewardIcon.SetDisplay(true);
			ItemRewardQuantity.SetDisplay(true);
		}
		else if (valueObject.Rewards.Bananas > 0)
		{
			BananaReward.SetDisplay(true);
			Description.SetText(valueObject.Rewards.Bananas.ToString() + "x");
		}
		else if (valueObject.Rewards.Xp > 0)
		{
			XpReward.SetDisplay(true);
			Description.SetText(valueObject.Rewards.Xp.ToString() + "x");
		}
		else if (!string.IsNullOrEmpty(valueObject.Rewards.Title))
		{
			Description.SetText(valueObject.Rewards.Title);
		}
	}
}
