/*
 * Holds the data read from XML for quests and stat factors, plus the audio setup for a level.
 * Quest-line, quest and objective descriptions are built by their constructors from XML nodes and
 * keep the raw ids from the attributes. Localized text, item data and level info are looked up
 * only when the matching property is read, and three comparers order quest lines, quest-line
 * graphs and the quests inside a line. The two BundledXML components register themselves on
 * GameFlow in Awake, refill their factor tables each time ReadDescriptionXml runs, and answer 0
 * for any key that was not loaded. SoundTheme keeps a theme's audio file names and volumes, builds
 * a game object with ambient and music children in Init, releases those bundles in Unload, and can
 * list the files missing from a folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using A2m;
using A2m.Server;
using SmartFox;
using SmartFox.Entities;
using SmartFox.Requests;
using AudioSettings = A2m.Server.AudioSettings;

/// <summary>
/// Orders quest lines by QuestType, then Order, then Id, then InGameNameId. Each later key is
/// compared only when all earlier keys tie, so two lines of the same type with Order 2 and 5
/// compare negative whatever their ids are.
/// </summary>
public class QuestLineSorter : IComparer<QuestLineDescription>
{
    public virtual int Compare(QuestLineDescription a, QuestLineDescription b)
    {
        // The starting value is always replaced by the QuestType comparison below, so it is never
        // returned.
        int result = -1;

        result = a.QuestType.CompareTo(b.QuestType);

        if (result == 0)
        {
            result = a.Order.CompareTo(b.Order);

            if (result == 0)
            {
                result = a.Id.CompareTo(b.Id);

                if (result == 0)
                {
                    result = a.InGameNameId.CompareTo(b.InGameNameId);
                }
            }
        }

        return result;
    }
}

/// <summary>
/// Sorts graphs by their description's JointOrder in descending order.
/// </summary>
public class QuestLineGraphSorter : IComparer<QuestLineGraph>
{
    public virtual int Compare(QuestLineGraph a, QuestLineGraph b)
    {
        // The operands are swapped (b compared to a), which reverses the order: for JointOrder 3
        // and 7, Compare(3, 7) returns positive, so the graph with 7 comes first.
        return b.Description.JointOrder.CompareTo(a.Description.JointOrder);
    }
}

/// <summary>
/// Orders the quests of one line by ascending QuestLineOrder. There is no tie-break, so List.Sort,
/// which is not stable, gives no fixed order between quests with equal values.
/// </summary>
public class InnerQuestLineSorter : IComparer<QuestDescription>
{
    public virtual int Compare(QuestDescription a, QuestDescription b)
    {
        return a.QuestLineOrder.CompareTo(b.QuestLineOrder);
    }
}

/// <summary>
/// One objective of a quest. It can be filled from an objective XML element, built as the validator
/// turn-in step of a quest, or built from just a level and an object id, in which case every other
/// field keeps its default.
/// </summary>
public class ObjectiveDescription
{
    #region Members

    private int _id;
    private int _goId;
    private int _goLevelId;
    private int _levelId;
    private int _descriptionTextId;
    private int _itemId;
    private int _totalCount;
    private int _order;
    private int _displayPriority;
    /// <summary>
    /// Stays at the enum's default value unless a valid objective_Type attribute is read.
    /// </summary>
    private ObjectiveEnum _type;

    #endregion

    #region Props

    public int Id
    {
        get { return _id; }
    }

    public int GoId
    {
        get { return _goId; }
    }

    public int GoLevelId
    {
        get { return _goLevelId; }
    }

    public int LevelId
    {
        get { return _levelId; }
    }

    // Amount of objects to destroy/Items to bring/... to complete
    public int TotalCount
    {
        get { return _totalCount; }
    }

    public int Order
    {
        get { return _order; }
    }

    // priority in ui
    public int DisplayPriority
    {
        get { return _displayPriority; }
    }

    public ObjectiveEnum Type
    {
        get { return _type; }
    }

    public string DescriptionText
    {
        // Resolved through the localization handler on every read. Nothing is cached, so repeated
        // reads repeat the lookup.
        get { return GameGlobals.LocalizationHandler.GetLocalizationTextById(_descriptionTextId); }
    }

    public ItemDescription ItemDescription
    {
        // Looked up by item id on every read. The stored value is only _itemId, which stays 0 when
        // the attribute is absent.
        get { return GameGlobals.ItemHandler.GetItemFromId(_itemId); }
    }

    public string LevelName
    {
        get
        {
            // An objective tied to a game object (GoId not 0) names that object's level. Otherwise
            // the plain level_name id is used. Example: GoId 12, go level 3 and level 8 give level
            // 3; with GoId 0 the result is level 8.
            int levelId = (GoId != 0) ? _goLevelId : _levelId;
            WorldGraphDefines.LevelInfo levelInfo = GameFlow.WorldGraph.GetInfoLevel(levelId);

            return levelInfo.Name;
        }
    }

    #endregion

    /// <summary>
    /// Reads only the attributes of the node, in any order. Unknown attribute names are ignored and
    /// missing ones leave their field at 0, including Id.
    /// </summary>
    public ObjectiveDescription(XmlNode xmlNode)
    {
        foreach (XmlAttribute node in xmlNode.Attributes)
        {
            switch (node.Name)
            {
                case "count":
                    _totalCount = BundledXML.ParseInt(node.Value);
                    break;

                case "description_text_id":
                    _descriptionTextId = BundledXML.ParseInt(node.Value);
                    break;

                case "display_priority":
                    _displayPriority = BundledXML.ParseInt(node.Value);
                    break;

                case "go_level_name":
                    _goLevelId = BundledXML.ParseInt(node.Value);
                    break;

                case "goid":
                    _goId = BundledXML.ParseInt(node.Value);
                    break;

                case "item_id":
                    _itemId = BundledXML.ParseInt(node.Value);
                    break;

                case "level_name":
                    _levelId = BundledXML.ParseInt(node.Value);
                    break;

                case "objective_id":
                    _id = BundledXML.ParseInt(node.Value);
                    break;

                case "order":
                    _order = BundledXML.ParseInt(node.Value);
                    break;

                case "objective_Type":
                    var objectiveID = BundledXML.ParseInt(node.Value);
                    // Only values below ObjectiveEnum.Count are cast. A larger value leaves _type
                    // at its default instead of producing an enum value with no named member.
                    if (objectiveID < (int)ObjectiveEnum.Count)
                        _type = (ObjectiveEnum)objectiveID;
                    break;
            }
        }
    }

    /// <summary>
    /// Reached only through GetTurnInObjective. It builds a TalkToNPC step at the quest's validator
    /// object and level, so the player finishes by going back to that object. Id, Order, counts and
    /// text ids stay 0.
    /// </summary>
    private ObjectiveDescription(QuestDescription quest)
    {
        // Validation dummy objective. Used to auto created the last objective of a quest
        _type = ObjectiveEnum.TalkToNPC;

        _goId = quest.ValidatorGoId;
        _goLevelId = quest.ValidatorLevelId;
    }

    /// <summary>
    /// Sets only the location. The type stays at the enum default and there is no id or text.
    /// </summary>
    public ObjectiveDescription(int levelId, int objectId)
    {
        _goLevelId = levelId;
        _goId = objectId;
    }

    /// <summary>
    /// True for every type except TalkToNPC and VisitArea. QuestDescription.CanBeSetAsCompleted
    /// applies the same test to every objective of a quest.
    /// </summary>
    public bool CanBeSetAsCompleted()
    {
        return _type != ObjectiveEnum.TalkToNPC && _type != ObjectiveEnum.VisitArea;
    }

    /// <summary>
    /// Builds a new object on each call, so two calls never return the same instance. The result is
    /// not stored in the quest's Objectives.
    /// </summary>
    public static ObjectiveDescription GetTurnInObjective(QuestDescription questDescription)
    {
        return new ObjectiveDescription(questDescription);
    }
}

/// <summary>
/// One quest, read from a quest XML element. Scalar settings come from the element's attributes.
/// Objectives, prerequisites, quest giver, validator and rewards come from its child elements.
/// Reward item ids are kept as ids until RewardItems or RewardItemsToChoose is first read.
/// </summary>
public class QuestDescription
{
    #region Members

    private int _id;
    private string _name;
    private int _questLineId;
    private int _questLineOrder;
    private int _playersRequired;
    private int _levelRequirement;
    private bool _undeletable;
    private int _levelRequired;
    private int _questConditionType;
    /// <summary>
    /// Unlike the other ids, these two default to -1, so a quest without activity attributes can be
    /// told apart from one that names object or level 0.
    /// </summary>
    private int _activityQuestGameObjectId = -1;
    private int _activityQuestLevelId = -1;
    private TribeType _tribe;
    private int _bananaReward;
    private int _reputationReward;
    private int _titleId;
    private int _questTextId;
    private int _questGiverGoId;
    private int _questGiverNameId;
    private int _questGiverLevelId;
    private int _validatorGoId;
    private int _validatorNameId;
    private int _validatorLevelId;

    /// <summary>
    /// Maps a previous quest id to the rank read from the same previous_quest element.
    /// </summary>
    private Dictionary<int, int> _previousQuests = new Dictionary<int, int>();
    private Dictionary<int, ObjectiveDescription> _objectives = new Dictionary<int, ObjectiveDescription>();
    /// <summary>
    /// Stays null until the first read of RewardItems fills it from _rewardItemsIds. The same
    /// applies to the "to choose" dictionary below.
    /// </summary>
    private Dictionary<ItemDescription, int> _rewardItemsDescription = null;
    private Dictionary<ItemDescription, int> _rewardItemsToChooseDescription = null;
    /// <summary>
    /// Maps a reward item id to its amount, as read from reward elements.
    /// </summary>
    private Dictionary<int, int> _rewardItemsIds = new Dictionary<int, int>();
    private Dictionary<int, int> _rewardItemsToChooseIds = new Dictionary<int, int>();
    /// <summary>
    /// Maps a quest id named in a questReward element to its show flag.
    /// </summary>
    private Dictionary<int, bool> _questRewards = new Dictionary<int, bool>();

    #endregion

    #region Props

    public int QuestLineOrder
    {
        get { return _questLineOrder; }
        // The constructor first fills this from quest_order. The setter can replace that value
        // afterwards, and InnerQuestLineSorter reads whatever value is current.
        set { _questLineOrder = value; } // Set in the questlines descriptions file
    }

    public int Id
    {
        get { return _id; }
    }

    public string Name
    {
        get { return _name; }
    }

    public int QuestLineId
    {
        get { return _questLineId; }
    }

    public int PlayersRequired
    {
        get { return _playersRequired; }
    }

    public int LevelRequirement
    {
        get { return _levelRequirement; }
    }

    public bool Undeletable
    {
        get { return _undeletable; }
    }

    public int LevelRequired
    {
        get { return _levelRequired; }
    }

    public int QuestConditionType
    {
        get { return _questConditionType; }
    }

    public int ActivityQuestGameObjectId
    {
        get { return _activityQuestGameObjectId; }
    }

    public int ActivityQuestLevelId
    {
        get { return _activityQuestLevelId; }
    }

    public TribeType Tribe
    {
        get { return _tribe; }
    }

    public int BananaReward
    {
        get { return _bananaReward; }
    }

    public int ReputationReward
    {
        get { return _reputationReward; }
    }

    public int QuestGiverLevelId
    {
        get { return _questGiverLevelId; }
    }

    public int QuestGiverGoId
    {
        get { return _questGiverGoId; }
    }

    public int ValidatorLevelId
    {
        get { return _validatorLevelId; }
    }

    public int ValidatorGoId
    {
        get { return _validatorGoId; }
    }

    public string Title
    {
        get { return GameGlobals.LocalizationHandler.GetLocalizationTextById(_titleId); }
    }

    public string QuestText
    {
        get { return GameGlobals.LocalizationHandler.GetLocalizationTextById(_questTextId); }
    }

    public string QuestgGiverName
    {
        get { return GameGlobals.LocalizationHandler.GetLocalizationTextById(_questGiverNameId); }
    }

    public string ValidatorName
    {
        get { return GameGlobals.LocalizationHandler.GetLocalizationTextById(_validatorNameId); }
    }

    /// <summary>
    /// Returns the quest's own dictionary, not a copy, so a change made by a caller also changes
    /// this quest. The same holds for QuestRewards and Objectives.
    /// </summary>
    public Dictionary<int, int> PreviousQuests
    {
        get { return _previousQuests; }
    }

    public Dictionary<int, bool> QuestRewards
    {
        get { return _questRewards; }
    }

    public Dictionary<int, ObjectiveDescription> Objectives
    {
        get { return _objectives; }
    }

    /// <summary>
    /// Built once, on the first read, by resolving each stored item id through the item handler.
    /// Ids that resolve to null are left out, and the built dictionary is then returned unchanged
    /// on every later read, so those ids are not looked up again.
    /// </summary>
    public Dictionary<ItemDescription, int> RewardItems
    {
        get
        {
            if (_rewardItemsDescription == null)
            {
                _rewardItemsDescription = new Dictionary<ItemDescription, int>();
                foreach (KeyValuePair<int, int> reward in _rewardItemsIds)
                {
                    ItemDescription itemDescription = GameGlobals.ItemHandler.GetItemFromId(reward.Key);

                    if (itemDescription != null)
                    {
                        _rewardItemsDescription.Add(itemDescription, reward.Value);
                    }
                }
            }

            return _rewardItemsDescription;
        }
    }

    /// <summary>
    /// Works the same way as RewardItems, but for the items offered as a choice (rewardToChoose
    /// elements).
    /// </summary>
    public Dictionary<ItemDescription, int> RewardItemsToChoose
    {
        get
        {
            if (_rewardItemsToChooseDescription == null)
            {
                _rewardItemsToChooseDescription = new Dictionary<ItemDescription, int>();
                foreach (KeyValuePair<int, int> reward in _rewardItemsToChooseIds)
                {
                    ItemDescription itemDescription = GameGlobals.ItemHandler.GetItemFromId(reward.Key);

                    if (itemDescription != null)
                    {
                        _rewardItemsToChooseDescription.Add(itemDescription, reward.Value);
                    }
                }
            }

            return _rewardItemsToChooseDescription;
        }
    }

    #endregion

    /// <summary>
    /// First reads the quest's attributes, then walks its child elements by name. Unknown
    /// attributes and elements are ignored, and a missing attribute leaves its field at 0 (or -1
    /// for the activity ids).
    /// </summary>
    public QuestDescription(XmlNode xmlNode)
    {
        foreach (XmlAttribute node in xmlNode.Attributes)
        {
            switch (node.Name)
            {
                case "count_players":
                    _playersRequired = BundledXML.ParseInt(node.Value);
                    break;

                case "difficulty_level":
                    _levelRequirement = BundledXML.ParseInt(node.Value);
                    break;

                case "quest_id":
                    _id = BundledXML.ParseInt(node.Value);
                    break;

                case "quest_name":
                    _name = node.Value;
                    break;

                case "questline_id":
                    _questLineId = BundledXML.ParseInt(node.Value);
                    break;

                case "text_id":
                    _questTextId = BundledXML.ParseInt(node.Value);
                    break;

                case "title_id":
                    _titleId = BundledXML.ParseInt(node.Value);
                    break;

                case "undeletable":
                    // Only the exact value 1 marks the quest undeletable. Any other number,
                    // including 2, gives false.
                    _undeletable = (BundledXML.ParseInt(node.Value) == 1);
                    break;

                case "banana":
                    _bananaReward = BundledXML.ParseInt(node.Value);
                    break;

                case "exp_gain":
                    _reputationReward = BundledXML.ParseInt(node.Value);
                    break;

                case "required_global_level":
                    _levelRequired = BundledXML.ParseInt(node.Value);
                    break;

                case "req_operand_id":
                    _questConditionType = BundledXML.ParseInt(node.Value);
                    break;
                case "quest_order":
                    _questLineOrder = BundledXML.ParseInt(node.Value);
                    break;

                case "activity_go_id":
                    _activityQuestGameObjectId = BundledXML.ParseInt(node.Value);
                    break;

                case "activity_level_id":
                    _activityQuestLevelId = BundledXML.ParseInt(node.Value);
                    break;

                case "tribe_id":
                    _tribe = (TribeType)BundledXML.ParseInt(node.Value);
                    break;
            }
        }

        foreach (XmlNode node in xmlNode.ChildNodes)
        {
            if (node.Name == "objective")
            {
                ObjectiveDescription objectiveDescription = new ObjectiveDescription(node);
                // Objectives are keyed by their objective_id. Dictionary.Add throws on a repeated
                // key, and objectives without the attribute all share key 0.
                _objectives.Add(objectiveDescription.Id, objectiveDescription);
            }
            else if (node.Name == "previous_quest")
            {
                // Both values default to 0 when the attribute is absent. The indexer write means a
                // previous quest listed twice keeps the rank of the last element.
                int previousQuestId = 0;
                int rank = 0;

                foreach (XmlAttribute pNode in node.Attributes)
                {
                    switch (pNode.Name)
                    {
                        case "previous_quest_id":
                            previousQuestId = BundledXML.ParseInt(pNode.Value);
                            break;

                        case "rank":
                            rank = BundledXML.ParseInt(pNode.Value);
                            break;
                    }
                }

                _previousQuests[previousQuestId] = rank;
            }
            else if (node.Name == "quest_giver")
            {
                foreach (XmlAttribute aNode in node.Attributes)
                {
                    switch (aNode.Name)
                    {
                        case "nameId":
                            _questGiverNameId = BundledXML.ParseInt(aNode.Value);
                            break;

                        case "level":
                            _questGiverLevelId = BundledXML.ParseInt(aNode.Value);
                            break;

                        case "goId":
                            _questGiverGoId = BundledXML.ParseInt(aNode.Value);
                            break;
                    }
                }
            }
            else if (node.Name == "validator")
            {
                foreach (XmlAttribute aNode in node.Attributes)
                {
                    switch (aNode.Name)
                    {
                        case "goId":
                            _validatorGoId = BundledXML.ParseInt(aNode.Value);
                            break;

                        case "level":
                            _validatorLevelId = BundledXML.ParseInt(aNode.Value);
                            break;

                        case "validator_name":
                            _validatorNameId = BundledXML.ParseInt(aNode.Value);
                            break;
                    }
                }
            }
            else if (node.Name == "reward")
            {
                // The amount defaults to 1 when count is absent, and an element without item_id is
                // dropped. Example: a reward with item_id 40 and no count stores 40 -> 1. A
                // repeated item id keeps the last amount.
                int itemId = -1;
                int amount = 1;

                foreach (XmlAttribute rewardNode in node.Attributes)
                {
                    switch (rewardNode.Name)
                    {
                        case "count":
                            amount = BundledXML.ParseInt(rewardNode.Value);
                            break;

                        case "item_id":
                            itemId = BundledXML.ParseInt(rewardNode.Value);
                            break;
                    }
                }

                if (itemId != -1)
                {
                    _rewardItemsIds[itemId] = amount;
                }
            }
            else if (node.Name == "rewardToChoose")
            {
                // Uses the same defaults and rules as reward, but fills the list of items to
                // choose from.
                int itemId = -1;
                int amount = 1;

                foreach (XmlAttribute rewardNode in node.Attributes)
                {
                    switch (rewardNode.Name)
                    {
                        case "count":
                            amount = BundledXML.ParseInt(rewardNode.Value);
                            break;

                        case "item_id":
                            itemId = BundledXML.ParseInt(rewardNode.Value);
                            break;
                    }
                }

                if (itemId != -1)
                {
                    _rewardItemsToChooseIds[itemId] = amount;
                }
            }
            else if (node.Name == "questReward")
            {
                // An entry is kept only when quest_id is present, and show is true only for the
                // value 1. These entries use Add, so a repeated quest id throws here, unlike the
                // indexer writes for rewards.
                int questId = -1;
                bool show = false;

                foreach (XmlAttribute rewardNode in node.Attributes)
                {
                    switch (rewardNode.Name)
                    {
                        case "quest_id":
                            questId = BundledXML.ParseInt(rewardNode.Value);
                            break;

                        case "show":
                            show = BundledXML.ParseInt(rewardNode.Value) == 1;
                            break;
                    }
                }

                if (questId != -1)
                {
                    _questRewards.Add(questId, show);
                }
            }
        }
    }

    /// <summary>
    /// Returns false as soon as one objective is TalkToNPC or VisitArea. A quest with no objectives
    /// returns true.
    /// </summary>
    public bool CanBeSetAsCompleted()
    {
        bool canBeSetAsCompleted = true;

        foreach (ObjectiveDescription objective in _objectives.Values)
        {
            if (objective.Type == ObjectiveEnum.TalkToNPC || objective.Type == ObjectiveEnum.VisitArea)
            {
                canBeSetAsCompleted = false;
                break;
            }
        }

        return canBeSetAsCompleted;
    }

    /// <summary>
    /// Returns true unless some objective is VisitArea, so a quest with no objectives also needs
    /// validation.
    /// </summary>
    public bool HasToBeValidated()
    {
        foreach (ObjectiveDescription objective in _objectives.Values)
        {
            if (objective.Type == ObjectiveEnum.VisitArea)
            {
                return false; // Quest validated automatically in the inner code
            }
        }

        return true;
    }
}

/// <summary>
/// A quest line read from its XML element. It holds the sort keys used by QuestLineSorter and the
/// localized name id.
/// </summary>
public class QuestLineDescription
{
    #region Members

    private int _id;
    private int _inGameNameId;
    private QuestType _questType;
    private TribeType _tribeType;
    private int _order;
    private bool _showInJournal;
    private bool _isActivityQuestLine;

    #endregion

    #region Props

    public int Id
    {
        get { return _id; }
    }

    public QuestType QuestType
    {
        get { return _questType; }
    }

    public TribeType TribeType
    {
        get { return _tribeType; }
    }

    public int Order
    {
        get { return _order; }
    }

    public bool ShowInJournal
    {
        get { return _showInJournal; }
    }

    public bool IsActivityQuestLine
    {
        get { return _isActivityQuestLine; }
    }

    public int InGameNameId
    {
        get { return _inGameNameId; }
    }

    public string InGameName
    {
        get { return GameGlobals.LocalizationHandler.GetLocalizationTextById(_inGameNameId); }
    }

    #endregion

    /// <summary>
    /// Not read from XML here. It keeps 0 until set from outside, and QuestLineGraphSorter sorts on
    /// it.
    /// </summary>
    public int JointOrder = 0;
    /// <summary>
    /// Not read from XML here either. It keeps -1 until set from outside.
    /// </summary>
    public int SortOrder = -1;

    public QuestLineDescription(XmlNode xmlNode)
    {
        foreach (XmlAttribute node in xmlNode.Attributes)
        {
            switch (node.Name)
            {
                case "questline_id":
                    _id = BundledXML.ParseInt(node.Value);
                    break;

                case "questline_ingamename_id":
                    _inGameNameId = BundledXML.ParseInt(node.Value);
                    break;

                case "questline_order":
                    _order = BundledXML.ParseInt(node.Value);
                    break;

                case "questline_show_in_journal":
                    // Only the value 1 turns these flags on. Any other number leaves them false.
                    _showInJournal = BundledXML.ParseInt(node.Value) == 1;
                    break;

                case "is_activity":
                    _isActivityQuestLine = BundledXML.ParseInt(node.Value) == 1;
                    break;

                case "tribe_id":
                    int tribeType = BundledXML.ParseInt(node.Value);

                    // Values at or above TribeType.Count are skipped, leaving the tribe at the
                    // enum default. The quest type below follows the same rule.
                    if (tribeType < (int)A2m.Server.TribeType.Count)
                        _tribeType = (A2m.Server.TribeType)tribeType;
                    break;

                case "quest_type_id":
                    int questType = BundledXML.ParseInt(node.Value);

                    if (questType < (int)A2m.Server.QuestType.Count)
                        _questType = (A2m.Server.QuestType)questType;
                    break;
            }
        }
    }
}

/// <summary>
/// Loads the per-rarity offensive and defensive factors from the RarityFactor bundle, keeps them in
/// two tables keyed by ItemRarity, and answers lookups from them.
/// </summary>
public class RarityFactorXML : BundledXML
{
    private Dictionary<ItemRarity, float> _rarityOffensiveFactorCache = new Dictionary<ItemRarity, float>();
    private Dictionary<ItemRarity, float> _rarityDefensiveFactorCache = new Dictionary<ItemRarity, float>();

    public Dictionary<ItemRarity, float> RarityOffensiveFactorCache
    {
        get { return _rarityOffensiveFactorCache; }
    }

    public Dictionary<ItemRarity, float> RarityDefensiveFactorCache
    {
        get { return _rarityDefensiveFactorCache; }
    }

    protected override void Awake()
    {
        // The download mode, root name and no-localization flag are set, the object is parented
        // under the permanent XML folder and published as GameFlow.RarityFactorXML, all before
        // base.Awake runs.
        DownloadingMode = DownloadMode.UNITY3D;

        _hasLocalizationDict = false;
        _rootXmlName = "RarityFactor";

        gameObject.transform.parent = RoomManager.GetPermanentXMLFolder().transform;
        GameFlow.RarityFactorXML = this;

        base.Awake();
    }

    /// <summary>
    /// Both tables are cleared first, so a new read replaces earlier contents instead of merging
    /// with them. A LoadXml error is not caught here and leaves the tables empty.
    /// </summary>
    public override void ReadDescriptionXml(string filestr)
    {
        _rarityOffensiveFactorCache.Clear();
        _rarityDefensiveFactorCache.Clear();

        XmlDocument xmlDocument = new XmlDocument();
        xmlDocument.LoadXml(filestr);

        // Only Rarity elements inside a top-level Rarities element are read. Everything else in
        // the document is skipped.
        foreach (XmlNode node in xmlDocument.ChildNodes)
        {
            if (node.Name == "Rarities")
            {
                foreach (XmlNode rarityNode in node.ChildNodes)
                {
                    if (rarityNode.Name == "Rarity")
                    {
                        // Each row is parsed in its own try block, so a row that throws is logged
                        // and skipped while the other rows are still read. A failing row is never
                        // stored, because storing happens after all its attributes are parsed.
                        try
                        {
                            // Defaults for a row: a missing or rejected id stores it under Base,
                            // and a missing rating stores 0. Example: id 2 with offense_rating 1.5
                            // and no defense_rating stores 1.5 offensive and 0 defensive for
                            // rarity 2.
                            ItemRarity rarity = ItemRarity.Base;
                            float defenseRating = 0f;
                            float offenceRating = 0f;

                            foreach (XmlAttribute rNode in rarityNode.Attributes)
                            {
                                if (rNode.Name == "id")
                                {
                                    int intRarity = ParseInt(rNode.Value);
                                    if (intRarity >= 0 && intRarity <= (int)ItemRarity.Count)
                                    {
                                        rarity = (ItemRarity)intRarity;
                                    }
                                }
                                else if (rNode.Name == "defense_rating")
                                {
                                    defenseRating = ParseFloat(rNode.Value);
                                }
                                else if (rNode.Name == "offense_rating")
                                {
                                    offenceRating = ParseFloat(rNode.Value);
                                }
                            }

                            // Indexer writes, so when two rows share an id, the later row wins in
                            // both tables.
                            _rarityOffensiveFactorCache[rarity] = offenceRating;
                            _rarityDefensiveFactorCache[rarity] = defenseRating;
                        }
                        catch (System.Exception)
                        {
                            UnityEngine.Debug.LogError("An error happened when parsing the row <" + rarityNode.OuterXml + ">");
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns 0 for a rarity with no row, and for every rarity before the first read. The
    /// offensive lookup below works the same way.
    /// </summary>
    public float GetDefenceModifierValueFromRarity(ItemRarity rarity)
    {
        if (_rarityDefensiveFactorCache.ContainsKey(rarity))
        {
            return _rarityDefensiveFactorCache[rarity];
        }

        return 0;
    }

    public float GetOffenceModifierValueFromRarity(ItemRarity rarity)
    {
        if (_rarityOffensiveFactorCache.ContainsKey(rarity))
        {
            return _rarityOffensiveFactorCache[rarity];
        }

        return 0;
    }
}

/// <summary>
/// Loads one scale factor per StatisticsRating from the RatingFactor bundle. Its Awake, read and
/// lookup steps mirror RarityFactorXML, with one table instead of two.
/// </summary>
public class RatingFactorXML : BundledXML
{
    private Dictionary<StatisticsRating, float> _ratingFactorCache = new Dictionary<StatisticsRating, float>();

    public Dictionary<StatisticsRating, float> RatingFactorCache
    {
        get { return _ratingFactorCache; }
    }

    protected override void Awake()
    {
        _rootXmlName = "RatingFactor";
        DownloadingMode = DownloadMode.UNITY3D;

        _hasLocalizationDict = false;

        gameObject.transform.parent = RoomManager.GetPermanentXMLFolder().transform;
        GameFlow.RatingFactorXML = this;

        base.Awake();
    }

    public override void ReadDescriptionXml(string filestr)
    {
        // Cleared before parsing, so a reload replaces the table rather than adding to it.
        _ratingFactorCache.Clear();

        XmlDocument xmlDocument = new XmlDocument();
        xmlDocument.LoadXml(filestr);

        foreach (XmlNode node in xmlDocument.ChildNodes)
        {
            // Here the top-level element has the same name as _rootXmlName, and only its Rating
            // children are read.
            if (node.Name == "RatingFactor")
            {
                foreach (XmlNode ratingNode in node.ChildNodes)
                {
                    if (ratingNode.Name == "Rating")
                    {
                        try
                        {
                            // A row without a usable id is stored under NONE. A missing scale is
                            // stored as 0, and a repeated id keeps the last scale.
                            StatisticsRating rating = StatisticsRating.NONE;
                            float scale = 0f;

                            foreach (XmlAttribute rNode in ratingNode.Attributes)
                            {
                                if (rNode.Name == "id")
                                {
                                    int intRating = ParseInt(rNode.Value);
                                    if (intRating >= 0 && intRating <= (int)StatisticsRating.Count)
                                    {
                                        rating = (StatisticsRating)intRating;
                                    }
                                }
                                else if (rNode.Name == "scale")
                                {
                                    scale = ParseFloat(rNode.Value);
                                }
                            }

                            _ratingFactorCache[rating] = scale;
                        }
                        catch (System.Exception)
                        {
                            UnityEngine.Debug.LogError("An error happened when parsing the row <" + ratingNode.OuterXml + ">");
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns 0 for any rating not loaded, the same as a loaded scale of 0.
    /// </summary>
    public float GetModifierValueFromRating(StatisticsRating rating)
    {
        if (_ratingFactorCache.ContainsKey(rating))
        {
            return _ratingFactorCache[rating];
        }

        return 0;
    }
}

/// <summary>
/// Audio settings for one level theme: bundle names for ambient, underwater, theme, ambient-music
/// and battle tracks, a wait time and three volumes. Init builds the playing objects and Unload
/// releases the bundles by the same names.
/// </summary>
public class SoundTheme
{
    #region Members's

    /// <summary>
    /// Names are stored without an extension. This suffix is added only when checking files on
    /// disk.
    /// </summary>
    public static string AudioFileExtension = ".ogg";

    string _themeName;

    string _ambientSound;
    string _underwaterAmbientSound;
    string _musicTheme;
    /// <summary>
    /// Unlike the other entries this holds several track names, and InitMusic builds no music
    /// object when it is null.
    /// </summary>
    string[] _musicAmbient;
    string _musicBattle;
    string _musicBattleEndVictory;
    string _musicBattleEndLose;
    /// <summary>
    /// Handed unchanged to MusicController.WaitTime in InitMusic.
    /// </summary>
    int _waitTime;

    float _volumeAmbientSound;
    float _volumeUnderwaterSound;
    float _volumeMusic;

    #endregion

    #region Prop

    public string ThemeName { get { return _themeName; } }

    public string AmbientSound { get { return _ambientSound; } }

    public string UnderwaterAmbientSound { get { return _underwaterAmbientSound; } }

    public string MusicTheme { get { return _musicTheme; } }

    public string[] MusicAmbient { get { return _musicAmbient; } }

    public string MusicBattle { get { return _musicBattle; } }

    public string MusicBattleEndVictory { get { return _musicBattleEndVictory; } }

    public string MusicBattleEndLose { get { return _musicBattleEndLose; } }

    public int WaitTime { get { return _waitTime; } }

    public float VolumeAmbientSound { get { return _volumeAmbientSound; } }

    public float VolumeUnderwaterSound { get { return _volumeUnderwaterSound; } }

    public float VolumeMusic { get { return _volumeMusic; } }

    #endregion

    public SoundTheme(string themeName,
                                        string ambientSound, string underwaterAmbient,
                                        string musicTheme, string[] musicAmbient,
			                            string musicBattle, string musicBattleEndVictory, string musicBattleEndLose,
                                        int waitTime,
                                        float volumeAmbientSound, float volumeUnderwaterSound, float volumeMusic)
    {
        _themeName = themeName;

        _ambientSound = ambientSound;
        _underwaterAmbientSound = underwaterAmbient;
        _musicTheme = musicTheme;
        // Keeps the caller's array itself, whereas the SoundThemeData constructor copies it.
        _musicAmbient = musicAmbient;
        _musicBattle = musicBattle;
        _musicBattleEndVictory = musicBattleEndVictory;
        _musicBattleEndLose = musicBattleEndLose;

        _waitTime = waitTime;

        _volumeAmbientSound = volumeAmbientSound;
        _volumeUnderwaterSound = volumeUnderwaterSound;
        _volumeMusic = volumeMusic;
    }

    public SoundTheme(SoundThemeData sdata)
    {
        _themeName = sdata.ThemeName;
        _ambientSound = sdata.AmbientSound;
        _underwaterAmbientSound = sdata.UnderwaterAmbientSound;
        _musicTheme = sdata.MusicTheme;
        // Copies the ambient names into a new array, so later changes to sdata.MusicAmbient do not
        // reach this theme.
        _musicAmbient = new string[sdata.MusicAmbient.Length];
        sdata.MusicAmbient.CopyTo(_musicAmbient, 0);
        _musicBattle = sdata.MusicBattle;
        _musicBattleEndVictory = sdata.MusicBattleEndVictory;
        _musicBattleEndLose = sdata.MusicBattleEndLose;

        _waitTime = sdata.WaitTime;

        _volumeAmbientSound = sdata.VolumeAmbientSound;
        _volumeUnderwaterSound = sdata.VolumeUnderwaterSound;
        _volumeMusic = sdata.VolumeMusic;
    }

    /// <summary>
    /// Creates a root object under the level folder with one child per ambient sound and one music
    /// child. Each child is built only when its guard in InitSound or InitMusic passes, so the root
    /// may have no children.
    /// </summary>
    public GameObject Init()
    {
        GameObject themeGameObject = new GameObject("SoundTheme " + _themeName);
        themeGameObject.transform.parent = RoomManager.GetLevelFolder().transform;

        InitSound<AmbientController>(themeGameObject, _ambientSound, _volumeAmbientSound);
        InitSound<UnderwaterController>(themeGameObject, _underwaterAmbientSound, _volumeUnderwaterSound);

        InitMusic(themeGameObject, _musicTheme, _musicAmbient, _musicBattle, _musicBattleEndVictory, _musicBattleEndLose, _waitTime, _volumeMusic);

        return themeGameObject;
    }

    /// <summary>
    /// Releases every bundle named by the theme and clears GameFlow.MusicController, undoing the
    /// registration made in InitMusic.
    /// </summary>
    public void Unload()
    {
        GameFlow.SceneData.UnloadBundle(_ambientSound);
        GameFlow.SceneData.UnloadBundle(_underwaterAmbientSound);
        GameFlow.SceneData.UnloadBundle(_musicTheme);
        // Ambient music is the only entry checked for null, since a loop over a null array would
        // throw.
        if (_musicAmbient != null)
            foreach (string ma in _musicAmbient)
                GameFlow.SceneData.UnloadBundle(ma);
        GameFlow.SceneData.UnloadBundle(_musicBattle);
        GameFlow.SceneData.UnloadBundle(_musicBattleEndVictory);
        GameFlow.SceneData.UnloadBundle(_musicBattleEndLose);
        GameFlow.MusicController = null;
    }

    /// <summary>
    /// Builds one looping audio child named after the file, then lets the given controller type
    /// receive the bundle download. An empty or null name adds nothing.
    /// </summary>
    private static void InitSound<TypeController>(GameObject parentGo, string musicFilename, float volume) where TypeController : MonoBehaviour, IPrefabDownloader
    {
        if (string.IsNullOrEmpty(musicFilename)) return;
        var child = new GameObject(musicFilename);
        child.transform.parent = parentGo.transform;

        child.AddComponent<AudioSource>();
        // The source is kept silent here, with playOnAwake off and an explicit Stop, so it does
        // not play before its clip is loaded. Loop is on because ambient sound repeats.
        child.audio.playOnAwake = false;
        child.audio.Stop();
        child.audio.loop = true;
        child.audio.volume = volume;
        child.audio.name = musicFilename;

        TypeController script = child.AddComponent<TypeController>();

        // The controller added just above is passed as the receiver for the bundle named
        // musicFilename.
        GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(script, musicFilename, false);
    }

    private static void InitMusic(GameObject parentGo,
                                    string musicThemeFilename, string[] musicAmbientFilename,
                                    string musicBattleFilename,
                                    string musicBattleEndVictoryFilename, string musicBattleEndLoseFilename,
                                    int waitTime,
                                    float volume)
    {
        // The theme, battle and end tracks are only used when the ambient array exists, so a null
        // array skips all music.
        if (musicAmbientFilename == null) return;
        var child = new GameObject("Music");
        child.transform.parent = parentGo.transform;

        child.AddComponent(typeof(AudioSource));
        child.audio.playOnAwake = false;
        child.audio.Stop();
        // Loop is off here, unlike the ambient sources.
        child.audio.loop = false;
        child.audio.volume = volume;

        var script = child.AddComponent<MusicController>();
        // Registered on GameFlow before the download starts. Unload sets it back to null.
        GameFlow.MusicController = script;
        script.WaitTime = waitTime;
        script.StartDownload(musicThemeFilename, musicAmbientFilename, musicBattleFilename, musicBattleEndVictoryFilename, musicBattleEndLoseFilename);
    }

    /// <summary>
    /// Returns the missing files as one string, each name with the extension and followed by a
    /// space, or an empty string when none are missing. Example: missing forest and battle1 gives
    /// "forest.ogg battle1.ogg ". Empty names count as present.
    /// </summary>
    public string ValidatePresenceAudioFiles(System.IO.DirectoryInfo dir)
    {
        List<string> fnames = new List<string>();

        if (!AudioFileExists(dir, _ambientSound))
            fnames.Add(_ambientSound);
        if (!AudioFileExists(dir, _underwaterAmbientSound))
            fnames.Add(_underwaterAmbientSound);
        if (!AudioFileExists(dir, _musicTheme))
            fnames.Add(_musicTheme);

        foreach (string ma in _musicAmbient)
        {
            if (!AudioFileExists(dir, ma))
                fnames.Add(ma);

        }

        if (!AudioFileExists(dir, _musicBattle))
            fnames.Add(_musicBattle);

        if (!AudioFileExists(dir, _musicBattleEndVictory))
            fnames.Add(_musicBattleEndVictory);

        if (!AudioFileExists(dir, _musicBattleEndLose))
            fnames.Add(_musicBattleEndLose);

        string missfiles = string.Empty;
        foreach (string s in fnames)
        {
            missfiles += s + AudioFileExtension + " ";
        }
        return missfiles;
    }

    private static bool AudioFileExists(System.IO.DirectoryInfo dir, string fname)
    {
        if (!string.IsNullOrEmpty(fname))
        {
            // The path is the directory's ToString, then "/", the name and the extension. A null
            // or empty name is reported as existing without any disk check.
            System.IO.FileInfo file = new System.IO.FileInfo(dir + "/" + fname + AudioFileExtension);
            if (!file.Exists)
                return false;
        }

        return true;
    }
}
