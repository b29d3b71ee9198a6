/*
 * Sends the local player's trade requests and turns the server's trade messages into events.
 * Requests go out through Send, with the trader's name where one is needed. Incoming messages are
 * registered through OnTrader, which only lets through those that name a trader, so the answer to
 * a local request raises nothing. Completion carries no trader and is registered directly.
 * Propositions arrive as item lists that are resolved through the ItemHandler into descriptions
 * with counts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Hashtable = SmartFoxClientAPI.Data.Hashtable;

namespace A2m.Server
{
	// Trade between two players: invitation, propositions of items and bananas, the deal of both
	// sides, then the server swaps the goods (inventory updates follow).
	public class TradeHandler : Handler
	{
		public delegate void OnTradeInvitationDelegate(string trader);
		public delegate void OnTradeAcceptInvitationDelegate(string trader, CharacterLightData character);
		public delegate void OnTradeDeclineInvitationDelegate(string trader, int status);
		public delegate void OnTradeCancelDelegate(string trader);
		public delegate void OnTradePropositionDelegate(Dictionary<ItemDescription, int> items, int bananas);
		public delegate void OnTradeDealDelegate(string trader);
		public delegate void OnTradePropositionCanceledDelegate(string trader);
		public delegate void OnTradeCompleteDelegate();
		public delegate void OnTradePropositionRejectedDelegate(string trader);

		public event OnTradeInvitationDelegate OnTradeInvitation;
		public event OnTradeAcceptInvitationDelegate OnTradeAcceptInvitation;
		public event OnTradeDeclineInvitationDelegate OnTradeDeclineInvitation;
		public event OnTradeCancelDelegate OnTradeCancel;
		public event OnTradePropositionDelegate OnTradeProposition;
		public event OnTradeDealDelegate OnTradeDeal;
		public event OnTradePropositionCanceledDelegate OnTradePropositionCanceled;
		public event OnTradeCompleteDelegate OnTradeComplete;
		public event OnTradePropositionRejectedDelegate OnTradePropositionRejected;

		private readonly ItemHandler _items;

		public TradeHandler(GameClient client, ItemHandler items) : base(client)
		{
			_items = items;
			// Each event is raised only when a listener is attached; otherwise the message is
			// dropped.
			OnTrader(Commands.TradeInvite, (trader, data) => { if (OnTradeInvitation != null) OnTradeInvitation(trader); });
			// ReadCharacter only runs when a listener is attached, so without one the character
			// payload is never parsed.
			OnTrader(Commands.TradeAccept, (trader, data) => { if (OnTradeAcceptInvitation != null) OnTradeAcceptInvitation(trader, ReadCharacter(data)); });
			OnTrader(Commands.TradeDecline, (trader, data) => { if (OnTradeDeclineInvitation != null) OnTradeDeclineInvitation(trader, Fields.Int(data, "status")); });
			OnTrader(Commands.TradeCancel, (trader, data) => { if (OnTradeCancel != null) OnTradeCancel(trader); });
			OnTrader(Commands.TradePropose, OnPropositionAnswer);
			OnTrader(Commands.TradeCancelProposition, (trader, data) => { if (OnTradePropositionCanceled != null) OnTradePropositionCanceled(trader); });
			OnTrader(Commands.TradeRejectProposition, (trader, data) => { if (OnTradePropositionRejected != null) OnTradePropositionRejected(trader); });
			OnTrader(Commands.TradeDeal, (trader, data) => { if (OnTradeDeal != null) OnTradeDeal(trader); });
			// Completion comes without a "trader" field, so it uses On directly; going through
			// OnTrader would drop it.
			On(Commands.TradeComplete, data => { if (OnTradeComplete != null) OnTradeComplete(); });
		}

		// The pushes from the other trader carry "trader"; the answers to one's own requests do not.
		private void OnTrader(string cmd, Action<string, Hashtable> raise)
		{
			// Messages without "trader" stop here, before the event's delegate is called.
			On(cmd, data => { if (Fields.Has(data, "trader")) raise(Fields.Str(data, "trader"), data); });
		}

		public void InviteToTrade(string name)
		{
			Send(Commands.TradeInvite, "name", name);
		}

		public void AcceptTrade(string trader)
		{
			Send(Commands.TradeAccept, "name", trader);
		}

		public void DeclineTrade(string trader, int status)
		{
			Send(Commands.TradeDecline, "name", trader, "status", status);
		}

		public void CancelTrade()
		{
			Send(Commands.TradeCancel);
		}

		// items: item id -> count
		public void ProposeItems(Dictionary<int, int> items, int bananas)
		{
			// Each pair becomes an {id, count} table, so {42: 3} goes out as [{id:42, count:3}]
			// with the banana count next to it. An empty dictionary sends an empty list.
			ArrayList list = new ArrayList();
			foreach (KeyValuePair<int, int> item in items)
			{
				Hashtable entry = new Hashtable();
				entry["id"] = item.Key;
				entry["count"] = item.Value;
				list.Add(entry);
			}
			Send(Commands.TradePropose, "items", list, "bananas", bananas);
		}

		public void CancelProposition()
		{
			Send(Commands.TradeCancelProposition);
		}

		public void RejectProposition()
		{
			Send(Commands.TradeRejectProposition);
		}

		public void DealTrade()
		{
			Send(Commands.TradeDeal);
		}

		/// <summary>
		/// Returns null when the message has no "character" object. Otherwise the light data is
		/// built from that object, and the ItemHandler fills in its items.
		/// </summary>
		private CharacterLightData ReadCharacter(Hashtable data)
		{
			IDictionary character = Fields.Obj(data, "character");
			if (character == null)
			{
				return null;
			}
			CharacterLightData light = new CharacterLightData(character);
			_items.ReadCharacterItems(light, character);
			return light;
		}

		private void OnPropositionAnswer(string trader, Hashtable data)
		{
			Dictionary<ItemDescription, int> items = new Dictionary<ItemDescription, int>();
			// Items whose description could not be resolved are left out, and two entries with the
			// same description keep the last count.
			foreach (Item item in Item.ReadList(data, "items", _items))
			{
				if (item.ItemDescription != null)
				{
					items[item.ItemDescription] = item.Count;
				}
			}
			if (OnTradeProposition != null)
			{
				OnTradeProposition(items, Fields.Int(data, "bananas"));
			}
		}
	}
}
