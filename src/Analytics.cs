/*
 * Turns gameplay, shop, quest, level and error moments into custom events on one shared
 * KontagentTracking instance, grouped into nested static classes by game area. Each nested method
 * reads its context from static game state such as GameFlow and GameGlobals at call time. It then
 * builds an event name and classifier strings and calls TrackCustomEvent, so callers pass only the
 * data specific to the event. The Character and CharacterLevel getters swallow exceptions, so
 * events fired before a character exists still go out, with level 0. Batch purchase and sale
 * overloads look up each item id and reuse the single-item overloads, so every item produces the
 * same event shape.
 */
using System.Collections.Generic;
using A2m.Common;
using A2m.Server;
using LitJson;
using UnityEngine;

public class Analytics
{
    /// <summary>
    /// Placeholder sent in place of a null or empty name by both CleanupName helpers, and by
    /// OnPlayerDeath when no damage source is given.
    /// </summary>
    private const string UNKNOWN = "unknown";

    /// <summary>
    /// Built with the parameterless constructor, which passes a null MonoBehaviour to the base;
    /// Setup later takes GameFlow.Manager as the host for its coroutine.
    /// </summary>
    protected static KontagentTracking kontagent = new KontagentTracking();
    public static KontagentTracking Kontagent
    {
        get { return kontagent; }
    }

    public static string SubscriptionStatus
    {
        // Sent as the last classifier on the successful character creation event.
        get { return GameFlow.Subscribe ? "Subscriber" : "Free"; }
    }

    protected static CharacterData Character
    {
        get
        {
            // Any exception along the GameGlobals chain is logged and turned into null. One case
            // is player infos that do not exist yet because no character is selected. Callers that
            // dereference the result directly, such as Quests.OnCompleted and Avatar.LevelUp, need
            // a character to exist.
            try
            {
                return GameGlobals.CharacterInfos.PlayerInfos.Character;
            }
            catch (System.Exception)
            {
                Debug.Log("Analytics: no character found (or selected yet), returning null");
            }
            return null;
        }
    }

    protected static ushort CharacterLevel
    {
        get
        {
            // A null Character makes the member access throw NullReferenceException, which lands
            // in the catch, so every event that reports CharacterLevel sends 0 instead of failing.
            try
            {
                return (ushort) Character.GlobalLevel;
            }
            catch (System.Exception)
            {
                Debug.Log("Analytics: no character level found, returning 0");
            }
            return 0;
        }
    }

    public static class Reporting
    {
        /// <summary>
        /// Builds the error type as Fatal- or NonFatal- plus the error code, and sends it under an
        /// event named Err plus the current level display name. For example, a resetting error
        /// whose ToString is 2306 and whose Text mentions LZMA becomes Fatal-2306-LZMA. That
        /// error's value is the HUD prefab mode instead of the seconds count.
        /// </summary>
        public static void Error(GameError.ErrorData errorData)
        {
            string errType = errorData.ToString();
            // Default value: seconds since startup truncated to an int, so 12.7 becomes 12. Only
            // the fatal 2306 branch replaces it.
            int prefabMode = (int)Time.time;

            if (errorData.Reset)
            {
                errType = "Fatal-" + errType;
                if (errorData.ToString().Equals("2306"))
                {
                    // Checks Text for null or empty before calling Contains; a missing text counts
                    // as no LZMA.
                    bool hasLzmaContent = !string.IsNullOrEmpty(errorData.Text)
                        ? errorData.Text.Contains("LZMA")
                        : false;

                    if (hasLzmaContent)
                    {
                        errType = errType + "-" + "LZMA";
                    }

                    prefabMode = GameFlow.HUDWindow.PrefabMode;
                }
            }
            else
            {
                errType = "NonFatal-" + errType;
            }

            string eventName = "Err" + GameFlow.DisplayLevelName;
            // Any build that is not a web player is reported under the DLC classifier.
            string dlcCheck = Application.isWebPlayer ? "Webplayer" : "DLC";
            
            // The JSON payload holds one key, the engine version, serialized by LitJson as a
            // one-entry object.
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("version", Application.unityVersion);
            string jsonParams = JsonMapper.ToJson(parameters);

            Kontagent.TrackCustomEvent(eventName, "ErrorsType", dlcCheck, errType, prefabMode, 0, jsonParams);
        }

