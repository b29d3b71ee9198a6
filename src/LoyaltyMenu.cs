using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loyalty Menu
/// </summary>
public class LoyaltyMenu : MonoBehaviour
{
    /// <summary>
    /// Object class containing Loyalty Menu info
    /// </summary>
    public class LoyaltyMenuInfo
    {
        /// <summary>
        /// A LoyaltyLootDetail is a LootId and a boolean to know if the ID is an itemId (or ItemDescription Id)
        /// </summary>
        public List<LoyaltyLootDetail> LoyaltyLootDetailList;
        /// <summary>
        /// Background asset name; Will be replaced by the default one if not found
        /// </summary>
        public string BackgroundPrefabName;
        /// <summary>
        /// Constructor, Loyalty Menu Info
        /// </summary>
        /// <param name="backgroundPrefabName"></param>
        public LoyaltyMenuInfo(string backgroundPrefabName)
        {
            LoyaltyLootDetailList = new List<LoyaltyLootDetail>();
            BackgroundPrefabName = backgroundPrefabName;
        }
        /// <summary>
        /// ToString
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            string loyaltyLootDetailsString = string.Empty;
            foreach(LoyaltyLootDetail loyaltyLootDetail in LoyaltyLootDetailList)
            {
                loyaltyLootDetailsString += loyaltyLootDetail.ToString() + " | ";
            }
            return string.Format(
                    "BackgroundPrefabName: {0}, LoyaltyLootDetailList: {1}",
                    BackgroundPrefabName,
                    loyaltyLootDetailsString
                    );
        }
    }
    /// <summary>
    /// A LoyaltyLootDetail is a LootId and a boolean to know if the ID is an itemId (or ItemDescription Id)
    /// </summary>
    public class LoyaltyLootDetail
    {
        public int ID;
        public bool IsItem;
        /// <summary>
        /// Constructor, Loyalty Loot Detail
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="isItem"></param>
        public LoyaltyLootDetail(int ID, bool isItem)
        {
            this.ID = ID;
            IsItem = isItem;
        }
        /// <summary>
        /// ToString
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            return string.Format("ID: {0}, IsItem: {1}", ID.ToString(), IsItem.ToString());
        }
    }
    /// <summary>
    /// Background texture prefabs to set when connecting
    /// Set index is related to the index of the different Tribes
    /// </summary>
    public List<string> BackgroundPrefabName = new List<string>();
    /// <summary>
    /// Day info list
    /// </summary>
    public List<LoyaltyDayInfo> DayInfoList = new List<LoyaltyDayInfo>();
    /// <summary>
    /// Framework UILabel
    /// </summary>
    private UILabel _backgroundLabel;
    /// <summary>
    /// Framework UILabel
    /// </summary>
    private UILabel _descriptionLabel;
    /// <summary>
    /// Framework UILabel
    /// </summary>
    private UILabel _itemLootedGlowLabel;
    /// <summary>
    /// To know if the background has been downloaded
    /// </summary>
    private bool _backgroundLoaded;
    /// <summary>
    /// To know if the script has been initialized
    /// </summary>
    private bool _init;
    /// <summary>
    /// Loyalty Menu info
    /// </summary>
    private LoyaltyMenuInfo _loyaltyMenuInfo;
    /// <summary>
    /// Localized loyalty menu strings
    /// </summary>
    private string Loyalty_Come_Again = "Loyalty_Come_Again";
    /// <summary>
    /// These fields start as localization keys and are overwritten in place by their localized text
    /// in Init, so Init must run before any is displayed.
    /// </summary>
    private string Loyalty_Come_Tomorrow = "Loyalty_Come_Tomorrow";
    private string Loyalty_Day = "Loyalty_Day";
    private string Loyalty_Today = "Loyalty_Today";
    private string Loyalty_Tomorrow = "Loyalty_Tomorrow";
    private string Loyalty_Yesterday = "Loyalty_Yesterday";
    /// <summary>
    /// Init labels and localized strings
    /// </summary>
    private void Init()
    {
        if(!_init)
        {
            // Unlike the day entries, these children are required; a missing one throws here.
            _backgroundLabel = transform.FindChild("Background").GetComponent<UILabel>();
            _descriptionLabel = transform.FindChild("Description").GetComponent<UILabel>();
            _itemLootedGlowLabel = transform.FindChild("ItemLootedGlow").GetComponent<UILabel>();

            // Each key is passed in and the same field receives the translation, so this block
            // must run only once.
            GameGlobals.LocalizationHandler.GetUIText(Loyalty_Come_Again, out Loyalty_Come_Again);
            GameGlobals.LocalizationHandler.GetUIText(Loyalty_Come_Tomorrow, out Loyalty_Come_Tomorrow);
            GameGlobals.LocalizationHandler.GetUIText(Loyalty_Day, out Loyalty_Day);
            GameGlobals.LocalizationHandler.GetUIText(Loyalty_Today, out Loyalty_Today);
            GameGlobals.LocalizationHandler.GetUIText(Loyalty_Tomorrow, out Loyalty_Tomorrow);
            GameGlobals.LocalizationHandler.GetUIText(Loyalty_Yesterday, out Loyalty_Yesterday);
            _init = true;
        }
    }
    /// <summary>
    /// Set background
    /// </summary>
    private void SetBackground()
    {
        Init();
        // Index 2 is the fallback when neither the server-provided name nor the tribe entry
        // resolves to a known asset; the list must hold at least three entries.
        string prefabName = BackgroundPrefabName[2]; // Default one
        AssetInfo assetInfo = null;
        // The server-provided background wins only if it names an asset present in the level's
        // prefab library.
        if(_loyaltyMenuInfo != null && !string.IsNullOrEmpty(_loyaltyMenuInfo.BackgroundPrefabName) && GameFlow.SceneData.LevelData.PrefabLibs.AssetObjects.TryGetValue(_loyaltyMenuInfo.BackgroundPrefabName, out assetInfo))
        {
            prefabName = _loyaltyMenuInfo.BackgroundPrefabName;
        }
        else
        {
            // Falls back to the BeachParty tribe when the world graph or level info is
            // unavailable; the tribe enum value is used directly as an index into
            // BackgroundPrefabName.
            A2m.Server.TribeType tribeType = A2m.Server.TribeType.BeachParty;
            if(GameFlow.WorldGraph != null)
            {
                WorldGraphDefines.LevelInfo levelInfo = GameFlow.WorldGraph.GetInfoLevel(GameFlow.LevelName);
                if(levelInfo != null)
                {
                    tribeType = levelInfo.Tribe;
                }
            }
            assetInfo = null;
            if(BackgroundPrefabName.Count > (int)tribeType && !string.IsNullOrEmpty(BackgroundPrefabName[(int)tribeType]) && GameFlow.SceneData.LevelData.PrefabLibs.AssetObjects.TryGetValue(BackgroundPrefabName[(int)tribeType], out assetInfo))
            {
                prefabName = BackgroundPrefabName[(int)tribeType];
            }
        }
        // Prepare download
        GameFlow.HUDWindow.OpenLoadingTimer(true);
        GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(
            new AssetBundleDownloadManager.OnPrefabReadyToInstantiateDelegate(OnBackgroundLoaded),
            null,
            prefabName,
            false
        );
    }
    /// <summary>
    /// Callback function - Background loaded
    /// </summary>
    /// <param name="prefabName"></param>
    /// <param name="data"></param>
    private void OnBackgroundLoaded(string prefabName, object data)
    {
        Init();
        AssetBundleDownload prefab;
        if(GameFlow.SceneData.AssetBundleObjects.TryGetValue(prefabName, out prefab))
        {
            // The downloaded prefab is only used as a texture source: its UILabel's background is
            // copied onto this menu's background.
            GameObject prefabGameObject = (GameObject)prefab.GetMainAsset();
            _backgroundLabel.ChangeNormalBackground(prefabGameObject.GetComponent<UILabel>().GetNormalBackground());
        }
        else
        {
            // A failed download closes the menu, yet InitInfo still runs below.
            GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.LoyaltyMenu);
        }
        GameFlow.HUDWindow.OpenLoadingTimer(false);
        // The flag lets InitInfo run once the background is ready; whichever of SetInfo or this
        // callback comes second fills in the days.
        _backgroundLoaded = true;
        InitInfo();
    }
    /// <summary>
    /// Set info in this menu
    /// </summary>
    /// <param name="loyaltyMenuInfo"></param>
    public void SetInfo(LoyaltyMenuInfo loyaltyMenuInfo)
    {
        // InitInfo here only proceeds if the background finished before this call; otherwise
        // OnBackgroundLoaded repeats it.
        _loyaltyMenuInfo = loyaltyMenuInfo;
        SetBackground();
        InitInfo();
    }
    /// <summary>
    /// The menu is opened with its info as data (BaseChestController), which the HUD leaves on its container
    /// </summary>
    /// <param name="menuName"></param>
    public void OpenMenu(string menuName)
    {
        SetInfo(GetComponent<UIContainer>().Data as LoyaltyMenuInfo);
    }
    /// <summary>
    /// Init position of menu elements
    /// </summary>
    private void InitInfo()
    {
        if(_backgroundLoaded && _loyaltyMenuInfo != null)
        {
            // Cleared at once so the layout runs once per background load; repeating it would
            // shift the glow again, since its position is added to, not set.
            _backgroundLoaded = false;
            Init();
            // Find current index
            int itemIndex = 0;
            // Today is the last entry that is an item; with none, index 0 counts as today. E.g.
            // [item, item, loot] gives index 1.
            for(int i = _loyaltyMenuInfo.LoyaltyLootDetailList.Count - 1; i >= 0; i--)
            {
                if(_loyaltyMenuInfo.LoyaltyLootDetailList[i].IsItem)
                {
                    itemIndex = i;
                    break;
                }
            }
            // Check index
            for(int i = 0; i < DayInfoList.Count; i++)
            {
                // Days beyond the server's list are left untouched.
                if(_loyaltyMenuInfo.LoyaltyLootDetailList.Count > i)
                {
                    // Non-item entries are named from loot info; an item id with no match leaves
                    // an empty name.
                    A2m.Server.ItemDescription itemDescription = (_loyaltyMenuInfo.LoyaltyLootDetailList[i].IsItem) ? GameGlobals.ItemHandler.GetItemFromId(_loyaltyMenuInfo.LoyaltyLootDetailList[i].ID) : null;
                    string loyaltyString = string.Empty;
                    if(itemDescription != null)
                    {
                        loyaltyString = itemDescription.ItemName;
                    }
                    else if(!_loyaltyMenuInfo.LoyaltyLootDetailList[i].IsItem)
                    {
                        LootsInfoXML.LootsInfoInfo lootInfo = GameFlow.LootsInfoXML.GetLootsInfoInfo(_loyaltyMenuInfo.LoyaltyLootDetailList[i].ID);
                        if(lootInfo != null)
                        {
                            loyaltyString = GameGlobals.LocalizationHandler.GetLocalizationTextById(lootInfo.DisplayNameID);
                        }
                    }
                    bool currentLootedItem = (i == itemIndex);
                    DayInfoList[i].SetInfo(itemDescription, loyaltyString, GetTimeDisplay(i, itemIndex), currentLootedItem);
                    if(currentLootedItem && _itemLootedGlowLabel != null)
                    {
                        _itemLootedGlowLabel.SetDisplay(true);
                        Vector2 itemPosition = DayInfoList[i].GetItemCenterPosition();
                        itemPosition.x = itemPosition.x - _itemLootedGlowLabel.GetScale().x / 2f;
                        itemPosition.y = itemPosition.y - _itemLootedGlowLabel.GetScale().y / 2f;
                        // The glow is moved by an offset relative to its current position, so it
                        // ends centered on today's item only if it starts from its layout origin.
                        _itemLootedGlowLabel.SetPosition(_itemLootedGlowLabel.GetPosition() + itemPosition);
                    }
                }
            }
            // Description
            if(_descriptionLabel != null)
            {
                // When today is the last day of the calendar the text says "come again" instead of
                // "come tomorrow".
                _descriptionLabel.SetText((itemIndex + 1 >= DayInfoList.Count) ? Loyalty_Come_Again : Loyalty_Come_Tomorrow);
            }
        }
    }
    /// <summary>
    /// Get time display
    /// </summary>
    /// <param name="itemIndex"></param>
    /// <param name="lastlootedItemIndex"></param>
    /// <returns>string</returns>
    private string GetTimeDisplay(int itemIndex, int lastlootedItemIndex)
    {
        string time = string.Empty;
        if(itemIndex == lastlootedItemIndex)
        {
            time = Loyalty_Today;
        }
        else if(itemIndex == lastlootedItemIndex - 1)
        {
            time = Loyalty_Yesterday;
        }
        else if(itemIndex == lastlootedItemIndex + 1)
        {
            time = Loyalty_Tomorrow;
        }
        else
        {
            // Other days use a 1-based number: index 4 shows "Day 5".
            time = string.Format("{0} {1}", Loyalty_Day, (itemIndex + 1));
        }
        return time;
    }
}
