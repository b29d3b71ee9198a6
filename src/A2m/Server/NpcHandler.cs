/*
 * Forwards NPC and quest messages from the server as events and sends quest choices, dialog
 * completion and vendor trades. Vendor data is read through the ReadVendor partial method, whose
 * body lives in the item part of the class and needs the item handler kept here. Setting the
 * active quest and receiving an accepted quest also change the locally synced character, not only
 * the server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Hashtable = SmartFoxClientAPI.Data.Hashtable;

namespace A2m.Server
{
	// NPCs: their status, conversations and quests, the player's quest progress, and buying from,
	// selling to and gifting through vendors.
	public partial class NpcHandler : Handler
	{
		public delegate void OnNpcStatusDelegate(string gameObjectId, int status, int descriptionId);
		public delegate void OnVendorDataDelegate(Vendor vendor);
		public delegate void OnNpcQuestListDelegate(string gameObjectId, string name, List<QuestStatus> quests, Conversation conversation);
		public delegate void OnNpcConversationDelegate(string gameObjectId, string name, Conversation conversation);
		public delegate void OnAllObjectivesCompleteDelegate(int questId);
		public delegate void OnQuestCompleteDelegate(int questId);
		public delegate void OnQuestObjectiveUpdateDelegate(int questId, int objectiveId, int currentCount);
		public delegate void OnQuestObjectiveCompleteDelegate(int questId, int objectiveId);
		public delegate void OnNewQuestDelegate(QuestStatus quest, bool setAsActive);

		public event OnNpcStatusDelegate OnNpcStatus;
		public event OnVendorDataDelegate OnVendorData;
		public event OnNpcQuestListDelegate OnNpcQuestList;
		public event OnNpcConversationDelegate OnNpcConversation;
		public event OnAllObjectivesCompleteDelegate OnAllObjectivesComplete;
		public event OnQuestCompleteDelegate OnQuestComplete;
		public event OnQuestObjectiveUpdateDelegate OnQuestObjectiveUpdate;
		public event OnQuestObjectiveCompleteDelegate OnQuestObjectiveComplete;
		public event OnNewQuestDelegate OnNewQuest;

		private readonly LocalizationHandler _localization;
		/// <summary>
		/// Used by the ReadVendor body to build vendors.
		/// </summary>
		private readonly ItemHandler _items;

		public NpcHandler(GameClient client, LocalizationHandler localization, ItemHandler items) : base(client)
		{
			_localization = localization;
			_items = items;
			// A missing descriptionId is read with -1 as its fallback value.
			On(Commands.NpcStatus, d => { if (OnNpcStatus != null) OnNpcStatus(Fields.Str(d, "goId"), Fields.Int(d, "status"), Fields.Int(d, "descriptionId", -1)); });
			On(Commands.NpcVendor, OnVendorAnswer);
			On(Commands.NpcQuests, OnQuestListAnswer);
			On(Commands.NpcConversation, d => { if (OnNpcConversation != null) OnNpcConversation(Fields.Str(d, "goId"), Fields.Str(d, "name"), Conversation.Read(Fields.Obj(d, "conversation"))); });
			On(Commands.QuestObjectivesDone, d => { if (OnAllObjectivesComplete != null) OnAllObjectivesComplete(Fields.Int(d, "questId")); });
			On(Commands.QuestComplete, d => { if (OnQuestComplete != null) OnQuestComplete(Fields.Int(d, "questId")); });
			On(Commands.QuestObjectiveUpdate, d => { if (OnQuestObjectiveUpdate != null) OnQuestObjectiveUpdate(Fields.Int(d, "questId"), Fields.Int(d, "objectiveId"), Fields.Int(d, "count")); });
			On(Commands.QuestObjectiveComplete, d => { if (OnQuestObjectiveComplete != null) OnQuestObjectiveComplete(Fields.Int(d, "questId"), Fields.Int(d, "objectiveId")); });
			On(Commands.QuestAccept, OnNewQuestAnswer);
		}

		// A vendor from its data: written by the item side of the library.
		partial void ReadVendor(IDictionary d, ref Vendor vendor);

		public void AcceptQuest(int questId, bool requestPositionBonus)
		{
			Send(Commands.QuestAccept, "questId", questId, "positionBonus", requestPositionBonus);
		}

		/// <summary>
		/// The local character's active quest changes right away, before and whatever the server
		/// answers; with no player or character only the request is sent.
		/// </summary>
		public void SetActiveQuest(int questId)
		{
			SyncedPlayer player = _client.ClientState.Player;
			if (player != null && player.Character != null) player.Character.ActiveQuestId = questId;
			Send(Commands.QuestSetActive, "questId", questId);
		}

		public void SendChooseQuestReward(int validatorGoId, int questId, int reward, int questReward)
		{
			Send(Commands.QuestChooseReward, "goId", validatorGoId, "questId", questId, "reward", reward, "questReward", questReward);
		}

		public void DialogDone(string gameObjectId, int dialogId)
		{
			Send(Commands.NpcDialogDone, "goId", gameObjectId, "dialogId", dialogId);
		}

		public void BuyItems(string vendorId, Dictionary<int, int> items, string goId)
		{
			// Item counts go through ItemCounts before sending; a buy names both the vendor and
			// the game object.
			Send(Commands.NpcBuy, "vendorId", vendorId, "items", ItemCounts(items), "goId", goId);
		}

		public void SellItems(string goId, Dictionary<int, int> items)
		{
			Send(Commands.NpcSell, "goId", goId, "items", ItemCounts(items));
		}

		public void GiftItem(string vendorId, string recipient, string message, int itemId, int cardType, int wrappingType)
		{
			// Card and wrapping choices go as plain numbers with the recipient's name and message
			// text.
			Send(Commands.NpcGift, "vendorId", vendorId, "to", recipient, "message", message, "itemId", itemId, "card", cardType, "wrapping", wrappingType);
		}

		private void OnVendorAnswer(Hashtable d)
		{
			Vendor vendor = null;
			// If no part of the class implements ReadVendor, the language removes this call,
			// vendor stays null and no event fires.
			ReadVendor(Fields.Obj(d, "vendor"), ref vendor);
			if (vendor != null && OnVendorData != null) OnVendorData(vendor);
		}

		private void OnQuestListAnswer(Hashtable d)
		{
			List<QuestStatus> quests = new List<QuestStatus>();
			// One QuestStatus per entry, kept in the server's order.
			foreach (IDictionary q in Fields.Objs(d, "quests")) quests.Add(new QuestStatus(q));
			if (OnNpcQuestList != null) OnNpcQuestList(Fields.Str(d, "goId"), Fields.Str(d, "name"), quests, Conversation.Read(Fields.Obj(d, "conversation")));
		}

		private void OnNewQuestAnswer(Hashtable d)
		{
			IDictionary q = Fields.Obj(d, "quest");
			// An answer without a quest or with an error is dropped: nothing is added to the quest
			// log and no event fires.
			if (q == null || !string.IsNullOrEmpty(Fields.Error(d))) return;
			QuestStatus quest = new QuestStatus(q);
			SyncedPlayer player = _client.ClientState.Player;
			// The quest is in the local log before listeners hear of it, so they can look it up
			// there.
			if (player != null && player.Character != null) player.Character.QuestLog.Add(quest);
			// The active flag is only passed on; this handler does not change ActiveQuestId for
			// it.
			if (OnNewQuest != null) OnNewQuest(quest, Fields.Bool(d, "active"));
		}
	}
}
