/*
 * Fills and drives a quest detail window. Given a quest id, it looks up the quest and its line in
 * the quest catalog. It then lays out the title, type marker, players-needed icon and recommended
 * level range, a stacked list of objective rows, fixed and selectable rewards, and, for premium
 * quests, the keys the player still lacks. Init caches the child widgets by path once and must run
 * before any layout; SetQuestDescription calls it itself if Start has not done so yet. The chosen
 * background, the required-key list and the objective list are shared state read by the layout
 * steps, the key-buying flow and the inspector callbacks. While the window is shown, a Jump press
 * closes it, and closing tells the opening object through a broadcast message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using A2m.Server;

/// <summary>
/// Implements IInspectable so the inspector can fill in placeholders in the texts it shows for this
/// window's widgets.
/// </summary>
public class UIQuestDescription : MonoBehaviour, IInspectable
{
    /// <summary>
    /// Subtracted from the recommended level to give the low end of the displayed range, which is
    /// never allowed below 1.
    /// </summary>
    protected const int EASY_QUEST_DIFFERENTIAL = 3;
    /// <summary>
    /// Added to the recommended level to give the high end of the range, capped at 65; e.g.
    /// recommended 10 gives 7 to 13, and recommended 64 gives 61 to 65.
    /// </summary>
    protected const int HARD_QUEST_DIFFERENTIAL = 3;

    /// <summary>
    /// Indexed by QuestBackgrounds cast to int, so its order must follow that enum: entry 0 Normal,
    /// 1 Premium, 2 PremiumNeedAccess.
    /// </summary>
    public Texture2D[] BackgroundPremium;
    /// <summary>
    /// Indexed by PremiumElements: entry 0 becomes the quit button's click flash and entry 1 its
    /// hover effect, for premium quests.
    /// </summary>
    public Texture2D[] ElementPremium;
    public Texture2D MasterKeyInspectIcon;
    /// <summary>
    /// Indexed by players required minus one, so entry 0 is for one player;
    /// MonkeysNeededInspectorUIName uses the same indexing.
    /// </summary>
    public Texture2D[] MonkeysNeeded;
    /// <summary>
    /// Indexed by QuestType value minus one, so the first entry belongs to the QuestType whose
    /// value is 1.
    /// </summary>
    public UIQuestType[] uiQuestType;
    public string[] MonkeysNeededInspectorUIName;

    protected const float SPACING_Y = 30.0f;
    protected const float MIN_SPACING_Y = 10.0f;
    protected const float MAX_Y = 240.0f;

    /// <summary>
    /// Marker and NPC tab textures for one quest type; only QuestMarker is read in this class.
    /// </summary>
    [Serializable]
    public class UIQuestType
    {
        public Texture2D QuestMarker;
        public Texture2D NpcTab;
    }

    public Texture CheckBox;
    public Texture CheckBoxChecked;
    public Color ObjectifColor;
    public Color ObjectifCompletedColor;
    public float OffSetYObjectives;
    public GameObject ObjectifPrefab;

    /// <summary>
    /// Object that opened the window; CloseMenu broadcasts OnMenuClose to it and its children.
    /// </summary>
    protected GameObject _openedByObj = null;
    protected UIContainer _mainContainer = null;
    protected UILabel _uiBackground = null;
    protected UILabel _uiQuestTitle = null;
    protected UILabel _uiQuestLineTitle = null;
    protected UILabel _uiQuestDescriptionContent = null;
    protected UILabel _uiRewardTitle = null;
    protected UILabel _uiMonkeysNeeded = null;
    protected UILabel _uiLevelRequirement = null;
    protected UIButton _uiQuitButton = null;
    protected UIButton _uiGoThereButton = null;
    protected UIButton _uiNotNowButton = null;
    protected UILabel _uiQuestGiver = null;
    protected UIContainer _uiBananaReputationContainer = null;
    protected UILabel _uiReputationGainText = null;
    protected UILabel _uiBananaGainText = null;
    protected UILabel _uiReputationGainIcon = null;
    protected UILabel _uiBananaGainIcon = null;
    protected UILabel _uiQuestRewardTitle = null;
    protected UILabel _uiQuestMarker = null;
    /// <summary>
    /// Filled by Init with three fixed reward slots, kept parallel by index with _uiRewardQuantity.
    /// </summary>
    protected List<UILabel> _uiRewardItemPicture = new List<UILabel>();
    protected List<UILabel> _uiRewardQuantity = new List<UILabel>();
    /// <summary>
    /// Five selectable reward slots, kept parallel by index with _uiRewardSelectionQuantity.
    /// </summary>
    protected List<UIButton> _uiRewardSelectionIcon = new List<UIButton>();
    protected List<UILabel> _uiRewardSelectionQuantity = new List<UILabel>();
    protected UIContainer _uiObjectivesContainer = null;
    protected UIContainer _uiKeyInfosContainer = null;
    protected UILabel _uiKeyInfosLabel = null;
    protected UILabel _uiKeyInfosCount = null;
    protected UILabel _uiOr01 = null;
    protected UILabel _uiOr02 = null;
    protected UILabel _uiOr03 = null;
    protected UILabel _uiOr04 = null;
    protected string _keyCatalogName = "CashShop_TrailPasses";
    /// <summary>
    /// Rebuilt by each SetObjectivesDescriptionList call; AddNewObjective reads it to find the row
    /// placed before the current one.
    /// </summary>
    protected List<QuestObjective> _objectives = new List<QuestObjective>();
    /// <summary>
    /// Key items a non-subscribed player lacks for this quest's premium objectives; cleared for
    /// each quest and kept free of duplicates.
    /// </summary>
    protected List<ItemDescription> _requiredKey = new List<ItemDescription>();
    /// <summary>
    /// Holds a localization key until Init replaces it with the translated text through the out
    /// argument; the same happens to _setOfKeys.
    /// </summary>
    private string _keyRequiredInspectDescription = "UI_QUEST_DESCRIPTION_KEY_INSPECT";
    private string _setOfKeys = "SET_OF_KEYS";

    protected QuestStatus _quest = null;
    protected QuestDescription _questInfos = null;
    protected QuestLineDescription _questLineInfos = null;
    /// <summary>
    /// Set once a description has been laid out; Update reacts to Jump only after that.
    /// </summary>
    protected bool _setDescriptionDone = false;
    /// <summary>
    /// Running sum of objective row heights; AddNewObjective adds to it and nothing in this class
    /// resets it.
    /// </summary>
    protected float _objectivesWindowHeight = 0;
    /// <summary>
    /// Y position of the first objective row inside the objectives container.
    /// </summary>
    protected float OBJECTIVE_INITIAL_OFFSET = 35.0f;
    protected bool _init = false;

    /// <summary>
    /// Reset to Normal for each quest, raised to Premium by SetPremiumUI, then used as the
    /// BackgroundPremium index.
    /// </summary>
    protected QuestBackgrounds _questBackground = QuestBackgrounds.Normal;

    public enum PremiumElements
    {
        ConfirmClick = 0,
        ConfirmHover = 1,
    }

    public enum QuestBackgrounds
    {
        Normal,
        Premium,
        PremiumNeedAccess,
    }
    
    /// <summary>
    /// Guards the one-time translation of _returnToMessage and _talkToMessage, which are static and
    /// so shared by all instances.
    /// </summary>
    private static bool translatedTurnInPrefix = false;

    private static string _returnToMessage = "ReturnTo";
    private static string _talkToMessage = "TalkTo";
    /// <summary>
    /// Returns the localized verb placed before the validator's name in the turn-in objective line.
    /// </summary>
    public static string GetTurnInQuestPrefix(QuestDescription questDesc) {
        // The flag is set and the fields are overwritten with their translations, so later calls
        // never look up already translated text as a key.
        if (!translatedTurnInPrefix) {
            translatedTurnInPrefix = true;
            GameGlobals.LocalizationHandler.GetUIText(_returnToMessage, out _returnToMessage);
            GameGlobals.LocalizationHandler.GetUIText(_talkToMessage, out _talkToMessage);
        }
        var validator = questDesc.ValidatorName;
        var source = questDesc.QuestgGiverName;
        // When the quest is validated by the same character that gave it, the player is told to
        // return to them; otherwise the player is told to talk to the validator.
        var prefix = validator == source ? _returnToMessage : _talkToMessage;
        return prefix;
    }

    public void Start()
    {
        Init();
    }

    /// <summary>
    /// Caches every child widget by its hierarchy path. Each path must exist in the prefab except
    /// 5_NotNowButton, which may be absent and then leaves its field null.
    /// </summary>
    protected virtual void Init()
    {
        // Runs once per instance because the localization calls below overwrite their own keys.
        if (_init == false)
        {
            _init = true;

            _mainContainer = transform.GetComponent<UIContainer>();
            _uiBackground = transform.FindChild("0_Background").GetComponent<UILabel>();
            _uiQuestTitle = transform.FindChild("QuestLineTitle").GetComponent<UILabel>();
            _uiQuestMarker = transform.FindChild("1_QuestMarker").GetComponent<UILabel>();
            _uiMonkeysNeeded = transform.FindChild("1_MonkeysNeeded").gameObject.GetComponent<UILabel>();
            _uiLevelRequirement = transform.FindChild("LevelRequirement").gameObject.GetComponent<UILabel>();
            _uiObjectivesContainer = transform.FindChild("2_QuestInfo/3_QI_Objectives").GetComponent<UIContainer>();
            _uiQuitButton = transform.FindChild("5_QuitButton").GetComponent<UIButton>();
            _uiGoThereButton = transform.FindChild("5_GoThereButton").GetComponent<UIButton>();
            if  (transform.FindChild("5_NotNowButton") != null)
            {
               _uiNotNowButton = transform.FindChild("5_NotNowButton").GetComponent<UIButton>();
            }
            _uiQuestDescriptionContent = transform.FindChild("2_QuestInfo/2_QI_Description").GetComponent<UILabel>();
            _uiKeyInfosContainer = transform.FindChild("2_QuestInfo/4_QI_KeyMissing").GetComponent<UIContainer>();
            _uiKeyInfosLabel = transform.FindChild("2_QuestInfo/4_QI_KeyMissing/2_QI_KeyIcon").GetComponent<UILabel>();
            _uiKeyInfosCount = transform.FindChild("2_QuestInfo/4_QI_KeyMissing/3_QI_KeyCount").GetComponent<UILabel>();
            _uiBananaReputationContainer = transform.FindChild("3_Rewards/2_BananaReputationContainer").GetComponent<UIContainer>();
            _uiReputationGainText = transform.FindChild("3_Rewards/2_BananaReputationContainer/2_RW_ReputationGain").GetComponent<UILabel>();
            _uiReputationGainIcon = transform.FindChild("3_Rewards/2_BananaReputationContainer/4_RW_RewardReputationIcon").GetComponent<UILabel>();
            _uiBananaGainText = transform.FindChild("3_Rewards/2_BananaReputationContainer/3_RW_BananaGain").GetComponent<UILabel>();
            _uiBananaGainIcon = transform.FindChild("3_Rewards/2_BananaReputationContainer/4_RW_RewardBananaIcon").GetComponent<UILabel>();
            _uiQuestRewardTitle = transform.FindChild("3_Rewards/5_RW_RewardTitle").GetComponent<UILabel>();
            // Default title; SetChooseReward replaces it when more than one selectable reward
            // entry exists.
            _uiQuestRewardTitle.SetText("Rewards:");
            _uiOr01 = transform.FindChild("11_Or01").GetComponent<UILabel>();
            _uiOr02 = transform.FindChild("12_Or02").GetComponent<UILabel>();
            _uiOr03 = transform.FindChild("13_Or03").GetComponent<UILabel>();
            _uiOr04 = transform.FindChild("14_Or04").GetComponent<UILabel>();

            UIContainer rewardContainer = transform.FindChild("3_Rewards").GetComponent<UIContainer>();
            // Indices 1 to 3 match the child name suffixes _1 to _3, giving list positions 0 to 2.
            for (int currentIndex = 1; currentIndex < 4; currentIndex++)
            {
                _uiRewardItemPicture.Add(rewardContainer.transform.FindChild("4_RW_RewardItemPicture_" + currentIndex).GetComponent<UILabel>());
                _uiRewardQuantity.Add(rewardContainer.transform.FindChild("6_RW_RewardItemQuantity_" + currentIndex).GetComponent<UILabel>());
            }

            UIContainer chooseContainer = transform.FindChild("4_ChooseReward").GetComponent<UIContainer>();

            // Indices 1 to 5 give five choose-reward slots at list positions 0 to 4.
            for (int currentIndex = 1; currentIndex < 6; currentIndex++)
            {
                _uiRewardSelectionIcon.Add(chooseContainer.transform.FindChild("CR_RewardItemPicture_" + currentIndex).GetComponent<UIButton>());
                _uiRewardSelectionQuantity.Add(chooseContainer.transform.FindChild("CR_RewardItemQuantity_" + currentIndex).GetComponent<UILabel>());
            }

            GameGlobals.LocalizationHandler.GetUIText(_keyRequiredInspectDescription, out _keyRequiredInspectDescription);
            GameGlobals.LocalizationHandler.GetUIText(_setOfKeys, out _setOfKeys);
        }
    }

    /// <summary>
    /// While a description is up, a Jump press on the HUD controller closes the quest window.
    /// </summary>
    protected virtual void Update()
    {
        if (_setDescriptionDone)
        {
            if (GameFlow.HUDWindow.InputController.HasBeenPressed("Jump"))
            {
                GameFlow.InputController.SetInputState("Jump", InputControllerDefines.InputStatesEnum.Pressed);
                GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.QuestDescription);
            }
        }
    }
    
    /// <summary>
    /// Closes the window. Only when it was opened from the quest log does it also make this quest
    /// the active one and travel to its activity object.
    /// </summary>
    void GotoQuest() {
        GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.QuestDescription);
        if (_openedFromQuestLog) {
            // The path is the level id and game object id joined by a bar; e.g. level 12 and
            // object 5 give 12|5.
            string questLevelGameObjectPath = _questInfos.ActivityQuestLevelId + "|" + _questInfos.ActivityQuestGameObjectId;
            GameFlow.QuestManager.NewActiveQuest(_questInfos.Id);
            GameGlobals.ExtLevelEditor.GoToGameObjectInLevel(questLevelGameObjectPath);
        }
    }
    
    /// <summary>
    /// Decides whether the go-there button travels to the quest or just acts as OK.
    /// </summary>
    protected bool _openedFromQuestLog = false;
    /// <summary>
    /// Keeps the quest status for AddSponsorImage, then lays out the quest as not opened from the
    /// quest log; a null status leaves the window unchanged.
    /// </summary>
    public virtual void SetQuestDescription(GameObject openedByObj, QuestStatus quest)
    {
        _quest = quest;
        if (_quest != null)
        {
            SetQuestDescription(openedByObj, _quest.Id, false);
        }
    }
    
    /// <summary>
    /// Same as the two-argument form, but passes the caller's quest-log flag through.
    /// </summary>
    public virtual void SetQuestDescription(GameObject openedByObj, QuestStatus quest, bool openedFromQuestLog)
    {
        _quest = quest;
        if (_quest != null)
        {
            SetQuestDescription(openedByObj, _quest.Id, openedFromQuestLog);
        }
    }

    /// <summary>
    /// Lays out the whole window for one quest id. When it is called directly with an id, _quest
    /// keeps whatever status an earlier call stored.
    /// </summary>
    public virtual void SetQuestDescription(GameObject openedByObj, int questId, bool openedFromQuestLog) {
        _openedFromQuestLog = openedFromQuestLog;
        
        // Per-quest state is reset here, before SetPremiumUI may refill the keys and raise the
        // background.
        _requiredKey.Clear();
        _questBackground = QuestBackgrounds.Normal;
        _questInfos = GameFlow.QuestCatalog.GetQuestData(questId);
        _questLineInfos = GameFlow.QuestCatalog.GetQuestLineData(_questInfos.QuestLineId);
        _openedByObj = openedByObj;
        // Covers calls made before Start has run, since every widget field used below comes from
        // Init.
        if (_init == false)
        {
            Init();
        }
        List<QuestDescription> line = GameFlow.QuestCatalog.GetQuestLine(_questLineInfos);
        // The title is shown only when the quest belongs to a line the catalog can list; otherwise
        // it is cleared.
        if (_questLineInfos != null && line != null) {
            _uiQuestTitle.SetText(_questInfos.Title);
            int startIndex = GameFlow.QuestCatalog.GetQuestLineOrder(_questInfos, _questLineInfos);
            int endIndex = GameFlow.QuestCatalog.GetQuestLineTotalQuestCount(_questLineInfos);
        }
        else
        {
            _uiQuestTitle.SetText(string.Empty);
        }

        // A quest without a line uses the Main marker.
        QuestType type = _questLineInfos != null ? _questLineInfos.QuestType : QuestType.Main;
        _uiQuestMarker.Style.normal.background = uiQuestType[(int)(type - 1)].QuestMarker;
        _uiKeyInfosContainer.SetDisplay(false);
        _uiObjectivesContainer.SetDisplay(true);

        
        // Must run before the background is applied below, since SetPremiumUI changes
        // _questBackground.
        if (UIQuestHelper.IsQuestPremium(_questInfos))
        {
            SetPremiumUI();            
        }

        //Monkey Icon
        var monkeyCount = _questInfos.PlayersRequired - 1;
        // Hidden for single-player quests; e.g. PlayersRequired 3 shows MonkeysNeeded[2] and the
        // inspector name at index 2.
        _uiMonkeysNeeded.SetDisplay(_questInfos.PlayersRequired != 1);
        _uiMonkeysNeeded.Style.normal.background = MonkeysNeeded[monkeyCount];
        UIInspector inspector = _uiMonkeysNeeded.GetComponent<UIInspector>();
        if (inspector != null)
        {
            inspector.InspectName = MonkeysNeededInspectorUIName[_questInfos.PlayersRequired - 1]; 
        }

        int levelRecommended = GetLevelRecommended();
        string cssSearched = string.Empty;
        // The range centres on the hardest valid objective level; e.g. difficulty 2 gives 1 to 5,
        // because the low end is floored at 1.
        int lowLevel = Mathf.Max(levelRecommended - EASY_QUEST_DIFFERENTIAL, 1);
        int highLevel = Mathf.Min(levelRecommended + HARD_QUEST_DIFFERENTIAL, 65);
        cssSearched = (highLevel < GameGlobals.CharacterInfos.PlayerInfos.Character.GlobalLevel) ? "<easy1>" : cssSearched;
        _uiLevelRequirement.SetText(string.Format("Lvl. {0} - {1}", lowLevel, highLevel));
        _uiLevelRequirement.SetTextColor(Color.blue);
        

        SetObjectivesDescriptionList();

        // Swaps one inline color code in the quest text for another before the text is displayed.
        string Content = _questInfos.QuestText.Replace("<color = a9e527>", "<color = 52701b>");
        _uiQuestDescriptionContent.SetText(Content);

        SetCommonRewardItems();
        SetChooseReward();
        AddSponsorImage();
        // The background is chosen by index from the final _questBackground value.
        _uiBackground.ChangeNormalBackground(BackgroundPremium[(int)_questBackground]);

        _mainContainer.SetDisplay(true);
        _setDescriptionDone = true;
        
        
        // Outside the quest log, the go-there button becomes an OK button moved to x 250 and the
        // not-now button is hidden; GotoQuest then only closes the window.
        if (!_openedFromQuestLog) {
            _uiGoThereButton.SetText("OK");
            _uiGoThereButton.SetPosition(250, _uiGoThereButton.GetPosition().y);
            if (_uiNotNowButton != null) {
                _uiNotNowButton.SetDisplay(false);
            }
        } else {
            if (_uiNotNowButton != null) {
                _uiNotNowButton.SetDisplay(true);
            }
        }
    }

    /// <summary>
    /// Shows the sponsor child only for one fixed quest id, and only when the prefab has that child
    /// and a quest status was stored.
    /// </summary>
    protected void AddSponsorImage()
    {
        var sponsorImage = transform.FindChild("16_QI_Sponsor");
        if (sponsorImage != null && _quest != null)
        {
            var uiContainer = sponsorImage.GetComponent<UIContainer>();
            var isSponsored = _quest.Id == 801;  // for now hard coded
            uiContainer.SetDisplay(isSponsored);
        }
    }

    /// <summary>
    /// Applies the premium button effects and background, then lists the missing keys. With one
    /// key, the key label shows that key or its pack; with several, it shows a master key icon and
    /// the count.
    /// </summary>
    protected virtual void SetPremiumUI()
    {
        _uiQuitButton.FlashOnClick = ElementPremium[(int)PremiumElements.ConfirmClick];
        _uiQuitButton.HoverFX = ElementPremium[(int)PremiumElements.ConfirmHover];
        _questBackground = QuestBackgrounds.Premium;
        GetRequiredKeys();

        // Nothing key-related changes when the player is subscribed or already owns every key,
        // since GetRequiredKeys then adds none.
        if (_requiredKey.Count > 0)
        {
            _uiObjectivesContainer.SetDisplay(true);
            _uiKeyInfosContainer.SetDisplay(false);

            if (_requiredKey.Count == 1)
            {
                ItemDescription key = _requiredKey[0];
                Texture2D icon = null;

                // When the key converts to a pack name, the pack's icon and item are shown instead
                // of the key's own.
                if (!string.IsNullOrEmpty(NamingConventionManager.KeyToPackConversion(key.ItemId)))
                {
                    icon = GameFlow.IconBankManager.GetItemIcon(NamingConventionManager.KeyToPackConversion(key.ItemId));
                    key = GameGlobals.ItemHandler.GetItemFromPrefabName(NamingConventionManager.KeyToPackConversion(key.ItemId));
                }
                else
                {
                    icon = GameFlow.IconBankManager.GetItemIcon(key.PrefabName);
                }

                _uiKeyInfosLabel.GetComponent<UIItemInspector>().SetItem(key);
                _uiKeyInfosLabel.Content.image = icon;
            }
            else
            {
                // Several keys are summarized as one set; PreProcessInspectorContent expands the
                // set into the key names on inspection.
                _uiKeyInfosLabel.Content.image = MasterKeyInspectIcon;
                _uiKeyInfosCount.SetDisplay(true);
                _uiKeyInfosCount.SetText(_requiredKey.Count.ToString());

                UIItemInspector itemInspector = _uiKeyInfosLabel.GetComponent<UIItemInspector>();
                itemInspector.ItemIcon = _uiKeyInfosLabel.Style.normal.background;
                itemInspector.DefaultName = "SET_OF_KEYS";
            }

            // Analytics event logged only when at least one key is missing.
            Omniture.LogOmniture("MQStats.trackPremiumQuestPopup");
        }
    }

    /// <summary>
    /// Returns the highest Difficulty among the valid levels of the quest's objectives, or 1 if
    /// none is valid or higher; e.g. levels of difficulty 4 and 7 give 7.
    /// </summary>
    private int GetLevelRecommended()
    {
        int maxDifficulty = 1;
        foreach (KeyValuePair<int, ObjectiveDescription> kvPair in _questInfos.Objectives)
        {
            WorldGraphDefines.LevelInfo levelInfos = GameFlow.WorldGraph.GetInfoLevel(kvPair.Value.LevelId);
            if (levelInfos.IsValid() && levelInfos.Difficulty > maxDifficulty)
            {
                maxDifficulty = levelInfos.Difficulty;
            }
        }

        return maxDifficulty;
    }
    /// <summary>
    /// Runs only for non-subscribed players. For each premium objective, it derives the key item
    /// name from the level name and keeps keys that exist, are not yet in the list and are not in
    /// the inventory.
    /// </summary>
    private void GetRequiredKeys()
    {
        if (GameFlow.Subscribe == false)
        {
            foreach (KeyValuePair<int, ObjectiveDescription> kvPair in _questInfos.Objectives)
            {
                if (UIQuestHelper.IsObjectivePremium(kvPair.Value))
                {
                    string keyName = NamingConventionManager.GetItemNameFrom(NamingConventionManager.NameFrom.Level, kvPair.Value.LevelName);
                    ItemDescription item = GameGlobals.ItemHandler.GetItemFromPrefabName(keyName);
                    // Several objectives in the same level map to one key, so Contains keeps each
                    // key once.
                    if (item != null && !_requiredKey.Contains(item))
                    {
                        bool inInventory = GameFlow.InventoryManager.IsItemInInventory(item.PrefabName);
                        if (!inInventory)
                        {
                            _requiredKey.Add(item);
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Opens the instant pass purchase menu for the missing keys, with this window's object as the
    /// opener, and logs two analytics events.
    /// </summary>
    public void BuyKeys()
    {
        GameFlow.HUDWindow.OpenInstantPassBuyMenu(_requiredKey, gameObject, "null");

        Omniture.LogOmniture("MQStats.trackPremiumQuestBuy");
        Omniture.LogOmniture("MQStats.linkPremiumQuest");
    }

    /// <summary>
    /// Tags the purchase menu's buttons with this quest's messages, then hands the menu the key
    /// list and a level picked from the keys.
    /// </summary>
    public void InstantPassBuyMenuOpened(UIInstantPassBuy uiInstantPassBuy)
    {
        UIInstantPassBuy instantPassBuy = GameFlow.HUDWindow.InstantPassBuy.Menu.GetComponent<UIInstantPassBuy>();
        GameFlow.HUDWindow.InstantPassBuy.Menu.transform.FindChild("BecomeMemberButton").GetComponent<UIButton>().MessageDataOnClick = "Locked Quest";
        GameFlow.HUDWindow.InstantPassBuy.Menu.transform.FindChild("BuyKeyButton").GetComponent<UIButton>().MessageDataOnClick = UIInstantPassBuy.BUY_KEY_FROM_QUEST;

        // Ends as the key level with the greatest Difficulty. Keys whose level is not found are
        // skipped, and the value stays null if no level is found.
        WorldGraphDefines.LevelInfo minLevel = null;
        foreach (ItemDescription key in _requiredKey)
        {
            string levelKeyName = NamingConventionManager.GetItemNameFrom(NamingConventionManager.NameFrom.Key, key.PrefabName);
            WorldGraphDefines.LevelInfo levelInfos = GameFlow.WorldGraph.GetInfoLevel(levelKeyName);
            if (levelInfos != null)
            {
                if (minLevel == null || levelInfos.Difficulty > minLevel.Difficulty)
                {
                    minLevel = levelInfos;
                }
            }
        }
        instantPassBuy.SetKey(_requiredKey, minLevel);
    }

    /// <summary>
    /// Builds the objective rows: catalog objectives first, then, for quests that can be completed,
    /// a turn-in line made of the localized prefix and the validator's name.
    /// </summary>
    protected virtual void SetObjectivesDescriptionList()
    {
        GameFlow.QuestManager.GetObjectiveDescription(_questInfos, out _objectives);

        if (_questInfos.CanBeSetAsCompleted())
        {
            QuestObjective turnInQuestObjective = new QuestObjective();
            turnInQuestObjective.Infos = ObjectiveDescription.GetTurnInObjective(_questInfos);
            string prefix = UIQuestDescription.GetTurnInQuestPrefix(_questInfos);
            turnInQuestObjective.QuestTrackerText = prefix + " " + _questInfos.ValidatorName;
            _objectives.Add(turnInQuestObjective);
        }

        // Rows are added in list order, because each row is placed below the previous row's
        // object.
        foreach (QuestObjective objective in _objectives)
        {
            AddNewObjective(objective);
        }
        _uiObjectivesContainer.UpdateChilds();
    }

    /// <summary>
    /// Instantiates one objective row, sizes it to its wrapped text, stacks it under the previous
    /// row and parents it to the objectives container.
    /// </summary>
    private void AddNewObjective(QuestObjective objective)
    {
        GameObject newObjectif = (GameObject)Instantiate(ObjectifPrefab);
        newObjectif.name = "Quest " + _questInfos.Id.ToString();
        UIContainer container = newObjectif.GetComponent<UIContainer>();
        UILabel text = newObjectif.transform.FindChild("Objective").GetComponent<UILabel>();
        UILabel checkBbox = newObjectif.transform.FindChild("CheckBox").GetComponent<UILabel>();

        // Height comes from measuring the text at the label's fixed width, so long objectives wrap
        // onto more lines.
        Rect bounds = UIUtilities.CalculateRect(objective.QuestTrackerText, text.Style, text.RenderWindow.WindowParams.width);
        text.RenderWindow.WindowParams.height = bounds.height;

        // Rows taller than 15 nudge the check box down 3 units to line up with multi-line text.
        if (text.RenderWindow.WindowParams.height > 15)
        {
            checkBbox.RenderWindow.WindowParams.y += 3;
        }

        int index = _objectives.IndexOf(objective);

        // Each row starts where the previous one ends; e.g. a first row of height 20 at y 35 puts
        // the second row at y 55.
        if (index > 0)
        {
            UIContainer containerPrev = _objectives[index - 1].Objective.GetComponent<UIContainer>();
            container.RenderWindow.WindowParams.y = containerPrev.RenderWindow.WindowParams.y + containerPrev.RenderWindow.WindowParams.height;
        }
        else
        {
            container.RenderWindow.WindowParams.y = OBJECTIVE_INITIAL_OFFSET;
        }

        container.RenderWindow.WindowParams.height = text.RenderWindow.WindowParams.height;

        _objectivesWindowHeight += container.RenderWindow.WindowParams.height;

        checkBbox.Content.image = CheckBox;
        text.Content.text = objective.QuestTrackerText;
        newObjectif.transform.parent = _uiObjectivesContainer.transform;
        objective.Objective = newObjectif;
        objective.Text = text;
        objective.CheckBox = checkBbox;

        objective.Text.Style.normal.textColor = ObjectifColor;
        // The box is checked only when the objective's status is completed and its description can
        // be set as completed.
        if(objective != null)
        {
            if (objective.Status != null)
            {
                if (objective.Status.Completed)
                {
                    if (objective.Infos.CanBeSetAsCompleted())
                    {
                        objective.CheckBox.Content.image = CheckBoxChecked;
                        objective.Text.Style.normal.textColor = ObjectifCompletedColor;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Hides the three fixed reward slots, fills the banana and reputation counts, then shows up to
    /// three reward items that have an icon.
    /// </summary>
    protected void SetCommonRewardItems()
    {
        _uiRewardItemPicture.ForEach(rewardItemPicture => rewardItemPicture.SetDisplay(false));
        _uiRewardQuantity.ForEach(rewardQuantity => rewardQuantity.SetDisplay(false));

        // A zero reward gives an empty label; e.g. 50 bananas show as 50x.
        string strBanana = (_questInfos.BananaReward != 0) ? _questInfos.BananaReward.ToString() + "x" : string.Empty;
        _uiBananaGainText.SetText(strBanana);
        string strReputation = (_questInfos.ReputationReward != 0) ? _questInfos.ReputationReward.ToString() + "x" : string.Empty;
        _uiReputationGainText.SetText(strReputation);

        int rewarded = 0;
        // Entries without an item, a prefab name or an icon are skipped without using a slot, so
        // the visible slots stay contiguous.
        foreach (KeyValuePair<ItemDescription, int> entry in _questInfos.RewardItems)
        {
            if (entry.Key != null && !string.IsNullOrEmpty(entry.Key.PrefabName) &&
                GameFlow.IconBankManager.GetItemIcon(entry.Key.PrefabName) != null)
            {
                _uiRewardItemPicture[rewarded].Content.image = GameFlow.IconBankManager.GetItemIcon(entry.Key.PrefabName);
                _uiRewardItemPicture[rewarded].GetComponent<UIItemInspector>().SetItem(entry.Key, GameFlow.IconBankManager.GetItemIcon(entry.Key.PrefabName));
                _uiRewardItemPicture[rewarded].SetDisplay(true);
                _uiRewardQuantity[rewarded].SetText(entry.Value.ToString());
                _uiRewardQuantity[rewarded].SetDisplay(entry.Value > 1);
                rewarded++;
                // Stops at three, since Init created only three slots.
                if (rewarded >= 3)
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Moves the banana and reputation block to fixed x positions for 0 to 3 reward items. Other
    /// counts keep the current position, and the children are refreshed in every case.
    /// </summary>
    private void AlignBananaReputationContainer(int rewardCount)
    {
        if (rewardCount == 0)
        {
            _uiBananaReputationContainer.SetPosition(-167, 0);
        }
        else if (rewardCount == 1)
        {
            _uiBananaReputationContainer.SetPosition(-12, 0);
        }
        else if (rewardCount == 2)
        {
            _uiBananaReputationContainer.SetPosition(56, 0);
        }
        else if (rewardCount == 3)
        {
            _uiBananaReputationContainer.SetPosition(125, 0);
        }

        _uiBananaReputationContainer.UpdateChilds();
        _uiBananaReputationContainer.UpdateDirectChildren();
    }

    /// <summary>
    /// Fills the five choose-reward slots in order; clicking a slot sends ChooseReward with the
    /// item id as text.
    /// </summary>
    protected void SetChooseReward()
    {
        _uiRewardSelectionIcon.ForEach(rewardSelectionIcon => rewardSelectionIcon.SetDisplay(false));
        _uiRewardSelectionQuantity.ForEach(rewardSelectionQuantity => rewardSelectionQuantity.SetDisplay(false));

        int localIndex = 0;
        foreach (KeyValuePair<ItemDescription, int> entry in _questInfos.RewardItemsToChoose)
        {
            if (!string.IsNullOrEmpty(entry.Key.PrefabName))
            {
                _uiRewardSelectionIcon[localIndex].Content.image = GameFlow.IconBankManager.GetItemIcon(entry.Key.PrefabName);
                _uiRewardSelectionIcon[localIndex].GetComponent<UIItemInspector>().SetItem(entry.Key, GameFlow.IconBankManager.GetItemIcon(entry.Key.PrefabName));
                _uiRewardSelectionIcon[localIndex].MessageOnClick = "ChooseReward";
                _uiRewardSelectionIcon[localIndex].MessageDataOnClick = entry.Key.ItemId.ToString();
                _uiRewardSelectionIcon[localIndex].SetDisplay(true);
                _uiRewardSelectionQuantity[localIndex].SetText(entry.Value.ToString());
                _uiRewardSelectionQuantity[localIndex].SetDisplay(entry.Value > 1);
            }
            // The slot index advances even when the prefab name is empty, leaving that slot
            // hidden.
            localIndex++;
        }

        // The title changes only when more than one choice entry exists, counting entries whose
        // slot stayed hidden.
        if (localIndex > 1)
        {
            _uiQuestRewardTitle.SetText("Choose Your Rewards:");
            _uiQuestRewardTitle.SetColor(Color.black);
        }

        // All four or-separators are hidden, whatever the number of choices.
        _uiOr01.SetDisplay(false);
        _uiOr02.SetDisplay(false);
        _uiOr03.SetDisplay(false);
        _uiOr04.SetDisplay(false);
    }

    /// <summary>
    /// Notifies the opener and its children; a receiver for OnMenuClose is not required.
    /// </summary>
    public virtual void CloseMenu()
    {
        if (_openedByObj != null)
        {
            _openedByObj.BroadcastMessage("OnMenuClose", null, SendMessageOptions.DontRequireReceiver);
        }
    }

    private void RemoveDelegateListener()
    {
    }

    void OnDisable()
    {
        RemoveDelegateListener();
    }

    /// <summary>
    /// Fills placeholders in inspector text for two widgets: the key label when several keys are
    /// required, and the level requirement label.
    /// </summary>
    public void PreProcessInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
    {
        if (inspectorInfos.InspectedObject == _uiKeyInfosLabel.gameObject && _requiredKey.Count > 1)
        {
            inspectorInfos.Description = _keyRequiredInspectDescription;
            // The translated set name has each 1 replaced by the key count; e.g. with 3 keys, a
            // name containing 1 ends up containing 3.
            inspectorInfos.InspectedName = _setOfKeys.Replace("1", _requiredKey.Count.ToString());

            //Get <KEY_REQUIRED_LIST>
            string strbegin = "<KEY_REQUIRED_LIST>";
            string strEnd = "</KEY_REQUIRED_LIST>";
            // The span from the start tag to the end of the end tag is found in the translated
            // description. It is then replaced with one locked name per key, each followed by a
            // line break.
            int begin = inspectorInfos.Description.IndexOf(strbegin);
            int end = inspectorInfos.Description.IndexOf(strEnd);
            // The length covers both tags; e.g. begin 10, end 40 and the 20-character end tag give
            // a 50-character span.
            string keyRequiredList = inspectorInfos.Description.Substring(begin, end - begin + strEnd.Length);
            string keyNames = string.Empty;
            if (_requiredKey.Count > 0)
            {
                for (int i = 0; i < _requiredKey.Count; i++)
                {
                    keyNames += "<lock>" + _requiredKey[i].ItemName + "</lock><br>";
                }
            }
            inspectorInfos.Description = inspectorInfos.Description.Replace(keyRequiredList, keyNames);
            inspectorInfos.InspectedIcon = MasterKeyInspectIcon;
        }

        // Uses the same range computation as the level label, so the tooltip and the label agree.
        if (inspectorInfos.InspectedObject == _uiLevelRequirement.gameObject)
        {
            int levelRecommended = GetLevelRecommended();
            int lowLevel = Mathf.Max(levelRecommended - EASY_QUEST_DIFFERENTIAL, 1);
            int highLevel = Mathf.Min(levelRecommended + HARD_QUEST_DIFFERENTIAL, 65);
            inspectorInfos.Description = inspectorInfos.Description.Replace("<LOWLEVEL>", lowLevel.ToString());
            inspectorInfos.Description = inspectorInfos.Description.Replace("<HIGHLEVEL>", highLevel.ToString());
        }
    }

    /// <summary>
    /// Required by IInspectable; this window makes no changes at this stage or the post-processing
    /// stage.
    /// </summary>
    public void UpdateInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
    {
    }

    public void PostProcessInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
    {
    }
}
