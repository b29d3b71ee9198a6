/*
 * Builds a portal's requirements from the answer: the flat fields, a list of conditions, and the
 * key items those conditions name, each listed once. The player's standing comes ready as two
 * flags, whether a required item is owned and whether a required quest is done. The query methods
 * either return those flags or search the conditions; none of them applies the AND/OR operators.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	// What a portal asks of the player, as the server answers DescriptionHandler.RequestPortalInfos
	// (Commands.PortalInfos); the server decides whether the player meets the conditions.
	public class PortalInfos
	{
		public int GoID;
		public int LevelID;
		public string Destination = string.Empty;
		public bool IsLocked;
		public bool IsMemberOnly;
		public bool IsPremium;
		public int IdolCount;
		public List<PortalCondition> Conditions = new List<PortalCondition>();

		private readonly bool _hasRequiredItem;
		private readonly bool _hasCompletedRequiredQuest;
		/// <summary>
		/// Key items of all conditions together, with each description at most once; ids the
		/// ItemHandler cannot resolve are left out here.
		/// </summary>
		private readonly List<ItemDescription> _keys = new List<ItemDescription>();

		internal PortalInfos(IDictionary d, ItemHandler items)
		{
			GoID = Fields.Int(d, "goId");
			LevelID = Fields.Int(d, "levelId", -1);
			Destination = Fields.Str(d, "destination");
			IsLocked = Fields.Bool(d, "locked");
			IsMemberOnly = Fields.Bool(d, "memberOnly");
			IsPremium = Fields.Bool(d, "premium");
			IdolCount = Fields.Int(d, "idols");
			_hasRequiredItem = Fields.Bool(d, "hasItem");
			_hasCompletedRequiredQuest = Fields.Bool(d, "questDone");
			// Conditions keep the answer's order. Their item ids are resolved twice: by
			// PortalCondition for display names, and below for the key list.
			foreach (IDictionary condition in Fields.Objs(d, "conditions"))
			{
				PortalCondition portalCondition = new PortalCondition(condition, items);
				Conditions.Add(portalCondition);
				foreach (int itemId in portalCondition.ItemIds)
				{
					ItemDescription key = items.GetItemFromId(itemId);
					if (key != null && !_keys.Contains(key))
					{
						_keys.Add(key);
					}
				}
			}
		}

		public bool RequireItem()
		{
			// True as soon as any one condition lists an item, whatever that condition's operator.
			return Conditions.Exists(c => c.ItemIds.Count > 0);
		}

		public bool RequireQuest()
		{
			return Conditions.Exists(c => c.QuestIds.Count > 0);
		}

		// The key items the player still lacks (empty once a required item is owned).
		public List<ItemDescription> RequireKey()
		{
			// A new list is returned either way, so callers can change it without touching _keys.
			return _hasRequiredItem ? new List<ItemDescription>() : new List<ItemDescription>(_keys);
		}

		public bool PlayerHasRequiredItem()
		{
			return _hasRequiredItem;
		}

		public bool PlayerHasCompletedRequiredQuest()
		{
			return _hasCompletedRequiredQuest;
		}

		public bool IsRequiredItem(int itemId)
		{
			// Searches every condition; the operators play no part, so an item that is only one
			// option of an OR condition still counts as required.
			return Conditions.Exists(c => c.ItemIds.Contains(itemId));
		}

		public bool IsRequiredQuest(int questId)
		{
			return Conditions.Exists(c => c.QuestIds.Contains(questId));
		}
	}

	public enum QuestConditionOp
	{
		AND = 0,
		OR = 1
	}

	// One condition of a portal: items (all or any of them, OperatorItem) and quests (OperatorQuest).
	public class PortalCondition
	{
		public List<int> ItemIds;
		public List<int> QuestIds;
		public List<string> RequiredItems = new List<string>();
		public List<string> RequiredQuests;
		public QuestConditionOp OperatorItem;
		public QuestConditionOp OperatorQuest;

		// {items:[i], quests:[i], questNames:[s], itemOp:i, questOp:i} (op: 0 AND, 1 OR)
		internal PortalCondition(IDictionary d, ItemHandler items)
		{
			ItemIds = Fields.Ints(d, "items");
			QuestIds = Fields.Ints(d, "quests");
			RequiredQuests = Fields.Strs(d, "questNames");
			OperatorItem = Fields.Enum<QuestConditionOp>(d, "itemOp");
			OperatorQuest = Fields.Enum<QuestConditionOp>(d, "questOp");
			foreach (int itemId in ItemIds)
			{
				ItemDescription item = items.GetItemFromId(itemId);
				RequiredItems.Add(item != null ? item.ItemName : itemId.ToString());
			}
		}
	}
}
