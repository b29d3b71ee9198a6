using System;
using System.Collections;

namespace A2m.Server
{
	// A level gained: the new level, the new maximum life and the rewards.
	public class LevelUpData
	{
		public int Level;
		public int MaxLife;
		public int ItemId;
		public int ZenveLin;

		internal LevelUpData(IDictionary d)
		{
			Level = Fields.Int(d, "level", 1);
			MaxLife = Fields.Int(d, "maxHp");
			ItemId = Fields.Int(d, "itemId");
			ZenveLin = Fields.Int(d, "zenveLin");
		}

		// The level-up of a message-center notification.
		public LevelUpData(Messages.LevelUp lu)
		{
			Level = lu.Level;
			MaxLife = lu.MaxLife;
			ItemId = lu.ItemId;
			ZenveLin = lu.ZenveLin;
		}
	}
}