        private static void Report2306Error(GameError.ErrorData errorData)
        {
            string text = errorData.Text;
            bool hasLzmaContent = !string.IsNullOrEmpty(text) ? text.Contains("LZMA") : false;
            int index = (int)Time.time;
            string platform = Application.platform.ToString();
            string LZMA = hasLzmaContent ? "LZMA" : "NotLZMA";
        }
    }

    public static class CharacterCreation
    {
        /// <summary>
        /// Shared classifier for the six appearance events, which keeps them apart from the
        /// MonkeySelection event sent last.
        /// </summary>
        public const string ANALYTICS_LABEL_1 = "monkeyCustomization";


        //Tunnel data to track character
        public static void CreateCharacter(int gender, int[] customizations, TribeType tribe)
        {
            // Sends seven events in a fixed order. customizations needs an entry at each
            // CustomizeIndexes position read below, or the indexing throws. Each appearance value
            // is appended to the event name, so hair index 3 is sent as Hair3.
            Kontagent.TrackCustomEvent(gender == UICustomization.MALE ? "Boy" : "Girl", ANALYTICS_LABEL_1, "Gender");
            Kontagent.TrackCustomEvent(tribe.ToString(),          ANALYTICS_LABEL_1, "Tribe");
            Kontagent.TrackCustomEvent("Hair" + customizations[(int)CharacterData.CustomizeIndexes.HAIR],     ANALYTICS_LABEL_1, "Hair");
            Kontagent.TrackCustomEvent("Face" + customizations[(int)CharacterData.CustomizeIndexes.FACE],     ANALYTICS_LABEL_1, "Face");
            Kontagent.TrackCustomEvent("HairColor" + customizations[(int)CharacterData.CustomizeIndexes.HCOLOR],  ANALYTICS_LABEL_1, "Hair Color");
            Kontagent.TrackCustomEvent("FurColor" + customizations[(int)CharacterData.CustomizeIndexes.BCOLOR],     ANALYTICS_LABEL_1, "Fur Color");
            Kontagent.TrackCustomEvent("playStart", "MonkeySelection", "createSuccess", SubscriptionStatus);
        }
    }

    public static class Quests
    {
        public static void OnCompleted(QuestDescription qd)
        {
            // The quest id plus Complete is the event name, and the title is sent with its spaces
            // removed, so quest 42 titled Find the Key gives 42Complete and FindtheKey. The value
            // slot carries the reputation reward, and the slot the other events use for level
            // holds the character's reputation instead.
            Kontagent.TrackCustomEvent(qd.Id + "Complete", "Quest",
                GetQuestLineName(qd),
                qd.Title.Replace(" ", string.Empty),
                qd.ReputationReward,
                (ushort)Character.getReputation());
            
            // purchase track for bananas from quests
            Kontagent.TrackCustomEvent("bananaSource", "BananaSource", "bananaQuest", qd.Title.Replace(" ", string.Empty), qd.BananaReward, CharacterLevel);
        }

        public static void OnAccept(QuestDescription qd)
        {
            // Starts and steps always send 0 as value and use the same quest line and title fields
            // as completion.
            Kontagent.TrackCustomEvent(qd.Id + "Start", "Quest", GetQuestLineName(qd), qd.Title.Replace(" ", string.Empty), 0, CharacterLevel);
        }
        
