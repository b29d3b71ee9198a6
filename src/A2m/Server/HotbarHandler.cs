using System;
using System.Collections;
using System.Collections.Generic;
using Hashtable = SmartFoxClientAPI.Data.Hashtable;

namespace A2m.Server
{
	// The hotbar's buttons: put, move, remove and use items; the server answers with the whole
	// hotbar, which becomes the played character's.
	public class HotbarHandler : Handler
	{
		public delegate void OnHotbarUpdateDelegate(HotbarController hotbar);

		// A field, not an event: game code also calls it to redraw the buttons after local changes.
		public OnHotbarUpdateDelegate OnHotbarUpdate;

		private readonly ItemHandler _items;

		public HotbarHandler(GameClient client, ItemHandler items) : base(client)
		{
			_items = items;
			On(Commands.HotbarUpdate, OnUpdateAnswer);
		}

		public void SetHotbarItem(int index, int itemId)
		{
			Send(Commands.HotbarSet, "slot", index, "itemId", itemId);
		}

		// Puts the item on the button, moving it from the button it was on.
		public void SwapHotbarItem(int index, int itemId)
		{
			Send(Commands.HotbarSwap, "slot", index, "itemId", itemId);
		}

		public void RemoveHotbarItem(int index)
		{
			Send(Commands.HotbarRemove, "slot", index);
		}

		public void UseHotbarItem(int index, int targetUserId, float x, float y, float z)
		{
			Send(Commands.HotbarUse, "slot", index, "target", targetUserId, "x", x, "y", y, "z", z);
		}

		private void OnUpdateAnswer(Hashtable data)
		{
			HotbarController hotbar = new HotbarController(data, "slots", _items);
			if (_client.ClientState.Player != null && _client.ClientState.Player.Character != null)
			{
				_client.ClientState.Player.Character.Hotbar = hotbar;
			}
			if (OnHotbarUpdate != null)
			{
				OnHotbarUpdate(hotbar);
			}
		}
	}
}
