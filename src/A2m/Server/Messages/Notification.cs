using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server.Messages
{
	// What a message-center message tells: a level-up, a special item, or another kind (the base class).
	public class Notification
	{
		public readonly string Type;

		public Notification(string type)
		{
			Type = type ?? string.Empty;
		}
	}

	// A level gained, with its rewards.
	public class LevelUp
	{
		public int Level;
		public int MaxLife;
		public int ItemId;
		public int ZenveLin;

		internal LevelUp(IDictionary d)
		{
			Level = Fields.Int(d, "level", 1);
			MaxLife = Fields.Int(d, "maxHp");
			ItemId = Fields.Int(d, "itemId");
			ZenveLin = Fields.Int(d, "zenveLin");
		}
	}

	public class LevelUpNotification : Notification
	{
		public readonly LevelUp lu;

		public LevelUpNotification(LevelUp levelUp) : base("levelUp")
		{
			lu = levelUp;
		}
	}

	// An item given to the player and the prefab that displays it.
	public class SpecialItem
	{
		public int ItemId;
		public string SpecialItemPrefab;

		internal SpecialItem(IDictionary d)
		{
			ItemId = Fields.Int(d, "itemId");
			SpecialItemPrefab = Fields.Str(d, "prefab");
		}
	}

	public class SpecialItemNotification : Notification
	{
		public readonly SpecialItem si;

		public SpecialItemNotification(SpecialItem specialItem) : base("specialItem")
		{
			si = specialItem;
		}
	}
}