        public static void OnObjectiveComplete(QuestDescription qd, ObjectiveDescription od)
        {
            // od.Order tells the steps apart, so the second objective of quest 42 is sent as
            // 42Step2.
            Kontagent.TrackCustomEvent(qd.Id + "Step" + od.Order, "Quest", GetQuestLineName(qd), qd.Title.Replace(" ", string.Empty), 0, CharacterLevel);
        }

        private static string GetQuestLineName(QuestDescription qd)
        {
            // When the catalog has no entry for the quest line, its numeric id is sent as text
            // instead of a title.
            QuestLineDescription qld = GameFlow.QuestCatalog.GetQuestLineData(qd.QuestLineId);
            return qld != null ? qld.InGameName : qd.QuestLineId.ToString();
        }
    }

    public static class ContextualUpsell
    {
        private const string UPSELL_STR = "ContextualPopUp_";

        public static void OnImpression(string source, string item)
        {
            // The event name joins the raw source and item, while the classifiers use the cleaned
            // names. For example, source ContextualPopUp_Shop and item Hat give the name
            // ContextualPopUp_ShopHat with classifiers Shop and Hat.
            string customNameSource = source + item;
            Kontagent.TrackCustomEvent(customNameSource, "ContextUpImpression", CleanupName(source), CleanupName(item), 0, CharacterLevel);
        }

        public static void OnClick(string source, string item)
        {
            string customNameSource = source + item;
            Kontagent.TrackCustomEvent(customNameSource, "ContextUpClick", CleanupName(source), CleanupName(item), 0, CharacterLevel);
        }

        private static string CleanupName(string name)
        {
            // Replace removes the prefix wherever it appears in the string, not only at the start;
            // a null or empty name becomes UNKNOWN.
            return !string.IsNullOrEmpty(name) ? name.Replace(UPSELL_STR, string.Empty) : UNKNOWN;
        }
    }

    public static class Purchases
    {
        /// <summary>
        /// Sends three events per item, each with GetPrice() as value. The first is an NC sink
        /// event with the vendor name as given. Vendor and category purchase events follow, where
        /// an empty vendor is reported as MALL.
        /// </summary>
        public static void OnNcItemPurchase(string vendorName, ItemDescription item)
        {
            Debug.Log("OnNcPurchase " + item); 

            // A null item sends nothing; the log line above still runs.
            if (item == null)
                return;

            Kontagent.TrackCustomEvent("NCRedeem", "NC Sink", "PaidNC", vendorName, item.GetPrice(), CharacterLevel);

            int itemId = item.ItemId;
            string itemName = item.ItemName;
            string categoryType = item.CategoryName;
            Kontagent.TrackCustomEvent("purchase" + itemId, "ItemNCPurchaseVendor", !string.IsNullOrEmpty(vendorName) ? vendorName : "MALL", itemName, item.GetPrice(), CharacterLevel);
            Kontagent.TrackCustomEvent("purchase" + itemId, "ItemNCPurchaseCategory", categoryType, itemName, item.GetPrice(), CharacterLevel);
        }

        public static void OnBananaItemPurchase(string vendorName, ItemDescription item)
        {
            Debug.Log("OnBananaPurchase " + item); 

            if (item == null)
                return;

            // Adding a track event for each individual item, not great but kontagent doesnt seem to support multi-variable events            
            int itemId = item.ItemId;
            string itemName = item.ItemName;
            string categoryType = item.CategoryName;
            // An empty or null vendor name is reported as MALL in the vendor event.
            Kontagent.TrackCustomEvent("purchase" + itemId, "ItemPurchaseVendor", !string.IsNullOrEmpty(vendorName) ? vendorName : "MALL", itemName, item.GetPrice(), CharacterLevel);
            Kontagent.TrackCustomEvent("purchase" + itemId, "ItemPurchaseCategory", categoryType, itemName, item.GetPrice(), CharacterLevel);
        }

