namespace Achievement.PackagedData
{
	// What completing an achievement gives; RewardIcon is the rewarded item's id, empty for none.
	public class Rewards
	{
		public string RewardIcon = string.Empty;
		public int Quantity;
		public int Bananas;
		public int Xp;
		public string Title = string.Empty;
	}
}
