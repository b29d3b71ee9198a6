/*
 * Runs the buying half of an NPC trade window: it shows a vendor's regular, special and backstore
 * items in paged grids, previews clicked items on a paper-doll avatar or pet, collects chosen
 * items in a paged shopping cart and sends the purchase once the player confirms. UpdateVendorList
 * fills per-list arrays indexed by ItemListType, and DrawVendorItems renders the current page of
 * each list. Equip toggles previews through EquipItem, while Proceed, ToCart and OnDropObject
 * append to the cart, after which SetPrice and DrawShoppingCartItems refresh the totals and cart
 * slots. BuyAll picks a confirmation message and stores in _confirmationWindowType what accepting
 * it should do; OnConfirmation acts on that, calls BuyItems and sets _quitTrading, which a later
 * Update turns into closing the menu. Init must run before any drawing because it binds the slot
 * widgets and creates the lists, and the events Start subscribes to are dropped by
 * RemoveDelegateListener on disable or quit.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using A2m.Server;
using LitJson;

/// <summary>
/// Acts as a tutorial element so tutorial steps can open it on a given vendor
/// (TutorialEntrySetting), and as an inspectable so item tooltips in this window get price and lock
/// text added (PostProcessInspectorContent).
/// </summary>
public class UITrade2NPCOld : TutorialElement, IInspectable
{
    /// <summary>
    /// What accepting a Vendor or VendorIndication confirmation does in OnConfirmation; BuyAll and
    /// Gift set it just before opening the window, so it must match the message currently shown.
    /// </summary>
    private enum ConfirmationWindowType
    {
        SuccessfulBuy,
        QuitTrading,
        DoNothing,
        ValidateAgain
    }

    /// <summary>
    /// Index into every per-list array (_listItems, _currentPage, _displayedPerPage,
    /// _pageCountLabel, the next/previous buttons); ItemListTypeCount is only the array size.
    /// UpdateVendorList writes to the same slots with the raw numbers 0, 1 and 3.
    /// </summary>
    private enum ItemListType
    {
        VendorItems,
        SpecialItems,
        ShoppingItems,
        BackstoreItem,
        ItemListTypeCount
    }

    /// <summary>
    /// Index into BackgroundItemBananas and BackgroundItemZenveLin, so each of those arrays needs
    /// at least ten textures, up to NonMemberDisabled (9).
    /// </summary>
    private enum BackgroundItemTexture
    {
        Normal,
        GreyUnique,
        Special,
        SpecialGreyUnique,
        GiftNotAvailable,
        NotAvailable,
        MemberGiftNotAvailable,
        NonMemberGiftNotAvailable,
        MemberDisabled,
        NonMemberDisabled,
    }

    /// <summary>
    /// Index into ItemMouseOverAndClick for vendor slots; SwitchBackstore also uses the premium
    /// values (2 and 3) to index IdolBackgrounds.
    /// </summary>
    private enum ItemMouseOverAndClickTexture
    {
        NormalMouseClick,
        NormalMouseOver,
        PremiumMouseClick,
        PremiumMouseOver,
    }

    /// <summary>
    /// Degrees per second per unit of drag in MouseRotationX; a drag of 10 over a 0.02 s frame
    /// turns the model 10 * 30 * 0.02 = 6 degrees.
    /// </summary>
    private const float DRAG_ROTATION_SPEED = 30f;

    public GameObject CancelButton;
    public GameObject VendorItemScrollView;
    public GameObject VendorItemPrefab;
    /// <summary>
    /// SwitchBackstore uses entry 0 for the normal store and entry 2 for the backstore, while
    /// GetBackgroundTexture returns entry 1 when a vendor is loaded.
    /// </summary>
    public Texture2D[] BackgroundVendor;
    /// <summary>
    /// Slot backgrounds for banana-priced items, picked by BackgroundItemTexture value in
    /// DrawVendorItems; BackgroundItemZenveLin plays the same role for ZenveLin-priced items.
    /// </summary>
    public Texture2D[] BackgroundItemBananas;
    public Texture2D[] BackgroundItemZenveLin;
    /// <summary>
    /// Entries 0 and 1 are the idol lock backgrounds set in UpdateVendorList (locked or reached);
    /// entries 2 to 5 are the backstore button's click and hover textures swapped by
    /// SwitchBackstore.
    /// </summary>
    public Texture2D[] IdolBackgrounds;
    public Texture2D[] ItemMouseOverAndClick;
    /// <summary>
    /// Tutorial message keys turned into localized lines for the companion dialog that CloseMenu
    /// opens after a player's first NC pet purchase.
    /// </summary>
    public List<string> NcPetTutorialSteps = new List<string>();
    public UIContainer PetAvailability;
    /// <summary>
    /// When set in the inspector, Start jumps straight to the sell view instead of the buy grid.
    /// </summary>
    public bool OpenSellShopDirectly = false;

    /// <summary>
    /// Zero-based page shown for each ItemListType; ChangePage wraps it around, and Proceed, ToCart
    /// and Remove move the cart page as items come and go.
    /// </summary>
    protected int[] _currentPage = new int[(int)ItemListType.ItemListTypeCount];
    protected UIMenu _uiMenu;
    protected UILabel _vendorIcon;
    protected UILabel _backGroundShopping;
    /// <summary>
    /// Only the regular vendor list gets a page-count label (if a "PageCountLabel" child exists);
    /// Init sets the other entries to null, and DrawVendorItems skips null labels.
    /// </summary>
    protected UILabel[] _pageCountLabel = new UILabel[(int)ItemListType.ItemListTypeCount];
    /// <summary>
    /// Item id equipped on the paper doll when it is first set up; subclasses can set it before
    /// InitPaperDoll runs.
    /// </summary>
    protected int _addPaperDollItemId = 0;
    /// <summary>
    /// Text of the next confirmation or message window; BuyAll, Gift and GetInteractionResult fill
    /// it, and OpenMenuLoadedConfirmation reads it back once the menu has loaded.
    /// </summary>
    private string _serverResponse = string.Empty;
    private UILabel _vendorName;
    private GameObject _paperMonkey;
    private GameObject _paperPet;
    private bool _paperDollInit;
    /// <summary>
    /// Working copy of the player's look that previews change; the player's real equipment is read
    /// from CharacterInfos again when a preview is undone, so this copy can be changed freely.
    /// </summary>
    private CharacterLightData _character;

    /// <summary>
    /// Each of these fields starts as a localization key and is overwritten with the localized text
    /// by Localization.
    /// </summary>
    private string _msgQuitItemSelected = "V_ITEMSELECTEDQUIT";
    private string _msgQuitItemSC = "V_CONFIRMQUITSHOPCART";
    private string _msgConfirmBuy = "V_CONFIRMBUY";
    private string _msgConfirmBuyFree = "V_CONFIRMBUYFREE";
    private string _msgConfirmBuy1Item = "V_CONFIRMBUY1ITEM";
    private string _msgConfirmBuyFree1Item = "V_CONFIRMBUYFREE1ITEM";
    private string _msgBananaError = "v_BANANAERROR";
    private string _msgNcError = "v_NCERROR";
    private string _msgLowLevel = "v_LOWLEVEL";
    private string _msgSpaceError = "v_SPACEERROR";
    private string _msgTechError = "v_TECHERROR";
    private string _msgGiftBananaError = "v_GIFTBANANAERROR";
    private string _msgGiftNCError = "v_GIFTNCERROR";
    private string _confirmBuyZenveLin = "CONFIRMBUYZENVELIN";
    private string _alreadyHaveUnique = "AlreadyHaveUnique";
    private string _alreadyHaveUniqueCart = "AlreadyHaveUniqueInCart";
    private string _pageCount = "PageCount";

    /// <summary>
    /// Id of the pet shown on the paper doll, or -1 when no pet is previewed; OnCustomizationDone
    /// hides the avatar whenever it isn't -1.
    /// </summary>
    private int _currentPetId = -1;
    /// <summary>
    /// Camera field of view and model or background positions for the avatar view (_zoomOutFOV,
    /// _zoomOutY, _backGroundPosZ) and the pet view (the _pet values); PetReadyCB applies the pet
    /// set and CloseMenu restores the field of view and background depth.
    /// </summary>
    private float _zoomOutFOV = 33f;
    private float _zoomOutY = 9999.24f;
    private float _backGroundPosZ = -1f;
    private float _petZoomFOV = 17f;
    private float _petZoomY = 9999.7f;
    private float _petZoomZ = -2.5f;
    private float _petBackGroundPosZ = -6f;
    private float _petInitialRotation = 290f;
   
    /// <summary>
    /// One item list per ItemListType; Init creates them empty, UpdateVendorList fills the vendor,
    /// special and backstore lists, and the cart list holds one entry per unit to buy, so repeats
    /// are allowed.
    /// </summary>
    private List<ItemDescription>[] _listItems = new List<ItemDescription>[(int)ItemListType.ItemListTypeCount];
    /// <summary>
    /// Ids currently previewed, as strings so they can be compared directly with button
    /// MessageDataOnClick values; a superpack is stored under the pack id rather than its parts.
    /// </summary>
    private List<string> _listIdSelected = new List<string>();
    /// <summary>
    /// Previewed clothing item id mapped to the superpack id it came from, or -1 when it was picked
    /// alone; EquipItem uses it to undo a whole pack at once.
    /// </summary>
    private Dictionary<int, int> _listItemSelected = new Dictionary<int, int>();
    /// <summary>
    /// Slots per page for each list; the vendor entry can be set by UpdateVendorList before Init,
    /// which only falls back to 6 when it is still 0.
    /// </summary>
    private int[] _displayedPerPage = new int[(int)ItemListType.ItemListTypeCount];

    /// <summary>
    /// Guards Localization, because after one pass the fields hold localized text instead of keys
    /// and a second lookup would use that text as a key.
    /// </summary>
    private bool _localized = false;

    private UILabel _bananaCash;
    private UIButton _buyAllButton;
    private UIButton _toCartButton;

    /// <summary>
    /// Preview icon that DrawVendorItems made flash for OpenAtSpecificPage; StopFlasingButton stops
    /// it when the page changes.
    /// </summary>
    private UILabel _flashingLabel = null;
    
    /// <summary>
    /// Vendor slots are the first entries of _backStoreItem (set in Init and ResetItems), so the
    /// regular grid and the backstore grid share widgets and the vendor per-page count must not
    /// exceed the 9 backstore slots.
    /// </summary>
    private UIVendorItem[] _vendorItem;
    private UIVendorItem[] _specialItem;
    private UIVendorItem[] _backStoreItem;
    private UIContainer[] _shoppingItem;

    private Vendor _currentVendor;

    private UILabel _totalLabel;
    private UILabel _totalZenveLinLabel;
    private UIContainer _shoppingCartContainer;
    private UILabel _monkeyLabel;
    private UILabel _monkeyBackground;
    private bool _init = false;
    private UIContainer _mainContainer;
    private UIButton[] _nextButton;
    private UIButton[] _prevButton;

    private UILabel _background;
    private UIButton _backstoreButton;
    private UILabel _idolCounter;
    private UILabel _lockLabel;
    private UILabel _zenveLinLabel;
    private UILabel _specialTitle;
    /// <summary>
    /// Time at which Update shows both cart totals again; -1 means nothing is pending.
    /// </summary>
    private float _displayPriceTime = -1;

    private UIButton _bigBuyMoreCoconutButton;
    private UIButton _becomeMember;
    /// <summary>
    /// Starts as DoNothing, so a confirmation answered before BuyAll or Gift has set it does
    /// nothing.
    /// </summary>
    private ConfirmationWindowType _confirmationWindowType = ConfirmationWindowType.DoNothing;
    /// <summary>
    /// Resting y of the banana and NC total labels, saved in Init so the bounce in Update can put
    /// them back exactly.
    /// </summary>
    private float _totalLabelPosY;
    private float _totalNCLabelPosY;
    /// <summary>
    /// Frame counter for the banana total bounce: 0 is idle, 1 to 7 moves the label up, -8 to -2
    /// moves it down again; _bounceNCAnimIndex does the same for the NC total.
    /// </summary>
    private int _bounceAnimIndex;
    private int _bounceNCAnimIndex;
    private bool _inBackstore = false;
    /// <summary>
    /// Makes SetPrice send the shopping background transition only the first time a nonzero total
    /// appears.
    /// </summary>
    private bool _priceDisplayed = false;
    /// <summary>
    /// Set by OnConfirmation and handled in Update, so the menu closes outside the confirmation
    /// callback.
    /// </summary>
    private bool _quitTrading = false;
    /// <summary>
    /// Set when the player accepts the low-level warning so the BuyAll call that follows skips that
    /// question; a successful BuyAll clears it.
    /// </summary>
    private bool _lowLevelQuestionAccepted = false;
    /// <summary>
    /// True at a pet vendor for a player without a subscription; ToCart and Proceed then only let
    /// through the item kinds they list.
    /// </summary>
    private bool _lockedStore = false;

    /// <summary>
    /// Status of the vendor NPC, passed to UpdateVendorList; Pets marks a pet vendor and also
    /// indexes the NPC icon array.
    /// </summary>
    private NPCController.NPCStatus _vendorStatus;
    /// <summary>
    /// GoId of the vendor a tutorial asked for; OnVendorDataList ignores vendor data for any other
    /// object.
    /// </summary>
    private string _vendorRequestedId;
    /// <summary>
    /// Count of NC pets the player had at Start, compared in CloseMenu with
    /// _numberOfNcPetsAfterPurchase, which counts the NC pet entries bought here, to decide whether
    /// to open the companion tutorial.
    /// </summary>
    private int _numberOfNcPetsBeforePurchase = 0;
    private int _numberOfNcPetsAfterPurchase = 0;

    #region InspectableObject Interface
    void IInspectable.PreProcessInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
    {
    }

    void IInspectable.UpdateInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
    {
    }

    /// <summary>
    /// Adds shop context to the tooltip being built: cart icons get their price with a currency
    /// icon, the idol locker gets the backstore status, and unique preview icons get a styled note
    /// when the item is owned or already in the cart.
    /// </summary>
    void IInspectable.PostProcessInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
    {
        if (inspectorInfos.InspectedObject.name.Contains("ItemIconButton")
            && inspectorInfos.ItemDescription != null)
        {
            string currency = string.Empty;
            // Currency index 0 is bananas and 1 is ZenveLin, matching the order of
            // GameFlow.HUDWindow.Currency; the bounds check skips the icon when that list is too
            // short.
            int currencyIndex = 0;
            if (inspectorInfos.ItemDescription.Currency == CurrencyType.ZENVELIN)
            {
                currencyIndex = 1;
            }
            if (currencyIndex < GameFlow.HUDWindow.Currency.Count && currencyIndex >= 0)
            {
                // The inspector returns the index of the icon it just added; it is raised by one
                // before being turned into an icon tag, e.g. a returned 0 becomes "<icon index =
                // 01 ...>".
                var itemTokenIndex = GameFlow.HUDWindow.Inspector.AddIconToDescription(GameFlow.HUDWindow.Currency[currencyIndex]);
                ++itemTokenIndex;
                currency = GetIconString(itemTokenIndex);
            }
            inspectorInfos.Description = "Price : " + inspectorInfos.ItemDescription.GetPrice() +" "+ currency + "<line>" + inspectorInfos.Description;
        }
        else if (inspectorInfos.InspectedObject.name.Contains("IdolLocker"))
        {
            // Example: with 5 idols needed and 2 collected the text reads "Still need to collect 3
            // idol to access backstore"; once collected reaches 5 the backstore is reported open.
            if (_currentVendor.CollectedIdol >= _currentVendor.NbIdolToAccessBackstore)
            {
                inspectorInfos.Description = "Backstore is now open";
            }
            else
            {
                inspectorInfos.Description = "Still need to collect " + (_currentVendor.NbIdolToAccessBackstore - _currentVendor.CollectedIdol).ToString() + " idol to access backstore";
            }
        }
        else if (inspectorInfos.InspectedObject.name.Contains("PreviewIcon")
            && inspectorInfos.ItemDescription != null
            && inspectorInfos.ItemDescription.UniqueInInventory == true) //already has 1 copy of this item in inventory
        {
            // The owned check comes first, so an item both owned and in the cart shows only the
            // "already have" note.
            if(GameGlobals.CharacterInfos.HasItem(inspectorInfos.ItemDescription))
            {
                inspectorInfos.Description = inspectorInfos.Description + "<br><br><lock>" + _alreadyHaveUnique + "</lock>";
                // The <lock> tags are placeholders; both replacements swap them for the text
                // processor's lock style tokens so the note renders in that style.
                inspectorInfos.Description = inspectorInfos.Description.Replace("<lock>", GameFlow.TextProcessor.GetTextStyle("<lock>").GetStartTokens());
                inspectorInfos.Description = inspectorInfos.Description.Replace("</lock>", GameFlow.TextProcessor.GetTextStyle("<lock>").GetEndTokens());
            }
            else if(IsItemInCart(inspectorInfos.ItemDescription.ItemId))
            {
                inspectorInfos.Description = inspectorInfos.Description + "<br><br><lock>" + _alreadyHaveUniqueCart + "</lock>";
                inspectorInfos.Description = inspectorInfos.Description.Replace("<lock>", GameFlow.TextProcessor.GetTextStyle("<lock>").GetStartTokens());
                inspectorInfos.Description = inspectorInfos.Description.Replace("</lock>", GameFlow.TextProcessor.GetTextStyle("<lock>").GetEndTokens());
            }
        }
    }
    #endregion InspectableObject Interface

    /// <summary>
    /// Protected accessors so subclasses can read a list or its page size by raw ItemListType
    /// number.
    /// </summary>
    protected List<ItemDescription> GetItemList(int index)
    {
        return _listItems[index];
    }

    protected int GetDisplayedPerpage(int index)
    {
        return _displayedPerPage[index];
    }

    /// <summary>
    /// Runs once when the component starts: binds the menu, subscribes to cash, ZenveLin and
    /// subscription events, asks for a fresh NC balance, logs the shop visit, runs Init and records
    /// the player's NC pet count before any purchase.
    /// </summary>
    protected virtual void Start()
    {
        _uiMenu = GameFlow.HUDWindow.Trade2NPC;
        GameGlobals.CharacterHandler.OnUpdateCash += OnUpdateCash;
        ExternalInterface.OnZenveLinPurchase += OnZenveLinPurchase;
        GameFlow.SubscribeStatusUpdated += SubscribeStatusUpdated;
        GameGlobals.CharacterHandler.RefreshNcBalance();

        // In the newbie zone the sell tab button is disabled so only buying is possible.
        if (GameFlow.HUDWindow.PlayerInNewbZone)
        {
            var sellButton = transform.FindChild("3_SellButton").GetComponent<UIButton>();
            if (sellButton != null)
            {
                sellButton.SetEnableUI(false);
            }
        }

        // If no vendor has been set yet, the visit is logged with the vendor name "None".
        Omniture.LogOmniture("MQStats.shopVisit2",
            GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.Game],
            GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.GameType],
            GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.World],
            GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.Zone],
            GameFlow.InfoLevel.Tribe.ToString(),
            GameFlow.DisplayLevelName.Replace(" ", string.Empty),
            (_currentVendor == null || string.IsNullOrEmpty(_currentVendor.Name)) ? "None" : _currentVendor.Name);

        Init();

        // Baseline for CloseMenu: the companion tutorial opens only if this is 0 and at least one
        // NC pet was bought.
        _numberOfNcPetsBeforePurchase = GameFlow.InventoryManager.GetNumberOfNCPetsOnPlayer();
        if (Debug.isDebugBuild)
        {
            Debug.Log("Start() ---> _numberOfNcPetsBeforePurchase : " + _numberOfNcPetsBeforePurchase);
        }

		// Switches this part to the sell view and tells the sibling sell part to start there as
		// well.
		if(OpenSellShopDirectly)
		{
			SwitchSell();
			transform.parent.FindChild("PlayerSellpart").GetComponent<UISell2NPC>().SwitchToSellFromStart();
		}
    }

    /// <summary>
    /// Per-frame work: retries the paper doll set-up until it succeeds, steps the total label
    /// bounces, shows delayed totals and carries out a pending quit.
    /// </summary>
    protected virtual void Update()
    {
        // InitPaperDoll only marks itself done when the paper-doll camera and avatar exist, so
        // this retries every frame until they do.
        if (!_paperDollInit)
        {
            InitPaperDoll(_addPaperDollItemId);
        }
        // Trace from BuyAll (y = base - 7, index 1): six frames raise y to base - 1, index 7 snaps
        // it to base + 7 and sets -8, seven frames lower it back to base, and index -1 resets y
        // and ends at 0.
        if (_bounceAnimIndex != 0)
        {
            if (_bounceAnimIndex < 7 && _bounceAnimIndex >= 0)
            {
                _totalLabel.RenderWindow.WindowParams.y++;
                _bounceAnimIndex++;
            }
            else if (_bounceAnimIndex >= 7)
            {
                _totalLabel.RenderWindow.WindowParams.y = _totalLabelPosY + 7;
                _bounceAnimIndex = -8;
            }
            else if (_bounceAnimIndex < -1)
            {
                _totalLabel.RenderWindow.WindowParams.y--;
                _bounceAnimIndex++;
            }
            else
            {
                _totalLabel.RenderWindow.WindowParams.y = _totalLabelPosY;
                _bounceAnimIndex = 0;
            }
        }
        // Same bounce as above, applied to the NC total with its own counter and saved position.
        if (_bounceNCAnimIndex != 0)
        {
            if (_bounceNCAnimIndex < 7 && _bounceNCAnimIndex >= 0)
            {
                _totalZenveLinLabel.RenderWindow.WindowParams.y++;
                _bounceNCAnimIndex++;
            }
            else if (_bounceNCAnimIndex >= 7)
            {
                _totalZenveLinLabel.RenderWindow.WindowParams.y = _totalNCLabelPosY + 7;
                _bounceNCAnimIndex = -8;
            }
            else if (_bounceNCAnimIndex < -1)
            {
                _totalZenveLinLabel.RenderWindow.WindowParams.y--;
                _bounceNCAnimIndex++;
            }
            else
            {
                _totalZenveLinLabel.RenderWindow.WindowParams.y = _totalNCLabelPosY;
                _bounceNCAnimIndex = 0;
            }
        }

        // Uses -1 as "no pending display"; SetPrice pushes the time 0.4 s ahead each time the cart
        // has a nonzero total.
        if(_displayPriceTime != -1
            && Time.time > _displayPriceTime)
        {
            _displayPriceTime = -1;
            _totalZenveLinLabel.SetDisplay(true);
            _totalLabel.SetDisplay(true);
        }

        // The flag is cleared first so the quit runs once even though Update runs every frame.
        if (_quitTrading)
        {
            _quitTrading = false;
            if (Debug.isDebugBuild)
            {
                Debug.Log("Quitting trade menu " + GameFlow.HUDWindow.Trade2NPC);
            }

            // Before closing, the vendor's current VendorInteraction, if any, is told to drop the
            // menu it still wants.
            if (!string.IsNullOrEmpty(_currentVendor.GoId))
            {
                GameObject vendorGo = GameFlow.GetSceneObject(_currentVendor.GoId);
                if (vendorGo != null)
                {
                    var vendorController = vendorGo.GetComponent<NPCController>();
                    var vendorInteraction = vendorController.CurrentNpcInteraction;
                    // Compares exact types, so an interaction of a type derived from
                    // VendorInteraction is left alone.
                    if (vendorInteraction != null && typeof(VendorInteraction) == vendorInteraction.GetType())
                    {
                        (vendorInteraction as VendorInteraction).ClearMenuWanted();
                    }
                }
            }

            // The vendor hears the menu close (CloseMenu: OnMenuClose), so that its interaction goes on to the leaving dialog.
            CloseMenu();
            GameFlow.HUDWindow.QuitMenu(_uiMenu);
        }
    }

    /// <summary>
    /// Called by the character handler when balances change: updates both counters and redraws the
    /// current main grid (backstore or regular) with refresh set, so no view analytics are logged
    /// again.
    /// </summary>
    private void OnUpdateCash(int cashAmount, int zenveLinAmount)
    {
        UpdateZenveLin(zenveLinAmount);
        UpdateCash(cashAmount);
        if (GetComponent<UIContainer>().GetDisplay())
        {
            DrawVendorItems(_inBackstore ? ItemListType.BackstoreItem : ItemListType.VendorItems, true);
        }
    }

    /// <summary>
    /// Updates the ZenveLin counter from the character data after an external ZenveLin purchase,
    /// then redraws the current main grid without logging a view.
    /// </summary>
    private void OnZenveLinPurchase()
    {
        UpdateZenveLin(GameGlobals.CharacterInfos.PlayerInfos.Character.ZenveLin);

        if (GetComponent<UIContainer>().GetDisplay())
        {
            DrawVendorItems(_inBackstore ? ItemListType.BackstoreItem : ItemListType.VendorItems, true);
        }
    }

    /// <summary>
    /// The subscription flag itself isn't used; availability is just recomputed.
    /// </summary>
    private void SubscribeStatusUpdated(bool subscribed)
    {
        SetPetAvailability();
    }

    #region localization
    /// <summary>
    /// Replaces each key field with its localized text through out parameters, at most once per
    /// instance.
    /// </summary>
    private void Localization()
    {
        if (!_localized)
        {
            _localized = true;
            GameGlobals.LocalizationHandler.GetUIText(_msgQuitItemSelected, out _msgQuitItemSelected);
            GameGlobals.LocalizationHandler.GetUIText(_msgConfirmBuy, out _msgConfirmBuy);
            GameGlobals.LocalizationHandler.GetUIText(_msgConfirmBuy1Item, out _msgConfirmBuy1Item);
            GameGlobals.LocalizationHandler.GetUIText(_msgConfirmBuyFree, out _msgConfirmBuyFree);
            GameGlobals.LocalizationHandler.GetUIText(_msgConfirmBuyFree1Item, out _msgConfirmBuyFree1Item);
            GameGlobals.LocalizationHandler.GetUIText(_msgQuitItemSC, out _msgQuitItemSC);
            GameGlobals.LocalizationHandler.GetUIText(_msgBananaError, out _msgBananaError);
            GameGlobals.LocalizationHandler.GetUIText(_msgNcError, out _msgNcError);
            GameGlobals.LocalizationHandler.GetUIText(_msgLowLevel, out _msgLowLevel);
            GameGlobals.LocalizationHandler.GetUIText(_msgSpaceError, out _msgSpaceError);
            GameGlobals.LocalizationHandler.GetUIText(_msgTechError, out _msgTechError);
            GameGlobals.LocalizationHandler.GetUIText(_msgGiftBananaError, out _msgGiftBananaError);
            GameGlobals.LocalizationHandler.GetUIText(_msgGiftNCError, out _msgGiftNCError);
            GameGlobals.LocalizationHandler.GetUIText(_confirmBuyZenveLin, out _confirmBuyZenveLin);
            GameGlobals.LocalizationHandler.GetUIText(_alreadyHaveUnique, out _alreadyHaveUnique);
            GameGlobals.LocalizationHandler.GetUIText(_alreadyHaveUniqueCart, out _alreadyHaveUniqueCart);
            GameGlobals.LocalizationHandler.GetUIText(_pageCount, out _pageCount);
        }
    }
    #endregion localization

    #region paperDoll
    /// <summary>
    /// Sets up the paper-doll view only when both the paper-doll camera and avatar exist; otherwise
    /// it leaves _paperDollInit false and Update calls it again.
    /// </summary>
    private void InitPaperDoll(int addPaperDollItemId)
    {
        Camera camera = GameFlow.PaperDollCam;
        _paperMonkey = GameFlow.PaperDollMonkey;

        // Shows the render texture in the "4_PaperDollWindow" child and moves the avatar to the
        // zoomed-out height before the camera is turned on.
        if (camera != null && _paperMonkey != null)
        {
            GameObject paperDollObject = transform.FindChild("4_PaperDollWindow").gameObject;
            UITexture uiTexture = paperDollObject.GetComponent<UITexture>();
            uiTexture.SetDisplay(true);
            uiTexture.Texture = GameFlow.HUDWindow.PaperDollTexture;

            _paperMonkey.transform.position = new Vector3(_paperMonkey.transform.position.x, _zoomOutY, _paperMonkey.transform.position.z);
            GameFlow.PaperdollCloner.DisplayCam(true);

			_paperDollInit = true;
			// Marked done before the rest of the set-up, then the pet shown by the other
			// paper-doll display is removed so only this window's preview remains.
			DisplayPaperDollPet.GetInstance().DestoryPet();

			// Move PaperdollCamera to that it does not assign the player to L3 position
			Vector3 pos = GameFlow.PaperDollCam.transform.position;
			pos.y = 9999.95f;
			GameFlow.PaperDollCam.transform.position = pos;

	        // Starts from a fresh copy of the player's current look, which drops any preview left
	        // from an earlier set-up.
	        _character = new CharacterLightData(GameGlobals.CharacterInfos.PlayerInfos.Character);

            // Equips the start item without a sound; the avatar customization at the end of
            // EquipItem runs either way, so the doll shows _character even when nothing is
            // equipped.
            EquipItem(addPaperDollItemId.ToString(), false);
        }
    }

    /// <summary>
    /// Click handler named by the grid and cart buttons' "Equip" message; the click sound is played
    /// only through this path.
    /// </summary>
    private void Equip(string ItemId)
    {
        EquipItem(ItemId, true);
    }

    /// <summary>
    /// Gate for previews: returns false for a missing item or one with loot, true for any pet, and
    /// otherwise true only when the item is not greyed out as an owned or carted unique.
    /// </summary>
    private bool CanEquipItem(ItemDescription item)
    {
        // if item doesn't exist then it cannot be equipped
        if (item == null)
        {
            return false;
        }

        // if there is an item in loot then we're probably trying to equip another outfit in the loot, this is not allowed
        if (item.HasLoot())
        {
            return false;
        }

        // pets are allowed to be equipped even if greyed out
        if (item.CategoryId == ItemCategory.PET)
        {
            return true;
        }

        return !ShouldItemBeGreyedOut(item);
    }

    /// <summary>
    /// Toggles the preview of one item. Pets replace the previewed pet and skip the avatar update;
    /// clothing is swapped into matching slots of _character, undoing any earlier preview or
    /// superpack in those slots; clicking the same preview again undoes it. The avatar is then
    /// redrawn from _character.
    /// </summary>
    private void EquipItem(String sItemId, bool playSound)
    {
        if (string.IsNullOrEmpty(sItemId))
        {
            return;
        }
            
        
        // The id string comes from button data and must be a whole number; a null or empty string
        // returns before parsing.
        int itemId = int.Parse(sItemId);
        
        ItemDescription itemDesc = GameGlobals.ItemHandler.GetItemFromId(itemId);
        if (CanEquipItem(itemDesc))
        {
            if (playSound)
            {
                GameFlow.HUDWindow.PlayUISound("OnSelect");
            }

            // Pairs of item id to equip and the superpack it came from, or -1 when picked alone.
            List<KeyValuePair<int, int>> equipSlot = new List<KeyValuePair<int, int>>();

            // A superpack is expanded into its apparel, outfit and hat items, each tagged with the
            // pack id; its other contents are left out of the preview.
            if (itemDesc.SubCategoryId == ItemSubCategory.SUPERPACK)
            {
                List<int> superPackItems = GameFlow.VendorCatalogsXML.GetSuperPacksItemsID(itemDesc.ItemId);
                foreach (int id in superPackItems)
                {
                    ItemDescription item = GameGlobals.ItemHandler.GetItemFromId(id);
                    if (item != null)
                    {
                        if (item.InventoryCategoryID == ItemFilterCategory.CLOTHES_APPAREL || item.InventoryCategoryID == ItemFilterCategory.CLOTHES_OUTFIT || item.InventoryCategoryID == ItemFilterCategory.CLOTHES_HATS)
                        {
                            equipSlot.Add(new KeyValuePair<int, int>(id, itemId));
                        }
                    }
                }
            }
            else if (itemDesc.InventoryCategoryID == ItemFilterCategory.CLOTHES_APPAREL || itemDesc.InventoryCategoryID == ItemFilterCategory.CLOTHES_OUTFIT || itemDesc.InventoryCategoryID == ItemFilterCategory.CLOTHES_HATS)
            {
                equipSlot.Add(new KeyValuePair<int, int>(itemId, -1));
            }
            else if (itemDesc.CategoryId == ItemCategory.PET)
            {
                // Picking the already previewed pet again leaves it shown and only marks it
                // selected, so pets are not toggled off this way.
                if (itemId != _currentPetId)
                {
                    // Deselects the previous pet (nothing is removed when it was -1) before
                    // replacing the pet object.
                    RemoveItemSelected(_currentPetId.ToString());
                    _currentPetId = itemId;

                    if (_paperPet != null)
                    {
                        DestroyImmediate(_paperPet);
                    }
                    // A new empty object receives the pet once the bundle loads; it is given the
                    // set starting rotation now so the pet appears facing that way.
                    _paperPet = new GameObject();
                    _paperPet.name = "PaperPet";

                    Vector3 euler = _paperPet.transform.rotation.eulerAngles;
                    euler.y = _petInitialRotation;
                    _paperPet.transform.rotation = Quaternion.Euler(euler);

                    if (_monkeyLabel != null)
                    {
                        _monkeyLabel.SetDisplay(true);
                        _monkeyBackground.SetDisplay(true);
                    }

                    // Both the bundle name and the callback data are the prefab name, which
                    // OnPetLoaded compares to check that the result belongs to this request.
                    GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnPetLoaded, itemDesc.PrefabName, itemDesc.PrefabName);
                }

                AddItemSelected(itemId.ToString());

                // Returns before the avatar update, so only the pet path leaves the avatar as it
                // was.
                return;
            }

            // Collects the earlier previews that sit in the slots about to change, so they can be
            // undone before the new items go in.
            List<KeyValuePair<int, int>> removeEquipSlot = new List<KeyValuePair<int, int>>();
            List<KeyValuePair<int, int>> tempEquipSlot = new List<KeyValuePair<int, int>>();
            foreach (var slot in equipSlot)
            {
                ItemDescription itemDescription = GameGlobals.ItemHandler.GetItemFromId(slot.Key);
                if (itemDescription == null)
                {
                    continue;
                }
                ItemSubCategory subCategory = itemDescription.SubCategoryId;
                ItemDescription itemToUnequip = _character.Equipment.getSlot(subCategory);
                // Only slots holding an item previewed here are undone; an item the player really
                // wears is simply replaced.
                if (itemToUnequip != null && _listItemSelected.ContainsKey(itemToUnequip.ItemId))
                {
                    int itemSuperpack = _listItemSelected[itemToUnequip.ItemId];
                    // If the previewed item came from a superpack, every item of that pack is
                    // queued for removal, so the whole pack comes off together.
                    if (itemSuperpack != -1)
                    {
                        foreach (int id in _listItemSelected.Keys)
                        {
                            if (_listItemSelected[id] == itemSuperpack)
                            {
                                removeEquipSlot.Add(new KeyValuePair<int, int>(id, itemSuperpack));
                            }
                        }
                    }
                    else
                    {
                        removeEquipSlot.Add(new KeyValuePair<int, int>(itemToUnequip.ItemId, -1));
                    }
                }
                tempEquipSlot.Add(slot);
            }


            // Any new slot exactly matching one being removed (same item, same pack) marks the
            // click as a deselect, and then none of the new items are equipped. Example: clicking
            // a previewed hat queues (hatId, -1) for removal and also for equipping, so the hat is
            // removed and nothing is put on.
            bool removeTheSame = false;
            foreach (var slot in tempEquipSlot)
            {
                foreach(var it in removeEquipSlot)
                {
                    if(slot.Key == it.Key && slot.Value == it.Value)
                    {
                        removeTheSame = true;
                        break;
                    }
                }
            }
            // Each removed preview slot goes back to what the player really wears there, or is
            // emptied when nothing is worn, and the matching item or pack id is deselected.
            foreach (var slot in removeEquipSlot)
            {
                ItemDescription itemDescription = GameGlobals.ItemHandler.GetItemFromId(slot.Key);
                ItemSubCategory subCategory = itemDescription.SubCategoryId;
                _listItemSelected.Remove(slot.Key);
                ItemDescription itemOriginal = GameGlobals.CharacterInfos.PlayerInfos.Character.Equipment.getSlot(subCategory);
                if (itemOriginal != null)
                {
                    _character.Equipment.equipSlot(subCategory, itemOriginal, true);
                }
                else
                {
                    _character.Equipment.unequipSlot(subCategory);
                }
                RemoveItemSelected(slot.Value == -1 ? slot.Key.ToString() : slot.Value.ToString());
            }
			
            // Equips each new item into its subcategory slot, records where it came from, and
            // selects it under its pack id, or its own id when picked alone.
            if(!removeTheSame)
            {
                foreach (var slot in tempEquipSlot)
                {
                    ItemDescription itemDescription = GameGlobals.ItemHandler.GetItemFromId(slot.Key);
                    ItemSubCategory subCategory = itemDescription.SubCategoryId;
                    _character.Equipment.equipSlot(subCategory, itemDescription, true);
                    _listItemSelected.Add(slot.Key, slot.Value);
                    AddItemSelected(slot.Value == -1 ? slot.Key.ToString() : slot.Value.ToString());
                }
            }
        }

        // The avatar is redrawn from _character; gameObject is passed as the object for the
        // completion callback.
        CustomAvatarController control = _paperMonkey.GetComponent<CustomAvatarController>();

        control.SetCustomizationWithCB(_character, false, gameObject);
    }

    /// <summary>
    /// Keeps the avatar hidden while a pet is previewed, so a later avatar redraw doesn't show it
    /// behind the pet.
    /// </summary>
    private void OnCustomizationDone()
    {
        if ((_currentPetId != -1) && (_paperMonkey != null))
        { 
	        _paperMonkey.GetComponentInChildren<Renderer>().enabled = false;
        }
    }

    /// <summary>
    /// Callback for the pet bundle download: when the loaded name matches the requested one, the
    /// pet is built into _paperPet with PetReadyCB as its completion; otherwise the loading labels
    /// are hidden.
    /// </summary>
    public void OnPetLoaded(string prefabName, object data)
    {
        if (prefabName == (string)data)
        {
            GameObject rawPet = (GameObject)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(prefabName);
            new PetBuilder(_paperPet, rawPet.GetComponent<PetInformation>(), PetReadyCB);
        }
        else if (_monkeyLabel != null)
        {
            _monkeyLabel.SetDisplay(false);
            _monkeyBackground.SetDisplay(false);
        }
    }

    /// <summary>
    /// Finishes a pet preview: loops the stand animation, places the pet at the avatar's x with the
    /// pet zoom height and depth, zooms the camera, pushes the background back, hides the avatar
    /// and the loading labels. The success flag is not checked.
    /// </summary>
    public void PetReadyCB(bool success, Dictionary<PetAnimInfo.AnimType, List<PetAnimInfo>> dict)
    {
        string standAnim = PetAnimInfo.AnimType.Stand.ToString();
        // Lets the skinned mesh update while outside the camera's view.
        _paperPet.GetComponentInChildren<SkinnedMeshRenderer>().updateWhenOffscreen = true;
        AnimationController animController = _paperPet.GetComponent<AnimationController>();
        animController.SetWrapMode(standAnim, WrapMode.Loop);

        animController.Play(standAnim);

        _paperPet.transform.position = new Vector3(_paperMonkey.transform.position.x, _petZoomY, _petZoomZ);
        GameFlow.PaperDollCam.fov = _petZoomFOV;
        GameFlow.PaperdollCloner.PaperDollBackground.transform.position = new Vector3(GameFlow.PaperdollCloner.PaperDollBackground.transform.position.x, GameFlow.PaperdollCloner.PaperDollBackground.transform.position.y, _petBackGroundPosZ);
        _paperMonkey.GetComponentInChildren<Renderer>().enabled = false;

        if (_monkeyLabel != null)
        {
            _monkeyLabel.SetDisplay(false);
            _monkeyBackground.SetDisplay(false);
        }
    }

    /// <summary>
    /// Deselects one id (item or superpack) and refreshes the selected state of every grid slot and
    /// every cart icon button; nothing happens when the id wasn't selected.
    /// </summary>
    private void RemoveItemSelected(string ItemId)
    {
        if (_listIdSelected.Remove(ItemId))
        {
            // The to-cart button is hidden once nothing is selected any more.
            if (_listIdSelected.Count <= 0)
            {
                _toCartButton.SetDisplay(false);
            }

            // Update select buttons
            foreach (var item in _backStoreItem)
            {
                // Each slot is selected when its click data (the item id string) is still in the
                // selection list; vendor slots share widgets with the first backstore slots, so
                // those are refreshed twice.
                item.ItemSelection.ButtonSelection(_listIdSelected.Contains(item.ItemSelection.MessageDataOnClick));
            }
            foreach (var item in _vendorItem)
            {
                item.ItemSelection.ButtonSelection(_listIdSelected.Contains(item.ItemSelection.MessageDataOnClick));
            }
            foreach (var item in _specialItem)
            {
                item.ItemSelection.ButtonSelection(_listIdSelected.Contains(item.ItemSelection.MessageDataOnClick));
            }
            // Cart slots are matched through their child buttons that send "Equip", whose data is
            // the item id.
            foreach (var item in _shoppingItem)
            {
                UIButton[] buttons = item.GetComponentsInChildren<UIButton>();
                foreach (var button in buttons)
                {
                    if (button.MessageOnClick == "Equip")
                    {
                        button.ButtonSelection(_listIdSelected.Contains(button.MessageDataOnClick));
                    }
                }
            }
        }
    }


    /// <summary>
    /// Selects one id if not already selected, shows the to-cart button when the item exists and
    /// isn't greyed out, and refreshes the selected state of every grid slot and cart icon.
    /// </summary>
    private void AddItemSelected(string ItemId)
    {
        if (!_listIdSelected.Contains(ItemId))
        {
            _listIdSelected.Add(ItemId);

            if (_listIdSelected.Count > 0)
            {
                ItemDescription item = GameGlobals.ItemHandler.GetItemFromId(int.Parse(ItemId));

                // A superpack id is looked up as an item too; if no item is found, the to-cart
                // button is left as it was.
                if (item != null && !ShouldItemBeGreyedOut(item))
                {
                    _toCartButton.SetDisplay(true);
                    _toCartButton.enabled = true;
                }
            }

            // Update select buttons
            foreach (var item in _backStoreItem)
            {
                item.ItemSelection.ButtonSelection(_listIdSelected.Contains(item.ItemSelection.MessageDataOnClick));
            }
            foreach (var item in _vendorItem)
            {
                item.ItemSelection.ButtonSelection(_listIdSelected.Contains(item.ItemSelection.MessageDataOnClick));
            }
            foreach (var item in _specialItem)
            {
                item.ItemSelection.ButtonSelection(_listIdSelected.Contains(item.ItemSelection.MessageDataOnClick));
            }
            foreach (var item in _shoppingItem)
            {
                UIButton[] buttons = item.GetComponentsInChildren<UIButton>();
                foreach (var button in buttons)
                {
                    if (button.MessageOnClick == "Equip")
                    {
                        button.ButtonSelection(_listIdSelected.Contains(button.MessageDataOnClick));
                    }
                }
            }
        }
    }

    #endregion paperDoll

    #region display

    /// <summary>
    /// Click handler for the buy-coconut button: unregistered players get the registration popup,
    /// registered ones a ZenveLin confirmation, whose acceptance in OnConfirmation closes this menu
    /// and opens the ZenveLin purchase.
    /// </summary>
    private void BuyNC()
    {
        _bigBuyMoreCoconutButton.GetComponent<UIAnimation>().PlayAnimation(true);
        if (!GameGlobals.CharacterInfos.PlayerInfos.Character.Registered)
        {
            GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.RegisterFromPremium);
            Omniture.LogOmniture("MQStats.trackRegisterPopup", "premium");
        }
        else
        {
            GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.ZenveLin,
                                                       gameObject, _confirmBuyZenveLin, null);
        }
    }

    /// <summary>
    /// One-shot menu-loaded handler: once the Hands menu exists it removes itself and initializes
    /// that menu.
    /// </summary>
    private void OpenMenuHands(string menuName, object data)
    {
        if (menuName == GameFlow.HUDWindow.Hands.MenuName)
        {
            GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuHands;
            UIHands UIHands = GameFlow.HUDWindow.Hands.Menu.GetComponent<UIHands>();
            UIHands.Initialize(null, 2);
        }
    }
    
    /// <summary>
    /// Moves every selected preview into the cart. A member-only item for a non-member at a non-pet
    /// vendor, or an item a locked pet store won't sell, opens the item popup and stops the loop,
    /// keeping items already added.
    /// </summary>
    public void ToCart()
    {
        var shoppingCartIndex = (int)ItemListType.ShoppingItems;
        GameFlow.HUDWindow.PlayUISound("OnAddtocart");

        // Works on a copy because EquipItem below can deselect ids and so change _listIdSelected
        // while it is being walked.
        List<string> ids = new List<string>(_listIdSelected);
        foreach (var s in ids)
        {
            ItemDescription itemDescription = GameGlobals.ItemHandler.GetItemFromId(int.Parse(s));
            if (itemDescription != null)
            {
                // A locked pet store still sells ZenveLin items, pet food and free items; any
                // other item opens the item popup instead of being added.
                if (itemDescription.MemberOnly && !GameFlow.Subscribe && !isVendorSellPet())
                {
                    GameFlow.ContextualPopup.OpenItem(itemDescription);
                    return;
                }
                else if (!_lockedStore || (isVendorSellPet() && (itemDescription.Currency == CurrencyType.ZENVELIN || itemDescription.CategoryId == ItemCategory.PET_FOOD || itemDescription.GetPrice() <= 0)))
                {
                    // A unique item is toggled off the preview (it is selected, so EquipItem
                    // removes it) and greyed out in the grids so it cannot be added again.
                    if (itemDescription.UniqueInInventory == true)
                    {
                        EquipItem(s, false);
                        ToggleGreyOutItem(itemDescription, true);
                    }
                    _listItems[shoppingCartIndex].Add(itemDescription);
                    
                }
                else
                {
                    GameFlow.ContextualPopup.OpenItem(itemDescription);
                    return;
                }

            }
            // Runs for every id, found or not, and moves to the next page once the current one is
            // full; with 8 per page, reaching 8 items moves page 0 to page 1.
            if ((_currentPage[shoppingCartIndex] + 1) * _displayedPerPage[shoppingCartIndex] <= _listItems[shoppingCartIndex].Count)
            {
                _currentPage[shoppingCartIndex]++;
            }
        }

        // The buy button shows only while the cart has items; totals and cart slots are then
        // refreshed.
        _buyAllButton.SetDisplay(_listItems[shoppingCartIndex].Count > 0);
        SetPrice();
        DrawShoppingCartItems();
    }

    /// <summary>
    /// Debug helper that logs the object's name and then each parent's name up to the root.
    /// </summary>
    private void PrintHierarchy(GameObject gameObject)
    {
        if (gameObject != null)
        {
            GameFlow.LogError(gameObject.name, gameObject);
            if (gameObject.transform.parent != null)
                PrintHierarchy(gameObject.transform.parent.gameObject);
        }
    }

    /// <summary>
    /// One-time binding of all child widgets by fixed paths, page sizes, slot arrays, empty item
    /// lists and starting labels; the _init guard makes repeated calls return at once, and
    /// OnVendorDataList clears it to force a full rebuild.
    /// </summary>
    private void Init()
    {
        if (_init == true)
        {
            return;
        }
        _mainContainer = GetComponent<UIContainer>();
        // The big coconut button's click message is set here to call BuyNC.
        _bigBuyMoreCoconutButton = transform.FindChild("BigBuyMoreCoconutButton").GetComponent<UIButton>();
        _bigBuyMoreCoconutButton.MessageOnClick = "BuyNC";

        _zenveLinLabel = transform.FindChild("CoconutsCount").GetComponent<UILabel>();
        _bananaCash = transform.FindChild("BananasCount").GetComponent<UILabel>();

        _specialTitle = transform.FindChild("SpecialTitle").GetComponent<UILabel>();

        _backstoreButton = transform.FindChild("IdolZone/1_BackStoreButton").GetComponent<UIButton>();
        _idolCounter = transform.FindChild("IdolZone/3_IdolCounter").GetComponent<UILabel>();
        _lockLabel = transform.FindChild("IdolZone/4_IdolLocker").GetComponent<UILabel>();

        // Next and previous buttons for all four lists are found here; every list has both, which
        // DrawVendorItems and DrawShoppingCartItems rely on.
        _nextButton = new UIButton[(int)ItemListType.ItemListTypeCount];
        _prevButton = new UIButton[(int)ItemListType.ItemListTypeCount];

        _nextButton[(int)ItemListType.BackstoreItem] = transform.FindChild("Backstore/NextButton").GetComponent<UIButton>();
        _prevButton[(int)ItemListType.BackstoreItem] = transform.FindChild("Backstore/PreviousButton").GetComponent<UIButton>();

        _shoppingCartContainer = transform.FindChild("ShoppingCart").GetComponent<UIContainer>();
        _totalLabel = transform.FindChild("ShoppingCart/TotalLabel").GetComponent<UILabel>();
        _totalLabel.SetText(GameFlow.GetFormattedCount(0));
        _totalZenveLinLabel = transform.FindChild("ShoppingCart/TotalNCLabel").GetComponent<UILabel>();
        _totalZenveLinLabel.SetText(GameFlow.GetFormattedCount(0));
        _backGroundShopping = transform.FindChild("ShoppingCart/Background/BackGroundShopping").GetComponent<UILabel>();
        _buyAllButton = transform.FindChild("ShoppingCart/BuyAllButton").GetComponent<UIButton>();
        _toCartButton = transform.FindChild("ShoppingCart/ToCartButton").GetComponent<UIButton>();

        _nextButton[(int)ItemListType.ShoppingItems] = transform.FindChild("ShoppingCart/NextSCButton").GetComponent<UIButton>();
        _prevButton[(int)ItemListType.ShoppingItems] = transform.FindChild("ShoppingCart/PreviousSCButton").GetComponent<UIButton>();

        _nextButton[(int)ItemListType.VendorItems] = transform.FindChild("NextNormalButton").GetComponent<UIButton>();
        _prevButton[(int)ItemListType.VendorItems] = transform.FindChild("PreviousNormalButton").GetComponent<UIButton>();

        _nextButton[(int)ItemListType.SpecialItems] = transform.FindChild("NextSpecialButton").GetComponent<UIButton>();
        _prevButton[(int)ItemListType.SpecialItems] = transform.FindChild("PreviousSpecialButton").GetComponent<UIButton>();

        // The become-member button is optional and stays null when missing; SetPetAvailability
        // checks for that.
        Transform becomeMember = transform.parent.FindChild("BecomeMember");

        if (becomeMember != null)
        {
            _becomeMember = becomeMember.GetComponent<UIButton>();
        }

        _vendorIcon = transform.parent.FindChild("1_VendorIcon").GetComponent<UILabel>();

        _background = transform.FindChild("BackGround").GetComponent<UILabel>();
        // The page label is optional; only the regular list gets one.
        Transform pageCountLabel = transform.FindChild("PageCountLabel");
        _pageCountLabel[(int)ItemListType.VendorItems] = pageCountLabel != null ? pageCountLabel.GetComponent<UILabel>() : null;
        _pageCountLabel[(int)ItemListType.SpecialItems] = null;
        _pageCountLabel[(int)ItemListType.ShoppingItems] = null;
        _pageCountLabel[(int)ItemListType.BackstoreItem] = null;

        // Hide back/next buttons since they're not initially available on backstore view
        _nextButton[(int)ItemListType.BackstoreItem].SetDisplay(false);
        _prevButton[(int)ItemListType.BackstoreItem].SetDisplay(false);

        // Saved before any bounce so the label can be put back at exactly this height.
        _totalLabelPosY = _totalLabel.RenderWindow.WindowParams.y;
        _totalNCLabelPosY = _totalZenveLinLabel.RenderWindow.WindowParams.y;

        // Keeps a per-page count that UpdateVendorList set before calling Init; otherwise 6.
        if (_displayedPerPage[(int)ItemListType.VendorItems] == 0)
        {
            _displayedPerPage[(int)ItemListType.VendorItems] = 6;
        }
        _displayedPerPage[(int)ItemListType.SpecialItems] = 3;
        _displayedPerPage[(int)ItemListType.ShoppingItems] = 8;
        _displayedPerPage[(int)ItemListType.BackstoreItem] = 9;

        // Slot arrays are sized from the page counts, so each fixed path below must exist up to
        // that count (9 vendor/backstore slots, 3 special, 8 cart).
        _vendorItem = new UIVendorItem[_displayedPerPage[(int)ItemListType.VendorItems]];
        _specialItem = new UIVendorItem[_displayedPerPage[(int)ItemListType.SpecialItems]];
        _shoppingItem = new UIContainer[_displayedPerPage[(int)ItemListType.ShoppingItems]];
        _backStoreItem = new UIVendorItem[_displayedPerPage[(int)ItemListType.BackstoreItem]];

        for (int i = 0; i < _displayedPerPage[(int)ItemListType.BackstoreItem]; i++)
        {
            _backStoreItem[i] = transform.FindChild("SellArea/VendorItem" + i).GetComponent<UIVendorItem>();
            if (i < _displayedPerPage[(int)ItemListType.VendorItems])
            {
                // The first vendor-page-count backstore slots also serve as the regular grid, so
                // both grids draw into the same widgets.
                _vendorItem[i] = _backStoreItem[i];
            }
            // Slot selection shows the flash-on-click texture as its selected look.
            _backStoreItem[i].ItemSelection.SelectionFX = _backStoreItem[i].ItemSelection.FlashOnClick;
            _backStoreItem[i].SetDisplay(false);
        }

        for (int i = 0; i < _displayedPerPage[(int)ItemListType.ShoppingItems]; i++)
        {
            _shoppingItem[i] = transform.FindChild("ShoppingCart/SCArea/ShopCartItem" + i).GetComponent<UIContainer>();
            _shoppingItem[i].SetDisplay(false);
        }

        for (int i = 0; i < _displayedPerPage[(int)ItemListType.SpecialItems]; i++)
        {
            _specialItem[i] = transform.FindChild("SellArea/SpecialOffer" + i).GetComponent<UIVendorItem>();
            _specialItem[i].ItemSelection.SelectionFX = _specialItem[i].ItemSelection.FlashOnClick;
            _specialItem[i].SetDisplay(false);
        }
        _specialTitle.SetDisplay(false);



        // Fresh empty lists here also clear anything left from an earlier vendor when Init runs
        // again.
        for(int i = 0; i < (int)ItemListType.ItemListTypeCount; ++i)
        {
			_listItems[i] = new List<ItemDescription>();
        }

        _currentPage[(int)ItemListType.VendorItems] = 0;
        _currentPage[(int)ItemListType.SpecialItems] = 0;
        _currentPage[(int)ItemListType.ShoppingItems] = 0;
        _currentPage[(int)ItemListType.BackstoreItem] = 0;

        // Counters start from the character's current balances and the empty cart is drawn before
        // localization, since later text uses the localized strings.
        UpdateCash(GameGlobals.CharacterInfos.PlayerInfos.Character.Cash);
        UpdateZenveLin(GameGlobals.CharacterInfos.PlayerInfos.Character.ZenveLin);
        DrawShoppingCartItems();
        Localization();
        // Tries the paper doll at once; if it isn't ready, Update keeps retrying.
        InitPaperDoll(_addPaperDollItemId);

        // The loading labels are optional and stay null when the "MonkeyBackground" child is
        // missing.
        if (transform.FindChild("MonkeyBackground") != null)
        {
            _monkeyLabel = transform.FindChild("MonkeyBackground").GetComponent<UILabel>();
            _monkeyBackground = transform.FindChild("MonkeyLabel").GetComponent<UILabel>();
        }

        // Makes sure the whole trade window, the parent of this part, is visible.
        UIContainer container = transform.parent.GetComponent<UIContainer>();
        container.SetDisplay(true);
        _backGroundShopping.SendMessage("SetTransition", false, SendMessageOptions.DontRequireReceiver);
        
        // Both totals start at "0" in white and visible.
        _totalLabel.SetText("0");
        _totalLabel.Style.normal.textColor = Color.white;
        _totalZenveLinLabel.SetText("0");
        _totalZenveLinLabel.Style.normal.textColor = Color.white;
        _totalZenveLinLabel.SetDisplay(true);
        _totalLabel.SetDisplay(true);

        _init = true;
    }

    /// <summary>
    /// Sets both the become-member button and the pet availability container hidden, whatever the
    /// subscription state; missing ones are skipped.
    /// </summary>
    private void SetPetAvailability()
    {
        bool available = false;

        if (_becomeMember != null)
        {
            _becomeMember.SetDisplay(available);
        }
        if (PetAvailability != null)
        {
            PetAvailability.SetDisplay(available);
        }
    }

    /// <summary>
    /// True at a pet vendor when the player has no subscription.
    /// </summary>
    private bool NeedToBlockPetStore()
    {
        return isVendorSellPet() && !GameFlow.Subscribe;
    }

    private bool isVendorSellPet()
    {
        return _vendorStatus == NPCController.NPCStatus.Pets;
    }

    /// <summary>
    /// Toggles between the backstore grid and the regular store: swaps the background, the visible
    /// paging buttons, the backstore button's textures and rectangle and the idol lock, hides the
    /// other grid's slots and draws the list now shown.
    /// </summary>
    public void SwitchBackstore()
    {
        GameFlow.HUDWindow.PlayUISound("OnSelect");

        if (!_inBackstore)
        {
            _inBackstore = true;
            // Backstore uses vendor background 2 and the normal store background 0.
            _background.Style.normal.background = BackgroundVendor[2];

            _nextButton[(int)ItemListType.VendorItems].SetDisplay(false);
            _prevButton[(int)ItemListType.VendorItems].SetDisplay(false);
            _nextButton[(int)ItemListType.SpecialItems].SetDisplay(false);
            _prevButton[(int)ItemListType.SpecialItems].SetDisplay(false);
            _nextButton[(int)ItemListType.BackstoreItem].SetDisplay(true);
            _prevButton[(int)ItemListType.BackstoreItem].SetDisplay(true);

            // Regular slots are the same widgets as the first backstore slots, so they are hidden
            // before the backstore list draws into them.
            int i = 0;
            for (; i < _displayedPerPage[(int)ItemListType.VendorItems]; i++)
            {
                _vendorItem[i].SetDisplay(false);
            }

            for (i = 0; i < _displayedPerPage[(int)ItemListType.SpecialItems]; i++)
            {
                _specialItem[i].SetDisplay(false);
            }

            _specialTitle.SetDisplay(false);

            // Entries 4 and 5 of IdolBackgrounds are the click and hover textures while in the
            // backstore; returning uses entries 2 and 3.
            _backstoreButton.FlashOnClick = IdolBackgrounds[4];
            _backstoreButton.ChangeHoverBackground(IdolBackgrounds[5]);
            _backstoreButton.SelectionFX = _backstoreButton.FlashOnClick;
            _lockLabel.SetDisplay(false);

            _backstoreButton.RenderWindow.WindowParams = new Rect(105, 134, 71, 68);

            DrawVendorItems(ItemListType.BackstoreItem);
        }
        else
        {
            _inBackstore = false;
            _background.Style.normal.background = BackgroundVendor[0];

            _nextButton[(int)ItemListType.VendorItems].SetDisplay(true);
            _prevButton[(int)ItemListType.VendorItems].SetDisplay(true);
            _nextButton[(int)ItemListType.SpecialItems].SetDisplay(true);
            _prevButton[(int)ItemListType.SpecialItems].SetDisplay(true);
            _nextButton[(int)ItemListType.BackstoreItem].SetDisplay(false);
            _prevButton[(int)ItemListType.BackstoreItem].SetDisplay(false);

            for (int i = 0; i < _displayedPerPage[(int)ItemListType.BackstoreItem]; i++)
            {
                _backStoreItem[i].SetDisplay(false);
            }

            _backstoreButton.FlashOnClick = IdolBackgrounds[(int)ItemMouseOverAndClickTexture.PremiumMouseClick];
            _backstoreButton.ChangeHoverBackground(IdolBackgrounds[(int)ItemMouseOverAndClickTexture.PremiumMouseOver]);
            _backstoreButton.SelectionFX = _backstoreButton.FlashOnClick;
            _lockLabel.SetDisplay(true);

            _backstoreButton.RenderWindow.WindowParams = new Rect(6, 136, 183, 77);

            DrawVendorItems(ItemListType.VendorItems);
            DrawVendorItems(ItemListType.SpecialItems);
        }
    }

    /// <summary>
    /// Shows the buy view again after the sell view and recomputes pet availability.
    /// </summary>
    public void SwitchFromSell()
    {
        _mainContainer.SetDisplay(true);
        SetPetAvailability();
    }

    /// <summary>
    /// Lays out the regular and special slots in rows of three, 73 units apart, then shows the
    /// backstore button and idol counter and redraws both lists.
    /// </summary>
    public void SwitchNormalstore()
    {
        float offset = 73;

        GameFlow.HUDWindow.PlayUISound("OnSelect");

        _background.Style.normal.background = BackgroundVendor[0];

        // Offset vendor items
        for (int i = 0; i < _vendorItem.Length; i++)
        {
            // Integer division picks the row: slots 0 to 2 sit at y 6, 3 to 5 at 79, 6 to 8 at
            // 152.
            _vendorItem[i].GetComponent<UIContainer>().RenderWindow.WindowParams.y = 6 + i / 3 * offset;
            _vendorItem[i].GetComponent<UIContainer>().UpdateChilds();
        }

        // Offset special items
        for (int i = 0; i < _specialItem.Length; i++)
        {
            // Special slots start at y 252; with 3 slots they all share that row.
            _specialItem[i].GetComponent<UIContainer>().RenderWindow.WindowParams.y = 252 + i / 3 * offset;
            _specialItem[i].GetComponent<UIContainer>().UpdateChilds();
        }

        _nextButton[(int)ItemListType.BackstoreItem].SetDisplay(false);
        _prevButton[(int)ItemListType.BackstoreItem].SetDisplay(false);

        _backstoreButton.SetDisplay(true);
        _idolCounter.SetDisplay(true);

        DrawVendorItems(ItemListType.VendorItems);
        DrawVendorItems(ItemListType.SpecialItems);
    }

    /// <summary>
    /// Drag handler that spins the previewed pet if there is one, otherwise the avatar, around the
    /// vertical axis.
    /// </summary>
    public void MouseRotationX(float rotateAngle)
    {
        Transform petModelTransform = null;
        if (_paperPet != null)
        {
            petModelTransform = _paperPet.transform;
        }
        else if (_paperMonkey != null)
        {
            petModelTransform = _paperMonkey.transform;
        }

        if (petModelTransform != null)
        {
            Vector3 euler = petModelTransform.rotation.eulerAngles;
            // Scaled by frame time, so the spin rate doesn't depend on frame rate.
            euler.y += rotateAngle * DRAG_ROTATION_SPEED * Time.deltaTime;
            petModelTransform.rotation = Quaternion.Euler(euler);
        }
        else
        {
            GameFlow.LogError("PaperDoll monkey not found");
        }
    }

    /// <summary>
    /// Plain redraws log the viewed products; the two-argument form with refresh set skips that.
    /// </summary>
    private void DrawVendorItems(ItemListType aItemListType)
    {
        DrawVendorItems(aItemListType, false);
    }

    /// <summary>
    /// Hides all slots of the given list, then fills them from the current page: click messages,
    /// background set, gift and cart buttons, price, name, icon, selection and lock, optionally
    /// flashing one item. Paging buttons and the page label are updated and, unless refreshing, the
    /// view is logged.
    /// </summary>
    private void DrawVendorItems(ItemListType aItemListType, bool refresh)
    {
        int aItemListTypeAsInt= (int)aItemListType; 
        // The cart list has no vendor slots and falls to default; it is drawn by
        // DrawShoppingCartItems.
        for (int i = 0; i < _displayedPerPage[aItemListTypeAsInt]; i++)
        {
            switch (aItemListType)
            {
                case ItemListType.VendorItems:
                    {
                        _vendorItem[i].SetDisplay(false);
                        break;
                    }
                case ItemListType.SpecialItems:
                    {
                        _specialItem[i].SetDisplay(false);
                        break;
                    }
                case ItemListType.BackstoreItem:
                    {
                        _backStoreItem[i].SetDisplay(false);
                        break;
                    }
                default:
                    break;
            }
        }

        // A nonzero value is treated as an item id whose icon should flash, not as a page index.
        int indexToOpenAt = OpenAtSpecificPage(aItemListTypeAsInt);

        List<TradeItemObjectForTrackingOld> tradeObjects = new List<TradeItemObjectForTrackingOld> { };

        int itemIndexDisplay = 0;

        // Walks from page * perPage to the end of that page, stopping at the end of the list; e.g.
        // page 1 with 6 per page covers entries 6 to 11.
        for (int i = _currentPage[aItemListTypeAsInt] * _displayedPerPage[aItemListTypeAsInt]; i < ((_currentPage[aItemListTypeAsInt] + 1) * _displayedPerPage[aItemListTypeAsInt]); i++)
        {
            if (i >= _listItems[aItemListTypeAsInt].Count)
            {
                break;
            }
            ItemDescription itemDescription = new ItemDescription(_listItems[aItemListTypeAsInt][i]);

            // Slots are filled in order from 0, independent of the list index.
            UIVendorItem vendorItem;
            switch (aItemListType)
            {
                case ItemListType.VendorItems:
                    {
                        vendorItem = _vendorItem[itemIndexDisplay];
                        break;
                    }
                case ItemListType.SpecialItems:
                    {
                        vendorItem = _specialItem[itemIndexDisplay];
                        break;
                    }
                case ItemListType.BackstoreItem:
                    {
                        vendorItem = _backStoreItem[itemIndexDisplay];
                        break;
                    }
                default:
                    {
                        vendorItem = null;
                        break;
                    }
            }

            // Wires the slot's click messages to Equip and Proceed with the item id as data;
            // ToggleGreyOutIfMatchingItem and the selection refresh find the slot through that
            // data.
            vendorItem.SetItemInteractionMessages("Equip", itemDescription.ItemId.ToString(), "Proceed", itemDescription.ItemId.ToString());
            vendorItem.SetDisplay(true);

            // Main and secondary background indexes into the currency's texture array; the
            // secondary defaults to GreyUnique for regular items.
            int backgroundIndex = 0;
            int backgroundIndex2 = 1;
            // Greyed-out items (unique and owned or in the cart) use the grey backgrounds and lose
            // their cart button.
            bool greyOut = ShouldItemBeGreyedOut(itemDescription);
            if (greyOut)
            {
                if (aItemListType == ItemListType.SpecialItems)
                {
                    backgroundIndex = (int)BackgroundItemTexture.SpecialGreyUnique;
                    backgroundIndex2 = (int)BackgroundItemTexture.SpecialGreyUnique;
                }
                else
                {
                    backgroundIndex = (int)BackgroundItemTexture.GreyUnique;
                }
                vendorItem.ShopCartButton.SetDisplay(false);
            }
            else
            {
                if (aItemListType == ItemListType.SpecialItems)
                {
                    backgroundIndex = (int)BackgroundItemTexture.Special;
                    backgroundIndex2 = (int)BackgroundItemTexture.SpecialGreyUnique;
                }
                else
                {
                    backgroundIndex = (int)BackgroundItemTexture.Normal;
                }
                vendorItem.ShopCartButton.SetDisplay(true);
            }

            // Banana-priced pets that are not member-only count as not purchasable in this grid,
            // as do all member-only items.
            bool isPet = itemDescription.IsPet() && itemDescription.IsBananaItem() && !itemDescription.MemberOnly;
            bool isNonPurchasableItem = itemDescription.MemberOnly || isPet;
            if (isNonPurchasableItem)
            {
                // Greyed-out non-purchasable items get the disabled background (member or
                // non-member by the player's subscription) if member-only, otherwise NotAvailable.
                if (greyOut && itemDescription.IsNcItem())
                {
                    if (itemDescription.MemberOnly)
                    {
                        if (GameFlow.Subscribe)
                        {
                            backgroundIndex = (int)BackgroundItemTexture.MemberDisabled;
                            backgroundIndex2 = (int)BackgroundItemTexture.MemberDisabled;
                        }
                        else
                        {
                            backgroundIndex = (int)BackgroundItemTexture.NonMemberDisabled;
                            backgroundIndex2 = (int)BackgroundItemTexture.NonMemberDisabled;
                        }
                    }
                    else
                    {
                        backgroundIndex = (int)BackgroundItemTexture.NotAvailable;
                        backgroundIndex2 = (int)BackgroundItemTexture.NotAvailable;
                    }
                }                
                else if (greyOut && itemDescription.IsBananaItem())
                { 
                    if (itemDescription.MemberOnly)
                    {
                        if (GameFlow.Subscribe)
                        {
                            backgroundIndex = (int)BackgroundItemTexture.MemberDisabled;
                            backgroundIndex2 = (int)BackgroundItemTexture.MemberDisabled;
                        }
                        else
                        {
                            backgroundIndex = (int)BackgroundItemTexture.NonMemberDisabled;
                            backgroundIndex2 = (int)BackgroundItemTexture.NonMemberDisabled;
                        }
                    }
                    else
                    {
                        backgroundIndex = (int)BackgroundItemTexture.NotAvailable;
                        backgroundIndex2 = (int)BackgroundItemTexture.NotAvailable;
                    }
                }                
                else if (itemDescription.IsBananaItem())
                {
                    // Example: an ungreyed banana pet, not member-only, gets GiftNotAvailable with
                    // NotAvailable as its secondary, so the gift button is hidden below.
                    if (itemDescription.IsPet() || itemDescription.CategoryId == ItemCategory.PET_FOOD || itemDescription.MemberOnly)
                    {
                        if (itemDescription.MemberOnly)
                        {
                            if (GameFlow.Subscribe)
                            {
                                backgroundIndex = (int)BackgroundItemTexture.MemberGiftNotAvailable;
                                backgroundIndex2 = (int)BackgroundItemTexture.MemberDisabled;
                            }
                            else
                            {
                                backgroundIndex = (int)BackgroundItemTexture.NonMemberGiftNotAvailable;
                                backgroundIndex2 = (int)BackgroundItemTexture.NonMemberDisabled;
                            }
                        }
                        else
                        {
                            backgroundIndex = (int)BackgroundItemTexture.GiftNotAvailable;
                            backgroundIndex2 = (int)BackgroundItemTexture.NotAvailable;
                        }
                    }
                }
                // Provisional; the check just below sets the final gift button visibility from the
                // chosen background.
                vendorItem.GiftButton.SetDisplay(itemDescription.IsNcItem());
            }
            
            // Every unavailable or disabled background hides the gift button; every other
            // background shows it.
            if (backgroundIndex == (int)BackgroundItemTexture.GiftNotAvailable ||
                backgroundIndex == (int)BackgroundItemTexture.MemberGiftNotAvailable ||
                backgroundIndex == (int)BackgroundItemTexture.NotAvailable ||
                backgroundIndex == (int)BackgroundItemTexture.NonMemberGiftNotAvailable ||
                backgroundIndex == (int)BackgroundItemTexture.MemberDisabled ||
                backgroundIndex == (int)BackgroundItemTexture.NonMemberDisabled)
            {
                vendorItem.GiftButton.SetDisplay(false);
            }
            else
            {
                vendorItem.GiftButton.SetDisplay(true);
            }

            Texture2D backgroundTexture1 = null;
            Texture2D backgroundTexture2 = null;
            Texture2D overTexture = null;
            Texture2D clickTexture = null;

            // ZenveLin items use the ZenveLin backgrounds and premium hover and click textures;
            // every other currency uses the banana set.
            if (_listItems[aItemListTypeAsInt][i].Currency == CurrencyType.ZENVELIN)
            {
                backgroundTexture1 = BackgroundItemZenveLin[backgroundIndex];
                backgroundTexture2 = BackgroundItemZenveLin[backgroundIndex2];
                overTexture = ItemMouseOverAndClick[(int)ItemMouseOverAndClickTexture.PremiumMouseClick];
                clickTexture = ItemMouseOverAndClick[(int)ItemMouseOverAndClickTexture.PremiumMouseOver];
            }
            else
            {
                backgroundTexture1 = BackgroundItemBananas[backgroundIndex];
                backgroundTexture2 = BackgroundItemBananas[backgroundIndex2];
                overTexture = ItemMouseOverAndClick[(int)ItemMouseOverAndClickTexture.NormalMouseClick];
                clickTexture = ItemMouseOverAndClick[(int)ItemMouseOverAndClickTexture.NormalMouseOver];
            }


            // Prices come from the list entry itself; the secondary background is the last
            // argument.
            vendorItem.SetItemPrice(_listItems[aItemListTypeAsInt][i].Currency, _listItems[aItemListTypeAsInt][i].GetPrice(),
                backgroundTexture1, overTexture,
                clickTexture, backgroundTexture2);

            vendorItem.BroadcastMessage("SetItem", itemDescription, SendMessageOptions.DontRequireReceiver);

            vendorItem.SetItemName(itemDescription.ItemName);
            vendorItem.ItemSelection.GetComponent<UIMouseEventsHandler>().SetDragInfo(GameFlow.IconBankManager.GetItemIcon(itemDescription.PrefabName), itemDescription.ItemId.ToString());
            // Zero means no flashing request; a match flashes the preview icon 12 times between
            // white and a quarter-alpha white.
            if (indexToOpenAt != 0 && itemDescription.ItemId == indexToOpenAt)
            {
                _flashingLabel = vendorItem.GetPreviewIconLabel();
                _flashingLabel.StartFlashing(12, UnityEngine.Color.white, new UnityEngine.Color(1f, 1f, 1f, 0.25f), 0.25f, false, false, null);
            }
            vendorItem.SetItemPreviewIcon(GameFlow.IconBankManager.GetItemIcon(itemDescription.PrefabName), itemDescription.RarityId, itemDescription.LevelRequired, itemDescription.Tribe, itemDescription.ItemId.ToString(), -1);
            // Non-member disabled or gift-unavailable items get a grey icon, all others white.
            if (backgroundIndex == (int)BackgroundItemTexture.NonMemberGiftNotAvailable || backgroundIndex == (int)BackgroundItemTexture.NonMemberDisabled)
            {
                vendorItem.GetPreviewIconLabel().SetColor(Color.gray);
            }
            else
            {
                vendorItem.GetPreviewIconLabel().SetColor(Color.white);
            }

            vendorItem.ItemSelection.ButtonSelection(_listIdSelected.Contains(itemDescription.ItemId.ToString()));
            // Subscribers never see the member lock; others see it on member-only items.
            if(GameFlow.Subscribe)
            {
                vendorItem.SetMemberPetLockIcon(false);
            }
            else
            {
                vendorItem.SetMemberPetLockIcon(itemDescription.MemberOnly);
            }

            ++itemIndexDisplay;

            TradeItemObjectForTrackingOld trackingObject = TradeItemObjectForTrackingOld.packageItemTracking(itemDescription);
            tradeObjects.Add(trackingObject);
        }

        // Skipped on refresh redraws and when no vendor is set.
        if (!refresh && _currentVendor != null)
        {
            Omniture.LogOmniture("MQStats.viewProducts", _currentVendor.GoId, _currentVendor.VendorId, JsonMapper.ToJson(tradeObjects));
        }

        // Arrows appear only when the list doesn't fit on one page, e.g. 7 items with 6 per page.
        _nextButton[aItemListTypeAsInt].SetDisplay(_listItems[aItemListTypeAsInt].Count > _displayedPerPage[aItemListTypeAsInt]);
        _prevButton[aItemListTypeAsInt].SetDisplay(_nextButton[aItemListTypeAsInt].GetDisplay());

        if (_pageCountLabel[aItemListTypeAsInt] != null)
        {
            // Never below 1, so an empty list reads as page 1 of 1; 14 items at 6 per page gives 3
            // pages.
            int pageCount = Math.Max((int)Math.Ceiling((float)_listItems[aItemListTypeAsInt].Count / _displayedPerPage[aItemListTypeAsInt]), 1);
            _pageCountLabel[aItemListTypeAsInt].SetText(string.Format(_pageCount, _currentPage[aItemListTypeAsInt] + 1, pageCount));
        }
    }

    //If there is a request to open at a specific page return the index, else return 0
    protected virtual int OpenAtSpecificPage(int indexSection)
    {
        // Base version has no request and returns 0; DrawVendorItems compares the result with item
        // ids and flashes the slot showing that id.
        return 0;
    }

    /// <summary>
    /// Hides all cart slots and fills those of the current page with the item icon, an icon button
    /// sending Equip with the item id and a remove button sending Remove with the slot position.
    /// </summary>
    private void DrawShoppingCartItems()
    {
        int itemIndexDisplay = 0;
        int aItemListTypeAsInt = (int)ItemListType.ShoppingItems;

        for (int i = 0; i < _displayedPerPage[aItemListTypeAsInt]; ++i)
        {
            _shoppingItem[i].SetDisplay(false);
        }

        // Same page window as the vendor grids: page * 8 up to the end of that page or of the
        // list.
        for (int i = _currentPage[aItemListTypeAsInt] * _displayedPerPage[aItemListTypeAsInt]; i < ((_currentPage[aItemListTypeAsInt] + 1) * _displayedPerPage[aItemListTypeAsInt]); i++)
        {
            if (i >= _listItems[aItemListTypeAsInt].Count)
            {
                break;
            }
            Texture2D itemTexture = GameFlow.IconBankManager.GetItemIcon(_listItems[aItemListTypeAsInt][i].PrefabName);

            //SET UP BUTTONS
            UIButton [] allButtons = _shoppingItem[itemIndexDisplay].transform.GetComponentsInChildren<UIButton>();

            UIButton iconButton = null;
            UIButton removeButton =null;

            // Each cart slot needs at least two buttons; the one named like "ItemIconButton" is
            // the icon and the other the remove button, whatever their order.
            if(allButtons[0].name.Contains("ItemIconButton"))
            {
                iconButton = allButtons[0];
            }
            else
            {
                removeButton = allButtons[0];
            }

            if(allButtons[1].name.Contains("ItemIconButton"))
            {
                iconButton = allButtons[1];
            }
            else
            {
                removeButton = allButtons[1];
            }

            // Renamed "ItemIconButton" plus slot number, which PostProcessInspectorContent matches
            // to add the price line.
            iconButton.SetName("ItemIconButton"+itemIndexDisplay);
            iconButton.MessageOnClick = "Equip";
            iconButton.MessageDataOnClick = _listItems[aItemListTypeAsInt][i].ItemId.ToString();
            

            UILabel nameLabel = _shoppingItem[itemIndexDisplay].transform.GetComponentInChildren<UILabel>();
            nameLabel.ChangeNormalBackground(itemTexture);

            removeButton.SetName("RemoveButton" + itemIndexDisplay);
            // The data is the slot position on this page, not the list index; Remove adds the page
            // offset back.
            removeButton.MessageOnClick = "Remove";
            removeButton.MessageDataOnClick = itemIndexDisplay.ToString();

            iconButton.GetComponent<UIItemInspector>().SetItem(_listItems[aItemListTypeAsInt][i],itemTexture);
            
            iconButton.ButtonSelection(_listIdSelected.Contains(_listItems[aItemListTypeAsInt][i].ItemId.ToString()));

            _shoppingItem[itemIndexDisplay].SetDisplay(true);
            allButtons[0].SetDisplay(true);
            allButtons[1].SetDisplay(true);

            ++itemIndexDisplay;
        }

        // Arrows show once the cart reaches the page size, e.g. exactly 8 items.
        _nextButton[aItemListTypeAsInt].SetDisplay(_listItems[aItemListTypeAsInt].Count >= _displayedPerPage[aItemListTypeAsInt]);
        _prevButton[aItemListTypeAsInt].SetDisplay(_nextButton[aItemListTypeAsInt].GetDisplay());
    }

    /// <summary>
    /// Removes the cart entry in the clicked slot, un-greys it in the grids if it is unique and not
    /// owned, logs it, steps back a page when the current page is left empty, and refreshes totals
    /// and slots.
    /// </summary>
    private void Remove(string indexString)
    {
        int aItemListTypeAsInt = (int)ItemListType.ShoppingItems;

        GameFlow.HUDWindow.PlayUISound("OnSelect");
        int itemIndexDisplay = int.Parse(indexString);

        // Example: page 1, 8 per page, slot 2 gives list index 10.
        ItemDescription remove = _listItems[aItemListTypeAsInt][(_currentPage[aItemListTypeAsInt] * _displayedPerPage[aItemListTypeAsInt]) + itemIndexDisplay];

        if (remove.UniqueInInventory && !GameGlobals.CharacterInfos.HasItem(remove))
        {
            ToggleGreyOutItem(remove, false);
        }

        // Removes the first entry equal to the one found, then logs the removal.
        _listItems[aItemListTypeAsInt].Remove(remove);
        TradeItemObjectForTrackingOld trackingObject = TradeItemObjectForTrackingOld.packageItemTracking(remove);
        Omniture.LogOmniture("MQStats.removeProduct", JsonMapper.ToJson(trackingObject));

        // Example: 9 items on page 1, removing the ninth leaves 8, so 1 * 8 >= 8 steps back to
        // page 0; page 0 never goes lower.
        if (_currentPage[aItemListTypeAsInt] * _displayedPerPage[aItemListTypeAsInt] >= _listItems[aItemListTypeAsInt].Count)
        {
            _currentPage[aItemListTypeAsInt]--;
            if (_currentPage[aItemListTypeAsInt] < 0)
            {
                _currentPage[aItemListTypeAsInt] = 0;
            }
        }

        _buyAllButton.SetDisplay(_listItems[aItemListTypeAsInt].Count > 0);
        SetPrice();
        DrawShoppingCartItems();
    }

    /// <summary>
    /// The banana counter is capped for display by the GameFlow limits passed here.
    /// </summary>
    private void UpdateCash(int cashAmount)
    {
        _bananaCash.SetText(GameFlow.GetFormattedCount(cashAmount, GameFlow.MAX_VISUAL_BANANA_COUNT, GameFlow.MAX_VISUAL_BANANA_INDICATOR));
    }

    private void UpdateZenveLin(int zenveLinAmount)
    {
        _zenveLinLabel.SetText(GameFlow.GetFormattedCount(zenveLinAmount));
    }

    /// <summary>
    /// Adds one item to the cart from a slot's cart button or a drop, checking member-only and
    /// locked-store rules, refusing greyed-out items silently, greying out unique ones, then
    /// logging, notifying the tutorial and refreshing totals and slots.
    /// </summary>
    protected void Proceed(string ItemId)
    {
        int id = int.Parse(ItemId);

        ItemDescription item = GameGlobals.ItemHandler.GetItemFromId(id);

        // Member-only items for non-members open the item popup, except at a pet vendor.
        if (item.MemberOnly && !GameFlow.Subscribe && !isVendorSellPet())
        {
            GameFlow.ContextualPopup.OpenItem(item);
        }
        else if (!_lockedStore || (isVendorSellPet() && (item.IsNcItem() || item.CategoryId == ItemCategory.PET_FOOD || (item.IsBananaItem() && !item.MemberOnly))))
        {
            // A locked pet store still accepts NC items, pet food and non-member banana items;
            // anything else goes to the item popup in the else branch.
            int shoppingCartIndex = (int)ItemListType.ShoppingItems;

            if (ShouldItemBeGreyedOut(item))
            {
                return;
            }

            GameFlow.HUDWindow.PlayUISound("OnAddtocart");
            if (item != null)
            {
                // A unique item being previewed is toggled off the preview (EquipItem on a
                // selected item undoes it) before it is greyed out.
                if (item.UniqueInInventory == true)
                {
                    if (_listIdSelected.Contains(ItemId))
                    {
                        EquipItem(ItemId, false);
                    }

                    ToggleGreyOutItem(item, true);
                }

                _listItems[shoppingCartIndex].Add(item);

                //ANALYTICS (DO NOT REMOVE PLEASE)
                TradeItemObjectForTrackingOld trackingObject = TradeItemObjectForTrackingOld.packageItemTracking(item);
                Omniture.LogOmniture("MQStats.addProduct", JsonMapper.ToJson(trackingObject));
            }

            // Tells the tutorial that an item reached the cart.
            TutorialContextChange("ItemInCart");

            _buyAllButton.SetDisplay(_listItems[shoppingCartIndex].Count > 0);
            // Moves on only when the list goes past the current page; with 8 per page, the ninth
            // item moves page 0 to page 1.
            if ((_currentPage[shoppingCartIndex] + 1) * _displayedPerPage[shoppingCartIndex] < _listItems[shoppingCartIndex].Count)
            {
                _currentPage[shoppingCartIndex]++;
            }

            SetPrice();
            DrawShoppingCartItems();
        }
        else
        {
            GameFlow.ContextualPopup.OpenItem(item);
        }
    }

    /// <summary>
    /// Checks the player can pay for a gift in the item's currency and, if not, shows a
    /// single-button error; otherwise opens the gift card menu with the item, filled in by
    /// OpenMenuGiftCardMenu once it loads.
    /// </summary>
    public void Gift(string itemId)
    {
        GameFlow.HUDWindow.PlayUISound("OnSelect");
        ItemDescription giftItem = GameGlobals.ItemHandler.GetItemFromId(int.Parse(itemId));

        if (giftItem != null)
        {
            if (giftItem.Currency == CurrencyType.BANANAS && GameGlobals.CharacterInfos.PlayerInfos.Character.Cash < giftItem.GetPrice())
            {
                _confirmationWindowType = ConfirmationWindowType.DoNothing;
                _serverResponse = _msgGiftBananaError;

                // Replaces the placeholder in the banana error with the icon tag for index 1.
                _serverResponse = _serverResponse.Replace("<Banana icon>", GetIconString(1));
                GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.VendorIndication,
                                                           gameObject, _serverResponse, GameFlow.HUDWindow.Currency, ConfirmationDefines.ConfirmationButton.No);
                return;
            }

            if (giftItem.Currency == CurrencyType.ZENVELIN && GameGlobals.CharacterInfos.PlayerInfos.Character.ZenveLin < giftItem.GetPrice())
            {
                _confirmationWindowType = ConfirmationWindowType.DoNothing;
                _serverResponse = _msgGiftNCError;

                GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.VendorIndication,
                                                          gameObject, _msgGiftNCError, GameFlow.HUDWindow.Currency, ConfirmationDefines.ConfirmationButton.No);
                return;
            }

            // Removing before adding keeps only one subscription if Gift runs again before the
            // menu loads.
            GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuGiftCardMenu;
            GameFlow.HUDWindow.MenuInstantiateDone += OpenMenuGiftCardMenu;
            GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.GiftCardMenu, giftItem);
        }
    }

    /// <summary>
    /// One-shot handler: when the gift card menu exists it removes itself and hands the item plus
    /// the current vendor's ids to the gifting card as a banana shop gift.
    /// </summary>
    void OpenMenuGiftCardMenu(string menuOpened, object data)
    {
        if (menuOpened == GameFlow.HUDWindow.GiftCardMenu.MenuName)
        {
            GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuGiftCardMenu;

            var itemDescription = data as ItemDescription;

            if (itemDescription != null)
            {
                if (Debug.isDebugBuild)
                {
                    Debug.Log(("OpenMenuGiftCard " + _currentVendor.VendorId));
                }

                UIGiftingCard uiGiftingCard = GameFlow.HUDWindow.GiftCardMenu.Menu.GetComponent<UIGiftingCard>();
                uiGiftingCard.GiftingContext = GiftingContext.BananaShop;
                uiGiftingCard.GiftVendorId = _currentVendor.VendorId;
                uiGiftingCard.GiftItem = itemDescription;
                uiGiftingCard.GiftVendorGoId = _currentVendor.GoId;
            }
        }
    }

    /// <summary>
    /// Sums the cart per currency, writes both totals in red when the player cannot pay that
    /// currency, and when any total is nonzero starts the background transition once and delays the
    /// total display by 0.4 s.
    /// </summary>
    private void SetPrice()
    {
        int aItemListTypeAsInt = (int)ItemListType.ShoppingItems;

        int totalBalance = 0;
        for (int i = 0; i < _listItems[aItemListTypeAsInt].Count; i++)
        {
            if (_listItems[aItemListTypeAsInt][i].Currency == CurrencyType.BANANAS)
            {
                totalBalance += _listItems[aItemListTypeAsInt][i].GetPrice();
            }
        }
        _totalLabel.SetText(GameFlow.GetFormattedCount(totalBalance));
        // Example: cart items of 100 and 250 bananas with 300 cash give 350 in red.
        _totalLabel.Style.normal.textColor =
            GameGlobals.CharacterInfos.PlayerInfos.Character.Cash < totalBalance ? Color.red : Color.white;


        int totalZenvelinBalance = 0;
        for (int i = 0; i < _listItems[aItemListTypeAsInt].Count; i++)
        {
            if (_listItems[aItemListTypeAsInt][i].Currency == CurrencyType.ZENVELIN)
            {
                totalZenvelinBalance += _listItems[aItemListTypeAsInt][i].GetPrice();
            }
        }
        _totalZenveLinLabel.SetText(GameFlow.GetFormattedCount(totalZenvelinBalance));
        _totalZenveLinLabel.Style.normal.textColor = GameGlobals.CharacterInfos.PlayerInfos.Character.ZenveLin < totalZenvelinBalance ? Color.red : Color.white;

        // An all-free or empty cart leaves the display timer as it was.
        if(totalBalance != 0 ||
            totalZenvelinBalance != 0)
        {
            if (_priceDisplayed == false)
            {
                _priceDisplayed = true;
                _backGroundShopping.SendMessage("SetTransition", false, SendMessageOptions.DontRequireReceiver);
            }
            _displayPriceTime = Time.time + 0.4f;
        }
    }

    /// <summary>
    /// Handles the buy button. An empty cart quits, after a confirmation if previews are still
    /// selected; otherwise it checks levels and both balances and opens one confirmation whose text
    /// and _confirmationWindowType match the first problem found or the success message.
    /// </summary>
    public void BuyAll()
    {
        int shoppingCartIndex = (int)ItemListType.ShoppingItems;

        int quantity = _listItems[shoppingCartIndex].Count;

        // With nothing in the cart and nothing previewed the menu just closes.
        if (quantity == 0)
        {
            if (_listIdSelected.Count == 0)
            {
                GameFlow.HUDWindow.QuitMenu(_uiMenu);
            }
            else
            {
                _serverResponse = _msgQuitItemSelected;
                _confirmationWindowType = ConfirmationWindowType.QuitTrading;
                GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.Vendor,
                                                           gameObject, _msgQuitItemSelected, null);
            }
            return;
        }

        bool levelOk = true;
        ConfirmationDefines.ConfirmationTypes cType = ConfirmationDefines.ConfirmationTypes.Vendor;
        ConfirmationDefines.ConfirmationButton cButton = ConfirmationDefines.ConfirmationButton.Nothing;

        // One item above the player's level is enough to ask the low-level question.
        for (int i = 0; i < quantity; ++i)
        {
            if (!GameGlobals.CharacterInfos.HasLevelNeeded(_listItems[shoppingCartIndex][i]))
            {
                levelOk = false;
                break;
            }
        }

        int totalBalance = 0;
        int totalZenvelinBalance = 0;
        // Totals are summed per currency; items in any other currency add nothing.
        for (int i = 0; i < quantity; ++i)
        {
            if (_listItems[shoppingCartIndex][i].Currency == CurrencyType.BANANAS)
            {
                totalBalance += _listItems[shoppingCartIndex][i].GetPrice();
            }
            else if (_listItems[shoppingCartIndex][i].Currency == CurrencyType.ZENVELIN)
            {
                totalZenvelinBalance += _listItems[shoppingCartIndex][i].GetPrice();
            }
        }

        // Each short balance plays the error sound and starts its label bounce from 7 below rest;
        // both can bounce at once.
        if (GameGlobals.CharacterInfos.PlayerInfos.Character.Cash < totalBalance)
        {
            GameFlow.HUDWindow.PlayUISound("OnBuyError");
            _totalLabel.RenderWindow.WindowParams.y = _totalLabelPosY - 7;
            _bounceAnimIndex = 1;
        }

        if (GameGlobals.CharacterInfos.PlayerInfos.Character.ZenveLin < totalZenvelinBalance)
        {
            GameFlow.HUDWindow.PlayUISound("OnBuyError");
            _totalZenveLinLabel.RenderWindow.WindowParams.y = _totalNCLabelPosY - 7;
            _bounceNCAnimIndex = 1;
        }


        // Order of checks: bananas short, then NC short, then low level not yet accepted, else
        // success, so one message is shown even when several apply.
        if (GameGlobals.CharacterInfos.PlayerInfos.Character.Cash < totalBalance)
        {
            _confirmationWindowType = ConfirmationWindowType.DoNothing;
            _serverResponse = _msgBananaError;
        }
        else if (GameGlobals.CharacterInfos.PlayerInfos.Character.ZenveLin < totalZenvelinBalance)
        {
            _confirmationWindowType = ConfirmationWindowType.DoNothing;
            _serverResponse = _msgNcError;
            cType = ConfirmationDefines.ConfirmationTypes.ZenveLin;

            // Unregistered players short of NC get the registration popup instead of a
            // confirmation and BuyAll stops here.
            if (!GameGlobals.CharacterInfos.PlayerInfos.Character.Registered)
            {
                GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.RegisterFromPremium, false);
                Omniture.LogOmniture("MQStats.trackRegisterPopup", "premium");
                return;
            }
            else
            {
                Omniture.LogOmniture("MQStats.trackNCPopup");
            }
        }
        else if (!levelOk && !_lowLevelQuestionAccepted)
        {
            // ValidateAgain makes acceptance set _lowLevelQuestionAccepted and run BuyAll again.
            _confirmationWindowType = ConfirmationWindowType.ValidateAgain;
            _serverResponse = _msgLowLevel;
        }
        else
        {
            // The accepted low-level answer is used up here, so the next purchase asks again.
            _lowLevelQuestionAccepted = false;
            _confirmationWindowType = ConfirmationWindowType.SuccessfulBuy;

            if (totalBalance > 0 || totalZenvelinBalance > 0)
            {
                _serverResponse = quantity > 1 ? _msgConfirmBuy : _msgConfirmBuy1Item;

                if (Debug.isDebugBuild)
                {
                    Debug.Log("_serverResponse " + _serverResponse);
                }

                // The confirm text needs both markers present, since the section between them is
                // cut out by their positions; that section is removed when either total is 0.
                string ANDMarker = "<AND_MARKER>";
                string ANDMarkerEnd = "</AND_MARKER>";

                int ANDMarkerIndex = _serverResponse.IndexOf(ANDMarker);
                int ANDMarkerEndIndex = _serverResponse.IndexOf(ANDMarkerEnd);

                string sectionToRemove = _serverResponse.Substring(ANDMarkerIndex, (ANDMarkerEndIndex - ANDMarkerIndex) + ANDMarkerEnd.Length);

                if (totalBalance > 0)
                {
                    _serverResponse = _serverResponse.Replace("<BANANA_PRICE>", GameFlow.GetFormattedCount(totalBalance) + GetIconString(1));
                }
                else
                {
                    // Example: 150 bananas and 0 NC gives "150" plus the banana icon, an empty NC
                    // price and no joining section.
                    _serverResponse = _serverResponse.Replace("<BANANA_PRICE>", string.Empty);
                    _serverResponse = _serverResponse.Replace(sectionToRemove, string.Empty);
                }

                if (totalZenvelinBalance > 0)
                {
                    _serverResponse = _serverResponse.Replace("<NC_PRICE>", GameFlow.GetFormattedCount(totalZenvelinBalance) + " NC");
                }
                else
                {
                    _serverResponse = _serverResponse.Replace("<NC_PRICE>", string.Empty);
                    _serverResponse = _serverResponse.Replace(sectionToRemove, string.Empty);
                }

                // Any marker tags left after a two-currency total are stripped, keeping the text
                // between them.
                _serverResponse = _serverResponse.Replace(ANDMarker, string.Empty);
                _serverResponse = _serverResponse.Replace(ANDMarkerEnd, string.Empty);

            }
            else
            {
                // A cart whose totals are both 0 gets the free-purchase text, chosen by item
                // count.
                _serverResponse = quantity > 1 ? _msgConfirmBuyFree : _msgConfirmBuyFree1Item;
            }
        }

        // A cash error needs only a single No button. The NC error keeps the ZenveLin window type
        // so that accepting it leads to buying NC in OnConfirmation.
        if (_confirmationWindowType == ConfirmationWindowType.DoNothing && _serverResponse != _msgNcError)
        {
            cType = ConfirmationDefines.ConfirmationTypes.VendorIndication;
            cButton = ConfirmationDefines.ConfirmationButton.No;
        }

        // Opens with the chosen type and button set; the answer comes back through OnConfirmation.
        GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(cType, gameObject, _serverResponse, GameFlow.HUDWindow.Currency, cButton);

        // Unregistered players are logged as seeing a purchase popup, whatever message was shown.
        if (GameGlobals.CharacterInfos != null &&
            GameGlobals.CharacterInfos.PlayerInfos != null &&
            !GameGlobals.CharacterInfos.PlayerInfos.Character.Registered)
        {
            Omniture.LogOmniture("MQStats.trackRegisterPopup", "purchase");
        }
    }

    /// <summary>
    /// Reacts to confirmation answers: for Vendor and VendorIndication windows it closes the window
    /// and, if accepted, acts on _confirmationWindowType; for the ZenveLin window it closes it and,
    /// if accepted, leaves the shop for the ZenveLin purchase.
    /// </summary>
    public void OnConfirmation(ConfirmationDefines.ConfirmationAnswer answer)
    {
        int aItemListTypeAsInt = (int)ItemListType.ShoppingItems;

        if (answer.ConfirmationType == ConfirmationDefines.ConfirmationTypes.Vendor || answer.ConfirmationType == ConfirmationDefines.ConfirmationTypes.VendorIndication)
        {
            if (answer.IsAccepted)
            {
                GameFlow.HUDWindow.ConfirmationManager.CloseConfirmationWindow(answer.ConfirmationType);
                switch (_confirmationWindowType)
                {
                    case ConfirmationWindowType.SuccessfulBuy:
                        List<TradeItemObjectForTrackingOld> tradeObjects = new List<TradeItemObjectForTrackingOld> { };
                        bool zenveLinItem = false;

                        // Groups cart entries by item id into quantities; a cart of A, A, B
                        // becomes {A: 2, B: 1}, and the currency of each id is noted at its first
                        // entry.
                        Dictionary<int, int> sellItem = new Dictionary<int, int>();
                        Dictionary<int, CurrencyType> sellItemCurrency = new Dictionary<int, CurrencyType>();
                        for (int i = 0; i < _listItems[aItemListTypeAsInt].Count; ++i)
                        {
                            if (sellItem.ContainsKey(_listItems[aItemListTypeAsInt][i].ItemId) == true)
                            {
                                sellItem[_listItems[aItemListTypeAsInt][i].ItemId]++;
                            }
                            else
                            {
                                sellItem.Add(_listItems[aItemListTypeAsInt][i].ItemId, 1);
                                sellItemCurrency.Add(_listItems[aItemListTypeAsInt][i].ItemId, _listItems[aItemListTypeAsInt][i].Currency);
                                if (_listItems[aItemListTypeAsInt][i].Currency == CurrencyType.ZENVELIN)
                                {
                                    zenveLinItem = true;
                                }
                            }

                            //ANALYTICS (DO NOT REMOVE PLEASE)
                            TradeItemObjectForTrackingOld trackingObject = TradeItemObjectForTrackingOld.packageItemTracking(_listItems[aItemListTypeAsInt][i]);
                            tradeObjects.Add(trackingObject);

                            // Each cart entry that is an NC pet adds to the count CloseMenu
                            // compares against the count taken at Start.
                            if (GameFlow.InventoryManager.IsNcPet(_listItems[aItemListTypeAsInt][i]))
                            {
                                ++_numberOfNcPetsAfterPurchase;
                            }
                        }

                        // When the cart has a ZenveLin item and the eWallet check fails, only an
                        // error notice is shown and nothing is bought.
                        if (!GameFlow.DebugToolsManager.IsEwalletActive() && zenveLinItem)
                        {
                            GameGlobals.Notifier.Notify(GameError.Code.SERVICE_EWALLET);
                        }
                        else
                        {
                            // After sending the purchase, logs it, tells the tutorial, queues
                            // registration for unregistered players and marks the menu to close in
                            // Update.
                            BuyItems(sellItem);
                            GameFlow.HUDWindow.PlayUISound("OnBuy");
                            
                            if (_currentVendor != null)
                            {
                                Omniture.LogOmniture("MQStats.buyProducts", _currentVendor.GoId, _currentVendor.VendorId, JsonMapper.ToJson(tradeObjects), false);
                            }
                                
                            TutorialContextChange("BuySucced");
                            if (!GameGlobals.CharacterInfos.PlayerInfos.Character.Registered)
                            {
                                GameFlow.HUDWindow.QueueMenuToOpen(GameFlow.HUDWindow.RegisterFromPurchase, false);
                            }
                            _quitTrading = true;
                        }
                        break;
                    // Quitting is also deferred to Update.
                    case ConfirmationWindowType.QuitTrading:
                        _quitTrading = true;
                        break;
                    case ConfirmationWindowType.DoNothing:
                        break;
                    case ConfirmationWindowType.ValidateAgain:
                        if (Debug.isDebugBuild)
                        {
                            Debug.Log("5");
                        }
                        // Re-runs BuyAll with the flag set, so the level check passes and a later
                        // message follows.
                        _lowLevelQuestionAccepted = true;
                        BuyAll();
                        break;
                }
            }
            else
            {
                GameFlow.HUDWindow.ConfirmationManager.CloseConfirmationWindow(answer.ConfirmationType);
            }
        }
        else if (answer.ConfirmationType == ConfirmationDefines.ConfirmationTypes.ZenveLin)
        {
            // The ZenveLin window is closed whether or not it was accepted.
            GameFlow.HUDWindow.ConfirmationManager.CloseConfirmationWindow(answer.ConfirmationType);
            if (answer.IsAccepted)
            {
                GameFlow.HUDWindow.QuitMenu(_uiMenu);
                GameFlow.HUDWindow.GetZenveLin();
            }
        }
        else
        {
            // Any other confirmation type is only logged.
            Debug.LogWarning("OnConfirmation for type " + answer.ConfirmationType + " is not handled.");
        }
    }

    /// <summary>
    /// Coroutine that waits one frame and then opens the configured logout address.
    /// </summary>
    private IEnumerator Logout()
    {
        yield return null;
        Application.OpenURL(Configuration.LogoutUrl);
    }
    #endregion display
    #region processResult
    /// <summary>
    /// Turns a numeric result into a message (0 updates the counters and leaves the message empty,
    /// negative codes get fixed texts), plays the success or error sound and opens the message
    /// menu, filled by OpenMenuLoadedConfirmation.
    /// </summary>
    private void GetInteractionResult(int result)
    {
        _serverResponse = string.Empty;
        switch (result)
        {
            case 0:
                UpdateCash(GameGlobals.CharacterInfos.PlayerInfos.Character.Cash);
                UpdateZenveLin(GameGlobals.CharacterInfos.PlayerInfos.Character.ZenveLin);
                break;
            case -1:
                _serverResponse = "Invalid Vendor ID";
                break;
            case -2:
                _serverResponse = "Invalid Item ID";
                break;
            case -3:
                _serverResponse = "Not Enough Cash";
                break;
            case -4:
                _serverResponse = "Not Enough Reputation";
                break;
            case -5:
                _serverResponse = "Cash Error";
                break;
            case -6:
                _serverResponse = "Not Enough Item";
                break;
            case -7:
                _serverResponse = "Not For Sale";
                break;
            case -8:
                _serverResponse = "Not For Buy";
                break;
        }

        // Any nonzero result, including codes not listed above, plays the error sound.
        if (result != 0)
            GameFlow.HUDWindow.PlayUISound("OnBuyError");
        else
            GameFlow.HUDWindow.PlayUISound("OnBuy");

        GameFlow.HUDWindow.MenuInstantiateDone += OpenMenuLoadedConfirmation;
        GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.Message);
    }

    /// <summary>
    /// One-shot menu-loaded handler: in the message menu it shows _serverResponse, or closes the
    /// menu when there is no text; in the confirmation menu it sets the type, hides "No" for
    /// DoNothing and swaps in the banana icon.
    /// </summary>
    public void OpenMenuLoadedConfirmation(string menuToOpen, object data)
    {
        // Removed before checking which menu loaded, so only the first menu loaded after
        // subscribing is handled.
        GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuLoadedConfirmation;
        if (menuToOpen == GameFlow.HUDWindow.Message.MenuName)
        {
            UILabel label = GameFlow.HUDWindow.Message.Menu.transform.GetComponentInChildren<UILabel>();
            // An empty response, as after a successful result, closes the message menu at once.
            if ((bool)label && !string.IsNullOrEmpty(_serverResponse))
            {
                label.SetText(_serverResponse);
                UITransitionHandler trans = GameFlow.HUDWindow.Message.Menu.GetComponent<UITransitionHandler>();
                trans.SetTransition(false);
            }
            else
            {
                GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.Message);
            }
        }
        else if (menuToOpen == GameFlow.HUDWindow.ConfirmationMsg.MenuName)
        {
            UIConfirmation confirmation = GameFlow.HUDWindow.ConfirmationMsg.Menu.GetComponent<UIConfirmation>();

            ConfirmationDefines.ConfirmationTypes type = ConfirmationDefines.ConfirmationTypes.Vendor;
            if (_confirmationWindowType == ConfirmationWindowType.DoNothing)
            {
                type = ConfirmationDefines.ConfirmationTypes.VendorIndication;
                confirmation.transform.FindChild("No").GetComponent<UIButton>().SetDisplay(false);
            }

            UIText text = confirmation.transform.FindChild("Title").GetComponent<UIText>();
            // A texture new to the title is added and indexed by the list count after adding; one
            // already present is indexed by its position.
            if (_serverResponse.Contains("<Banana icon>"))
            {
                int iconIndex = 0;
                if (!text.IconTextures.Contains(GameFlow.HUDWindow.Currency[0]))
                {
                    text.IconTextures.Add(GameFlow.HUDWindow.Currency[0]);
                    iconIndex = text.IconTextures.Count;
                }
                else
                {
                    iconIndex = text.IconTextures.IndexOf(GameFlow.HUDWindow.Currency[0]);
                }

                _serverResponse = _serverResponse.Replace("<Banana icon>", GetIconString(iconIndex));
            }
            confirmation.SetStats(gameObject, type, _serverResponse, null);
        }
    }
    #endregion processResult

    #region updateBuyingTab

    /// <summary>
    /// Loads a vendor into the buy view: quits on null, stores status and vendor, sets page size
    /// and background, runs Init or Reinitialize, appends the vendor's regular, special and
    /// backstore items, sorts the first two, and sets name, icon, lock state and idol zone before
    /// drawing.
    /// </summary>
    public void UpdateVendorList(Vendor vendor, NPCController.NPCStatus npcStatus)
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("vendor : " + vendor + " npcStatus : " + npcStatus);
        }

        if (vendor == null)
        {
            GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.Trade2NPC);
            return;
        }

        _vendorStatus = npcStatus;
        
        _currentVendor = vendor;
        Texture2D newBackgroundTexture = GetBackgroundTexture(vendor);

        // Must come before Init, which only sets its default 6 when this is still 0.
        _displayedPerPage[0] = GetNumberOfRegularItemsPerPage(vendor);

        // On a first load Init builds everything; later loads call the overridable Reinitialize,
        // which does nothing here.
        if (!_init)
        {
            Init();
        }
        else
        {
            Reinitialize();
        }
        
        _background.Style.normal.background = newBackgroundTexture;


        // Items are appended, not replaced; Init creates the lists empty and ResetItems clears
        // them.
        foreach (KeyValuePair<int, ItemDescription> iter in vendor.ItemList)
        {
            ItemDescription item = iter.Value;
            _listItems[0].Add(item); // kItemType = 0
        }

        foreach (KeyValuePair<int, ItemDescription> iter in vendor.DiscountItemList)
        {
            ItemDescription item = iter.Value;
            _listItems[1].Add(item); // kItemSpecialType = 1
        }

        foreach (KeyValuePair<int, ItemDescription> iter in vendor.BackStoreItemList)
        {
            ItemDescription item = iter.Value;
            _listItems[3].Add(item);
        }

        // Only the regular and special lists are sorted; backstore items keep the vendor's order.
        SortItems(_listItems[0]); 
        SortItems(_listItems[1]); 

        // The sibling sell part gets the same vendor so both halves trade with it.
        transform.parent.FindChild("PlayerSellpart").GetComponent<UISell2NPC>().CurrentVendor = vendor;

        _vendorName = transform.parent.FindChild("1_VendorName").GetComponent<UITitle>();
        
        // The icons are indexed by the store statuses (Dialog and up); a quest status (negative) has none.
        if (npcStatus != NPCController.NPCStatus.Unknown && (int)npcStatus >= 0 &&
            GameFlow.TextProcessor.NPCIcon.Length > (int)npcStatus &&
            _currentVendor != null)
        {
            // The leading spaces leave room for the vendor icon, placed 14 units right of the
            // name's x below.
            _vendorName.SetText("        " + _currentVendor.Name);
            _vendorIcon.Style.normal.background = GameFlow.TextProcessor.NPCIcon[(int)npcStatus];

            // A pet vendor is locked for players without a subscription, which limits what ToCart
            // and Proceed accept.
            if (isVendorSellPet())
            {
                _lockedStore = !GameFlow.Subscribe;
            }
            
        }
        else if(_currentVendor != null)
        {
            _vendorName.SetText(_currentVendor.Name);
        }
        
        // A vendor needing no idols hides the idol zone; otherwise the counter reads like "2/5 to
        // open", or "Open" with the backstore button once enough idols are collected.
        if (_currentVendor != null && _currentVendor.NbIdolToAccessBackstore == 0)
        {
            UIContainer zone = transform.FindChild("IdolZone").GetComponent<UIContainer>();
            zone.SetDisplay(false);
        }
        else if (_currentVendor != null)
        {
            _idolCounter.SetText(_currentVendor.CollectedIdol.ToString() + "/" + _currentVendor.NbIdolToAccessBackstore.ToString() + " to open");
            if (_currentVendor.CollectedIdol >= _currentVendor.NbIdolToAccessBackstore)
            {
                _idolCounter.SetText("Open");
                _backstoreButton.SetDisplay(true);
                _lockLabel.Style.normal.background = IdolBackgrounds[1];
            }
            else
            {
                _backstoreButton.SetDisplay(false);
                _lockLabel.Style.normal.background = IdolBackgrounds[0];
            }
        }
        
        _vendorIcon.RenderWindow.WindowParams.x = _vendorName.RenderWindow.WindowParams.x + 14;

        // Only the regular and special lists are drawn; the backstore draws when SwitchBackstore
        // opens it.
        DrawVendorItems(ItemListType.VendorItems);
        DrawVendorItems(ItemListType.SpecialItems);
    }

    /// <summary>
    /// Needs _vendorName, which is set only once UpdateVendorList has run.
    /// </summary>
    public void SetVendorNameManually(string vendorName)
    {
        _vendorName.SetText(vendorName); 
    }

    /// <summary>
    /// Display tutorial window after pet trade is done
    /// </summary>
    /// <param name="menuName">Menu name.</param>
    /// <param name="data">Data.</param>
    public void MenuInstantiateDone(string menuName, object data)
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("UITrade2NPCOld MenuInstantiateDone : " + menuName);
        }

        // Only the companion dialog is handled; the handler then removes itself and fills the
        // dialog with the localized NC pet tutorial lines.
        if (menuName == GameFlow.HUDWindow.CompanionDialog.MenuName)
        {
            GameFlow.HUDWindow.MenuInstantiateDone -= MenuInstantiateDone;

            UIDialogBox uiDialogBox = GameFlow.HUDWindow.CompanionDialog.Menu.GetComponent<UIDialogBox>();

            List<string> stringList = new List<string>();

            if (NcPetTutorialSteps.Count > 0)
            {
                for (int i = 0; i < NcPetTutorialSteps.Count; ++i)
                {
					string line = GameFlow.TutorialMessageXML.GetTutorialMessageLocalization(NcPetTutorialSteps[i]);
					stringList.Add(line);
                }
            }

            uiDialogBox.SetLineConversation(stringList);
            uiDialogBox.InitializeDialogBox(GameFlow.HUDWindow.gameObject, "NC Pets", string.Empty, false, VoiceOverController.VOContext.comp);
        }
    }

    /// <summary>
    /// Overridable sort used for the regular and special lists, using the vendor item sorter.
    /// </summary>
    protected virtual void SortItems(List<ItemDescription> itemList)
    {
        itemList.Sort(new Trade2NPCVendorItemSorterOld());
    }

    /// <summary>
    /// Ends the trade view: after a first NC pet purchase it opens the companion tutorial,
    /// otherwise it tells the vendor object the menu closed. It then restores the zoomed-out camera
    /// and background depth and destroys any previewed pet.
    /// </summary>
    public void CloseMenu()
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("_numberOfNcPetsBeforePurchase : " + _numberOfNcPetsBeforePurchase);
            Debug.Log("_numberOfNcPetsAfterPurchase : " + _numberOfNcPetsAfterPurchase);
        }

        // Opening the tutorial takes the place of the vendor's close notice; the handler is
        // removed and re-added so it is subscribed once.
        if (_numberOfNcPetsBeforePurchase == 0 && _numberOfNcPetsAfterPurchase >= 1)
        {
            GameFlow.HUDWindow.MenuInstantiateDone -= MenuInstantiateDone;
            GameFlow.HUDWindow.MenuInstantiateDone += MenuInstantiateDone;
            GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.CompanionDialog);
        }
        else if (_currentVendor != null)
        {
            GameObject vendor = GameFlow.GetSceneObject(_currentVendor.GoId);
            if (vendor != null)
            {
                vendor.SendMessage("OnMenuClose", null, SendMessageOptions.DontRequireReceiver);
            }
        }

        GameFlow.PaperDollCam.fov = _zoomOutFOV;
        GameFlow.PaperdollCloner.PaperDollBackground.transform.position = new Vector3(GameFlow.PaperdollCloner.PaperDollBackground.transform.position.x, GameFlow.PaperdollCloner.PaperDollBackground.transform.position.y, _backGroundPosZ);

        if (_paperPet != null)
        {
            DestroyImmediate(_paperPet);
        }
    }
    #endregion updateBuyingTab

    /// <summary>
    /// Disabling or quitting drops the event subscriptions made in Start.
    /// </summary>
    protected virtual void OnDisable()
    {
        RemoveDelegateListener();
    }

    protected virtual void OnApplicationQuit()
    {
        RemoveDelegateListener();
    }

    /// <summary>
    /// Removes the three Start subscriptions and the message-menu handler; the HUD may already be
    /// gone at quit, hence the null check.
    /// </summary>
    private void RemoveDelegateListener()
    {
        GameGlobals.CharacterHandler.OnUpdateCash -= OnUpdateCash;
        ExternalInterface.OnZenveLinPurchase -= OnZenveLinPurchase;
        GameFlow.SubscribeStatusUpdated -= SubscribeStatusUpdated;

        if (GameFlow.HUDWindow != null)
        {
            GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuLoadedConfirmation;
        }
    }
    #region UiInputCallBack
    /// <summary>
    /// Paging handler for the four lists; each name moves one page and wraps, from the first page
    /// to the last and from past the last back to 0, then redraws that list.
    /// </summary>
    public void ChangePage(string page)
    {
        // Any flashing preview stops as soon as the player pages.
        StopFlasingButton();
        GameFlow.HUDWindow.PlayUISound("OnSelect");

        switch (page)
        {
            case "PrevBS": // kItemTypeBackstore
                _currentPage[(int)ItemListType.BackstoreItem]--;
                if (_currentPage[(int)ItemListType.BackstoreItem] < 0)
                {
                    // Last page is ceil(count / perPage) - 1; 14 vendor items at 6 per page wraps
                    // from 0 to page 2.
                    _currentPage[(int)ItemListType.BackstoreItem] = (int)(Math.Ceiling((float)_listItems[(int)ItemListType.BackstoreItem].Count / _displayedPerPage[(int)ItemListType.BackstoreItem]) - 1);
                }
                DrawVendorItems(ItemListType.BackstoreItem);
                break;

            case "NextBS": // kItemTypeBackstore
                _currentPage[(int)ItemListType.BackstoreItem]++;
                if (_currentPage[(int)ItemListType.BackstoreItem] >= Math.Ceiling((float)_listItems[(int)ItemListType.BackstoreItem].Count / _displayedPerPage[(int)ItemListType.BackstoreItem]))
                {
                    _currentPage[(int)ItemListType.BackstoreItem] = 0;
                }

                DrawVendorItems(ItemListType.BackstoreItem);
                break;

            case "PrevSpecial": // kSpecialItems
                _currentPage[(int)ItemListType.SpecialItems]--;
                if (_currentPage[(int)ItemListType.SpecialItems] < 0)
                {
                    _currentPage[(int)ItemListType.SpecialItems] = (int)(Math.Ceiling((float)_listItems[(int)ItemListType.SpecialItems].Count / _displayedPerPage[(int)ItemListType.SpecialItems]) - 1);
                }
                DrawVendorItems(ItemListType.SpecialItems);
                break;

            case "NextSpecial": // kSpecialItems
                _currentPage[(int)ItemListType.SpecialItems]++;
                if (_currentPage[(int)ItemListType.SpecialItems] >= Math.Ceiling((float)_listItems[(int)ItemListType.SpecialItems].Count / _displayedPerPage[(int)ItemListType.SpecialItems]))
                {
                    _currentPage[(int)ItemListType.SpecialItems] = 0;
                }
                DrawVendorItems(ItemListType.SpecialItems);
                break;

            case "PrevNormal": // kItemType
                _currentPage[(int)ItemListType.VendorItems]--;
                if (_currentPage[(int)ItemListType.VendorItems] < 0)
                {
                    _currentPage[(int)ItemListType.VendorItems] = (int)(Math.Ceiling((float)_listItems[(int)ItemListType.VendorItems].Count / _displayedPerPage[(int)ItemListType.VendorItems]) - 1);
                }
                DrawVendorItems(ItemListType.VendorItems);
                break;

            case "NextNormal": // kItemType
                _currentPage[(int)ItemListType.VendorItems]++;
                if (_currentPage[(int)ItemListType.VendorItems] >= Math.Ceiling((float)_listItems[(int)ItemListType.VendorItems].Count / _displayedPerPage[(int)ItemListType.VendorItems]))
                {
                    _currentPage[(int)ItemListType.VendorItems] = 0;
                }
                DrawVendorItems(ItemListType.VendorItems);
                break;

            case "PrevSC": // kShopCartType
                _currentPage[(int)ItemListType.ShoppingItems]--;
                if (_currentPage[(int)ItemListType.ShoppingItems] < 0)
                {
                    // The cart counts one extra entry when finding its last page; with 8 items and
                    // 8 per page that gives 2 pages, so paging can reach the empty page 1.
                    _currentPage[(int)ItemListType.ShoppingItems] = (int)(Math.Ceiling((float)(_listItems[(int)ItemListType.ShoppingItems].Count + 1) / _displayedPerPage[(int)ItemListType.ShoppingItems]) - 1);
                }
                DrawShoppingCartItems();
                break;

            case "NextSC": // kShopCartType
                _currentPage[(int)ItemListType.ShoppingItems]++;
                if (_currentPage[(int)ItemListType.ShoppingItems] >= Math.Ceiling((float)(_listItems[(int)ItemListType.ShoppingItems].Count + 1) / _displayedPerPage[(int)ItemListType.ShoppingItems]))
                {
                    _currentPage[(int)ItemListType.ShoppingItems] = 0;
                }
                DrawShoppingCartItems();
                break;
        }
    }

    /// <summary>
    /// Dropped items join the cart only when released over the cart area.
    /// </summary>
    public void OnDropObject(string itemId)
    {
        if (_shoppingCartContainer.MouseInsideUI)
        {
            Proceed(itemId);
        }
    }
    /// <summary>
    /// Hides the buy view, recomputes pet availability and tells the sibling sell part to show
    /// itself.
    /// </summary>
    public void SwitchSell()
    {
        GameFlow.HUDWindow.PlayUISound("OnScroll");
        _mainContainer.SetDisplay(false);
        SetPetAvailability();

        transform.parent.FindChild("PlayerSellpart").GetComponent<UISell2NPC>().SwitchSell();
    }
    #endregion InputCallback

    #region ResetHelper
    /// <summary>
    /// Clears the vendor, special and backstore lists and pages, and the cart too when asked,
    /// rebuilds the vendor slot array from the current page size as the first backstore slots, and
    /// hides the slots.
    /// </summary>
    protected void ResetItems(bool resetShoppingCartItems)
    {
        if (_listItems[(int)ItemListType.VendorItems] != null)
        {
            _listItems[(int)ItemListType.VendorItems].Clear();
        }
        if (_listItems[(int)ItemListType.SpecialItems] != null)
        {
            _listItems[(int)ItemListType.SpecialItems].Clear();
        }
        // With false, the cart keeps its items and its page.
        if (_listItems[(int)ItemListType.ShoppingItems] != null && resetShoppingCartItems)
        {
            _listItems[(int)ItemListType.ShoppingItems].Clear();
        }
        if (_listItems[(int)ItemListType.BackstoreItem] != null)
        {
            _listItems[(int)ItemListType.BackstoreItem].Clear();
        }
        _currentPage[(int)ItemListType.VendorItems] = 0;
        _currentPage[(int)ItemListType.SpecialItems] = 0;
        _currentPage[(int)ItemListType.BackstoreItem] = 0;

        if (resetShoppingCartItems)
        {
            _currentPage[(int)ItemListType.ShoppingItems] = 0;
        }

        // Rebuilt so a new vendor page size (6 or 9) is reflected in the grid.
        _vendorItem = new UIVendorItem[_displayedPerPage[(int)ItemListType.VendorItems]];

        for (int i = 0; i < _displayedPerPage[(int)ItemListType.BackstoreItem]; i++)
        {
            if (i < _displayedPerPage[(int)ItemListType.VendorItems])
            {
                _vendorItem[i] = _backStoreItem[i];
            }
            _backStoreItem[i].SetDisplay(false);
        }

        if (resetShoppingCartItems)
        {
            for (int i = 0; i < _displayedPerPage[(int)ItemListType.ShoppingItems]; i++)
            {
                _shoppingItem[i].SetDisplay(false);
            }
        }

        for (int i = 0; i < _displayedPerPage[(int)ItemListType.SpecialItems]; i++)
        {
            _specialItem[i].SetDisplay(false);
        }
        _specialTitle.SetDisplay(false);
    }
    #endregion ResetHelper

    #region Server Logic
    /// <summary>
    /// Sends the grouped purchase (item id to quantity) for the current vendor, then records it for
    /// analytics.
    /// </summary>
    protected virtual void BuyItems(Dictionary<int, int> sellItem)
    {
        // A vendor without a scene object id is sent as "0".
        string vendorGoId = !string.IsNullOrEmpty(_currentVendor.GoId) ? _currentVendor.GoId : "0";
        GameGlobals.NpcHandler.BuyItems(_currentVendor.VendorId.ToString(), sellItem, vendorGoId);

        Analytics.Purchases.OnBananaItemPurchase(_currentVendor.Name, sellItem);
    }
    #endregion

    #region new code
    /// <summary>
    /// Overridable vendor background; the base class uses entry 1.
    /// </summary>
    protected virtual Texture2D GetBackgroundTexture(Vendor vendor)
    {
        return BackgroundVendor[1];
    }

    /// <summary>
    /// Overridable page size for the regular grid: 6 when the vendor has special items, otherwise
    /// 9, which is also the backstore slot count.
    /// </summary>
    protected virtual int GetNumberOfRegularItemsPerPage(Vendor vendor)
    {
        return vendor.DiscountItemList.Count > 0 ? 6 : 9;
    }

    /// <summary>
    /// Greys or un-greys every visible slot showing the item across the backstore, regular and
    /// special grids.
    /// </summary>
    void ToggleGreyOutItem(ItemDescription itemDesc, bool greyOut)
    {
        foreach (var item in _backStoreItem)
        {
            ToggleGreyOutIfMatchingItem(item, itemDesc, greyOut);
        }
        foreach (var item in _vendorItem)
        {
            ToggleGreyOutIfMatchingItem(item, itemDesc, greyOut);
        }
        foreach (var item in _specialItem)
        {
            ToggleGreyOutIfMatchingItem(item, itemDesc, greyOut);
        }
    }

    /// <summary>
    /// Matches the slot by its click data, the item id string set in DrawVendorItems, and toggles
    /// its cart button and grey state.
    /// </summary>
    void ToggleGreyOutIfMatchingItem(UIVendorItem uiVendorItem, ItemDescription itemDesc, bool greyOut)
    {
        if (uiVendorItem.ItemSelection.MessageDataOnClick == itemDesc.ItemId.ToString())
        {
            uiVendorItem.ShopCartButton.SetDisplay(!greyOut);
            uiVendorItem.SetGreyedOut(greyOut);

            /// we want to restore the to cart button if it has been deactivated by greyout
            if (itemDesc.CategoryId == ItemCategory.PET &&
                uiVendorItem.ItemSelection.IsSelected() &&
                itemDesc.Currency != CurrencyType.ZENVELIN)
            {
                _toCartButton.SetDisplay(!greyOut);
            }
        }
    }

    /// <summary>
    /// Linear scan of the cart for the id.
    /// </summary>
    bool IsItemInCart(int itemId)
    {
        for (int i = 0; i < _listItems[(int)ItemListType.ShoppingItems].Count; ++i)
        {
            if (_listItems[(int)ItemListType.ShoppingItems][i].ItemId == itemId)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Unique items are greyed out once owned or already in the cart, which keeps a unique item
    /// from being added twice through Proceed.
    /// </summary>
    bool ShouldItemBeGreyedOut(ItemDescription item)
    {
        return item.UniqueInInventory && (GameGlobals.CharacterInfos.HasItem(item) || IsItemInCart(item.ItemId));
    }

    /// <summary>
    /// Hook run by UpdateVendorList on every load after the first; empty here.
    /// </summary>
    protected virtual void Reinitialize()
    {
    }
    #endregion new code

    #region tutorial
    /// <summary>
    /// Tutorial entry: for the "Vendor" setting with the id of a scene object that has an
    /// NPCController, it waits for that vendor's data, targets the NPC, pushes a sync event and
    /// returns true; anything else returns false.
    /// </summary>
    public override bool TutorialEntrySetting(string setting, string context)
    {
        if (setting == "Vendor")
        {
            GameObject vendor = GameFlow.GetSceneObject(context);
            if (vendor != null)
            {
                var controller = vendor.GetComponent<NPCController>();
                if(controller != null)
                {
                    // OnVendorDataList removes this subscription when the matching vendor's data
                    // arrives.
                    GameGlobals.NpcHandler.OnVendorData += OnVendorDataList;
                    _vendorStatus = controller.NpcStatus;
                    _vendorRequestedId = context;
                    GameFlow.HUDWindow.Target = controller.transform;
                    Trigger_SyncEvent ev = new Trigger_SyncEvent(context, Clock.time, false, string.Empty, true);
                    GameFlow.RoomManager.PushEventInServerQueue(ev);
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Handles vendor data only for the requested object: unsubscribes, pushes the closing sync
    /// event, rebuilds the view for this vendor and tells the tutorial the vendor is ready.
    /// </summary>
    private void OnVendorDataList(Vendor vendor)
    {
        if (_vendorRequestedId == vendor.GoId)
        {
            GameGlobals.NpcHandler.OnVendorData -= OnVendorDataList;
            Trigger_SyncEvent ev = new Trigger_SyncEvent(_vendorRequestedId, Clock.time, false, string.Empty, false);
            GameFlow.RoomManager.PushEventInServerQueue(ev);
            // Clearing _init makes UpdateVendorList run Init again, which rebinds widgets and
            // starts from empty lists.
            _init = false;
            UpdateVendorList(vendor, _vendorStatus);
            TutorialContextChange("VendorReady");
        }
    }
    #endregion TutorialEntry

    #region helper
    /// <summary>
    /// Builds an icon tag with the index padded to two digits: 1 gives "&lt;icon index = 01 size =
    /// 032X032&gt; ", 12 stays "12", and the tag ends with a space.
    /// </summary>
    private string GetIconString(int aIconIndex)
    {
        return "<icon index = " + aIconIndex.ToString().PadLeft(2, '0') + " size = 032X032> ";
    }

    /// <summary>
    /// Stops the icon flash started by DrawVendorItems and forgets the label, so a second call does
    /// nothing.
    /// </summary>
    protected void StopFlasingButton()
    {
        if (_flashingLabel != null)
        {
            _flashingLabel.StopFlashing();
            _flashingLabel = null;
        }
    }
    #endregion
}