        /// <summary>
        /// Only the dictionary keys are used. Each item id is looked up and tracked once at its
        /// unit price, whatever quantity its value holds.
        /// </summary>
        public static void OnBananaItemPurchase(string vendorName, Dictionary<int, int> items)
        {
            Debug.Log("OnBananaPurchase " + items.ToString()); 

            foreach (int itemId in items.Keys)
            {
                ItemDescription id = GameGlobals.ItemHandler.GetItemFromId(itemId);
                OnBananaItemPurchase(vendorName, id);
            }
        }

        /// <summary>
        /// Same lookup as the banana batch: one set of NC events per distinct item id, with
        /// quantities ignored.
        /// </summary>
        public static void OnNcItemPurchase(string vendorName, Dictionary<int, int> items)
        {
            Debug.Log("OnNcPurchase " + items.ToString()); 

            foreach (int itemId in items.Keys)
            {
                ItemDescription id = GameGlobals.ItemHandler.GetItemFromId(itemId);
                OnNcItemPurchase(vendorName, id);
            }
        }
    }
    
    public static class Acquisitions
    {
        public static void OnBananaItemSell(string vendorName, ItemDescription item, int quantity)
        {
            Debug.Log("OnBananaItemSell " + item); 

            if (item == null)
                return;

            int itemId = item.ItemId;
            string itemName = item.ItemName;
            // The sale value is quantity times the item's SellPrice, so 3 items at 20 give 60. The
            // item name, not its id, is the event name.
            int amount = quantity * item.SellPrice;
            Kontagent.TrackCustomEvent(itemName, "BananaSource", "bananaSell", !string.IsNullOrEmpty(vendorName) ? vendorName : "MALL", amount, CharacterLevel);
        }

        /// <summary>
        /// Unlike the purchase batches, this overload passes each dictionary value on as the
        /// quantity sold.
        /// </summary>
        public static void OnBananaItemSell(string vendorName, Dictionary<int, int> items)
        {
            Debug.Log("OnBananaItemSell " + items.ToString()); 
            foreach (int itemId in items.Keys)
            {
                ItemDescription id = GameGlobals.ItemHandler.GetItemFromId(itemId);
                OnBananaItemSell(vendorName, id, items[itemId]);
            }
        }

        /// <summary>
        /// Track banana contributions from a trail.
        /// </summary>
        /// <param name="trailName">The name of the trail given to you by a conductor</param>
        /// <param name="quantity">The amount of bananas</param>
        public static void OnTrailLeave(string trailName, int quantity)
        {
            Debug.Log("OnTrailLeave, trailName: " + trailName + ", quantity: " + quantity);
            // A null or empty trail name is sent as NoTrailName; the banana amount is the value.
            Kontagent.TrackCustomEvent("bananaSource", "BananaSource", "bananaTrail", !string.IsNullOrEmpty(trailName) ? trailName : "NoTrailName", quantity, CharacterLevel);
        }
    }

    public static class Avatar
    {
        /// <summary>
        /// Track the cause of death for the player
        /// </summary>
        /// <param name="source">Could be null, assumes unknown</param>
        public static void OnPlayerDeath(Health_SyncEvent source, int damage)
        {
            // A null source is reported as UNKNOWN, and the origin goes into the JSON payload
            // under the cause key.
            string origin = (source != null) ? source.Origin : UNKNOWN;
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("cause", origin);

            string jsonParams = JsonMapper.ToJson(parameters);
            // Damage fills the value slot, and the raw level name, underscores included, is the
            // classifier.
            Kontagent.TrackCustomEvent("monkeyDeath", "MonkeyDeath", GameFlow.LevelName, string.Empty, damage, CharacterLevel, jsonParams);
        }

        public static void LevelUp(LevelUpData data)
        {
            if (data == null)
                return;
            
            // Two events per level-up, both carrying the character's current Cash as value and the
            // level taken from data. One event is named per level, such as Level12, and the other,
            // GenericLevel, is the same for every level.
            ushort level = (ushort)data.Level;
            int bananasRemaining = Character.Cash;

            string kingdom = "UserInfo";
            string eventType = "LevelUp";
            string notes = string.Empty;
            Kontagent.TrackCustomEvent("Level" + level, kingdom, eventType, notes, bananasRemaining, level);
            Kontagent.TrackCustomEvent("GenericLevel", kingdom, eventType, notes, bananasRemaining, level);
        }
    }

