using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	// One effect of an item: its type, strength and duration in seconds (0 = instant or permanent).
	public class ItemEffect
	{
		public ItemEffectType Type;
		public int Value;
		public int Duration;

		public ItemEffect(ItemEffectType type, int value, int duration)
		{
			Type = type;
			Value = value;
			Duration = duration;
		}

		public int TypeId
		{
			get { return (int)Type; }
		}
	}
}
