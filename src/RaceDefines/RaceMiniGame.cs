using System;
using System.Linq;
using UnityEngine;
using A2m.Server;
using System.Collections.Generic;
using Random = UnityEngine.Random;

namespace RaceDefines
{
    public class RewardData
    {
        protected const char REWARD_DATA_DELIMITER = '<';
        protected const char REWARD_ITEM_LIST_DELIMITER = '|';
        protected const char REWARD_ITEM_DATA_DELIMITER = '{';

        public int Position = 0;
        public int TotalPlayerCount = 0;
        public int Bananas = 0;
        public int Reputation = 0;
        public List<Item> ItemsLooted = new List<Item>();       
        public List<ItemDescription> LottableItems = new List<ItemDescription>();

        /// <summary>
        /// Parses a serialized reward. The fields are separated by REWARD_DATA_DELIMITER, in this order:
        /// total player count
        /// bananas
        /// reputation
        /// item, item... : separated by REWARD_ITEM_LIST_DELIMITER
        /// item id, item id... : separated by REWARD_ITEM_LIST_DELIMITER, each id names an item that can be shown in the lottery wheel
        /// 
        /// An item is parsed by the Item class.
        /// </summary>
        /// <param name="rewardData"></param>
        public RewardData(string rewardData)
        {
            // Split keeps empty fields, so "4<10<5<<" still yields five parts and the empty item
            // lists are skipped below.
            var rewards = rewardData.Split(REWARD_DATA_DELIMITER);

            //verify all values are there (lottable fields might be empty if nothing can be lottery'd)
            if (rewards.Length == 5)
            {
                //get int fields
                if (!int.TryParse(rewards[0], out TotalPlayerCount)
                    || !int.TryParse(rewards[1], out Bananas)
                    || !int.TryParse(rewards[2], out Reputation))
                {
                    // The three fields parse left to right and stop at the first failure; a failed
                    // field is set to 0, and later fields keep their defaults.
                    Debug.LogError("Invalid minigame banana/reputation reward : " + rewardData);
                }

                //parse item list
                var itemsLooted = rewards[3].Split(REWARD_ITEM_LIST_DELIMITER);
                foreach (var itemLooted in itemsLooted)
                {
                    if (!String.IsNullOrEmpty(itemLooted))
                    {
                        //parse item, look up item from item handler, add item
                        Item item = new Item(itemLooted);
                        // The description is fetched by the parsed id and may be null when the id
                        // is unknown; the item is added either way.
                        item.ItemDescription = GameGlobals.ItemHandler.GetItemFromId(item.ItemId);
                        ItemsLooted.Add(item);
                    }
                }

                // Unlike looted items, each wheel entry is a bare id, not a full item record.
                var itemsLottable = rewards[4].Split(REWARD_ITEM_LIST_DELIMITER);
                foreach (var itemLottery in itemsLottable)
                {
                    if (String.IsNullOrEmpty(itemLottery))
                    {
                        continue;
                    }

                    int itemLotteryId = 0;
                    // The id is accepted only when the handler knows it, so the list never holds
                    // null descriptions.
                    if (int.TryParse(itemLottery, out itemLotteryId) && GameGlobals.ItemHandler.GetItemFromId(itemLotteryId) != null)
                    {
                        LottableItems.Add(GameGlobals.ItemHandler.GetItemFromId(itemLotteryId));
                    }
                    else
                    {
                        // One unknown or non-numeric id is logged and dropped; the other ids are
                        // still added.
                        Debug.LogError("Invalid minigame lootable item to show in wheel: " + rewardData);
                    }
                }
            }
            else
            {
                // Any count other than five fields leaves every value at its default: zeros and
                // empty lists.
                Debug.LogError("Invalid minigame reward data : " + rewardData);
            }
        }
    }
    
    /// <summary>
    /// Race state for one racer; Position and NextWaypoint stay -1 until they are assigned.
    /// </summary>
    internal class PerPlayerData
    {
        public GameObject Monkey = null ;
        public TriggerRaceWaypoint CurrentWaypoint = null ;
        public int NextWaypoint = -1 ;
        public float Progress = 0 ;
        public float Time = 0 ;	// timer
        
        public int Position = -1 ;	// position in race
        
        public bool Ended = false;
		public bool TimesUp = false;		// races with time limit only
        public bool Participating = false;
        /// <summary>
        /// Duplicates are not filtered here; whatever adds to this list decides that.
        /// </summary>
        public List<string> TakenIDs = new List<string>();
        
        public override string ToString()
        {
            return " prog: " + Progress.ToString() + " time: " + Time.ToString() + " pos: " + Position.ToString() + " ended: " + Ended.ToString() + " timesup: " + TimesUp.ToString() + " participating: " + Participating.ToString();
        }
	}
}