    public static class Party
    {        
        public static void OnPartyStart()
        {
            // Underscores are stripped from the level name, so Jungle_Party gives the event
            // JunglePartyPartyStart. The value is the number of character names the room manager
            // holds, and the level slot is fixed at 0.
            string displayName = GameFlow.LevelName.Replace("_", string.Empty);
            Kontagent.TrackCustomEvent(displayName + "PartyStart", "Party", "PartyStart", displayName, GameFlow.RoomManager.CharacterNames.Count, 0);
        }

        public static void OnPartyEnd()
        {
            string displayName = GameFlow.LevelName.Replace("_", string.Empty);
            // Same naming as OnPartyStart with a PartyEnd suffix, so the head count is taken again
            // at the end.
            Kontagent.TrackCustomEvent(displayName + "PartyEnd", "Party", "PartyEnd", displayName, GameFlow.RoomManager.CharacterNames.Count, 0);
        }
    }

    public static class Level
    {
        // Reached a checkpoint
        public static void WaypointReached(string checkpointName)
        {
            // The checkpoint name itself is the event name, and the level name without underscores
            // is the last classifier.
            string displayName = GameFlow.LevelName.Replace("_", string.Empty);
            Kontagent.TrackCustomEvent(checkpointName, "CheckpointReached", string.Empty, displayName, 0, CharacterLevel);
        }
    }

    public static class MiniGame
    {
        public static void OnRaceStart()
        {
            // The level name is used as is, underscores included, unlike the party and checkpoint
            // events.
            Kontagent.TrackCustomEvent(GameFlow.LevelName + "MiniGameStart", "MiniGame", "MGStart", string.Empty, 0,CharacterLevel);
        }

        public static void OnRaceEnd(float duration)
        {
            // The (int) cast truncates the duration toward zero, so 12.9 is reported as 12.
            Kontagent.TrackCustomEvent(GameFlow.LevelName + "MiniGameComplete", "MiniGame", "MGComplete", string.Empty, (int)duration, CharacterLevel);
        }
    }

    public static class Achievments
    {
        public static void OnAchievementComplete(Achievement.StaticData.AchievementStaticData achievementData)
        {
            if (achievementData == null)
                return;

            // The category title comes from the static achievement JSON when a category is found;
            // otherwise the numeric category id is sent. The third classifier is null.
            var categoryType = GameFlow.AchievementStaticJson.GetCategoryTypeFromId(achievementData.categoryId);
            string categoryName = categoryType != null ? categoryType.title : achievementData.categoryId.ToString();
            Kontagent.TrackCustomEvent(achievementData.title, "Medals", categoryName, null, 0, CharacterLevel);
        }
    }

    public static class Notification
    {
        private const string NOTIFICATION_STR = "EventPopupMenu_";

        public static void OnImpression(string source)
        {
            // The event name is Read plus the source without the EventPopupMenu_ text, so
            // EventPopupMenu_Sale gives ReadSale. Impression and click share that name and differ
            // only in the classifier.
            string sourceStr = "Read" + CleanupName(source);
            Kontagent.TrackCustomEvent(sourceStr, "Mail", "Impression", string.Empty, 0, CharacterLevel);
        }

        public static void OnClick(string source)
        {
            string sourceStr = "Read" + CleanupName(source);
            Kontagent.TrackCustomEvent(sourceStr, "Mail", "Click", string.Empty, 0, CharacterLevel);
        }

        private static string CleanupName(string name)
        {
            return !string.IsNullOrEmpty(name) ? name.Replace(NOTIFICATION_STR, string.Empty) : UNKNOWN;
        }
    }
}
