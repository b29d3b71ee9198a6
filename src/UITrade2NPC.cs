/*
 * Runs the NPC buy screen. It fills a paged grid of vendor item tiles from a Vendor, lets the
 * player try clothing and gadgets on a paper-doll avatar, and sends buy and gift clicks to
 * confirmation menus. UpdateVendorList is called either directly or after a tutorial vendor-data
 * request; it loads and sorts the items and calls DrawVendorItems, which paints the current page.
 * Tile clicks then reach Equip, BuyItem or Gift. EquipItem edits a separate CharacterLightData for
 * the doll and sets flags that Update uses each frame to drive zoom, rotation and the 'Use' and
 * idle clips. Init must run before drawing or equipping, because it binds the labels, buttons and
 * tile slots the other methods use.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using A2m;
using A2m.Server;
using InspectorDefines;
using LitJson;

/// <summary>
/// Handle the buy NPC interface.
/// </summary>
public class UITrade2NPC : TutorialElement, IUIDropdownMenu, IInspectable
{
    /// <summary>
    /// Premium price shown for the tutorial pants. It is also added to the displayed premium
    /// balance while _inTutorialItemId is set, so the tutorial purchase always looks affordable.
    /// </summary>
    public const int TUTORIAL_PANTS_FAKE_NC_AMOUNT = 1;
    /// <summary>
    /// DrawVendorItems matches this item id to draw the tutorial pants with premium textures and
    /// the fake price.
    /// </summary>
    protected const int TUTORIAL_PANTS_ID = 2880;

    /// <summary>
    /// Field-of-view bounds for the paper-doll camera. ZoomPaperDoll snaps exactly to these values,
    /// and CheckIfCompletelyZoomedIn relies on that exact match.
    /// </summary>
    private const float ZOOM_MAX_FOV = 70;
    private const float ZOOM_MIN_FOV = 22;
    /// <summary>
    /// Resting field of view. It is set on open and on quit, and it is the target after back-side
    /// or body items and after a pet preview is removed.
    /// </summary>
    private const float ZOOM_MEDIUM_FOV = 33;

    /// <summary>
    /// Degrees per second per unit of drag in MouseRotationX. RotatePaperDollToApproxAngle also
    /// reuses it as the tolerance, in degrees, on each side of the target angle.
    /// </summary>
    private const float DRAG_ROTATION_SPEED = 30;
    /// <summary>
    /// Degrees per second the doll spins while turning toward _currentRotateToAngle.
    /// </summary>
    private const float AUTO_PAPERDOLL_ROTATION_SPEED = 1000;
    /// <summary>
    /// Y angles the doll turns to: the default facing for most items, and the back-side angle for
    /// backpacks and clips.
    /// </summary>
    private const float PAPERDOLL_DEFAULT_ROTATION_ANGLE = 280;
    private const float PAPERDOLL_BACKSIDE_ROTATION_ANGLE = 100;

    /// <summary>
    /// Stored in _confirmationWindowType. Only DoNothing is ever tested, in
    /// OpenMenuLoadedConfirmation, where it hides the No button.
    /// </summary>
    enum ConfirmationWindowType
    {
        SuccessfulBuy,
        QuitTrading,
        DoNothing,
        ValidateAgain
    }
    /// <summary>
    /// Indexes into ItemMouseOverAndClick, so that array must hold its textures in this order.
    /// </summary>
    enum ItemMouseOverAndClickTexture
    {
        NormalMouseClick,
        NormalMouseOver,
        PremiumMouseClick,
        PremiumMouseOver,
        TakeOffClothes,
        TryOnClothes
    }
    /// <summary>
    /// Indexes into BackgroundItemBananas and BackgroundItemZenveLin. DrawVendorItems reads only
    /// Normal and GreyUnique.
    /// </summary>
    enum BackgroundItemTexture
    {
        Normal,
        GreyUnique,
        LimitedItem,
    }
    /// <summary>
    /// Only one list type exists. ItemListTypeCount sizes the per-list arrays: pages, item lists,
    /// page sizes, page labels and paging buttons.
    /// </summary>
    protected enum ItemListType
    {
        VendorItems,
        ItemListTypeCount
    }

    /* Public data members */
	[System.ComponentModel.Browsable(false)]
    public GameObject CancelButton;
	[System.ComponentModel.Browsable(false)]
    public GameObject VendorItemScrollView;
	[System.ComponentModel.Browsable(false)]
    public GameObject VendorItemPrefab;
	[System.ComponentModel.Browsable(false)]
    public Texture2D[] BackgroundVendor;
	[System.ComponentModel.Browsable(false)]
    public Texture2D[] BackgroundItemBananas;
	[System.ComponentModel.Browsable(false)]
    public Texture2D[] BackgroundItemZenveLin;
	[System.ComponentModel.Browsable(false)]
    public Texture2D[] IdolBackgrounds;
	[System.ComponentModel.Browsable(false)]
    public Texture2D[] ItemMouseOverAndClick;
	[System.ComponentModel.Browsable(false)]
    public Texture2D RotateButtonDownStateTexture;
	[System.ComponentModel.Browsable(false)]
    public UIContainer PetAvailability;
    /// <summary>
    /// Tutorial message keys shown in the companion dialog the first time the player leaves owning
    /// an NC pet. An empty list gives an empty conversation.
    /// </summary>
    public List<string> NcPetTutorialSteps = new List<string>();

    /* Protected data members */
    protected UIMenu _uiMenu;
    /// <summary>
    /// Zero-based page per list. ChangePage wraps it around and ResetItems sets it back to 0.
    /// </summary>
    protected int[] _currentPage = new int[(int)ItemListType.ItemListTypeCount];
    protected UILabel _vendorIcon;
    protected UILabel _backGroundShopping;
    /// <summary>
    /// Item id passed to InitPaperDoll and then EquipItem at setup. When it is not 0, clicking a
    /// pet does not preview it.
    /// </summary>
    protected int _addPaperDollItemId;
    protected UILabel _vendorName;
    protected UILabel _categoryName;
    /// <summary>
    /// Tile slots for one page. DrawVendorItems indexes this array up to _displayedPerPage, so its
    /// length must be at least that value; Init and ResetItems build it from that value.
    /// </summary>
    protected UIVendorItem[] _vendorItem;
    protected Vendor _currentVendor;
    protected UILabel[] _pageCountLabel = new UILabel[(int)ItemListType.ItemListTypeCount];
    protected UIDropdownMenu DropdownMenu;
    /// <summary>
    /// Status of the NPC being traded with. A Pets status makes SetPetAvailability show the pet
    /// availability panel and the become-member button.
    /// </summary>
    protected NPCController.NPCStatus _vendorStatus;
    protected ItemDescription _tutorialPantsItemDescription;
    /// <summary>
    /// Non-empty while the tutorial purchase is active. During that time the premium label shows
    /// the fake bonus and BuyItem skips the premium shortage check. It is cleared on quit and when
    /// the purchase confirmation menu opens.
    /// </summary>
    protected string _inTutorialItemId = string.Empty;

    /* Private data members */
    private GameObject _currentWeaponObject;
    private GameObject _currentProjectilePrefab;
    /// <summary>
    /// Paper-doll avatar taken from GameFlow in InitPaperDoll. Equipping, animation, projectiles
    /// and dragging all act on it.
    /// </summary>
    private GameObject _paperMonkey;
    private Animation paperdollAnimation;
    private GameObject _paperPet;
    /// <summary>
    /// Stays false until InitPaperDoll finds both the paper-doll camera and the monkey. Until then
    /// Update calls InitPaperDoll again every frame.
    /// </summary>
    private bool _paperDollInit;
    /// <summary>
    /// Outfit shown on the doll, built from the player's character in InitPaperDoll. EquipItem
    /// changes only this object; it reads the player's own equipment when it restores a slot.
    /// </summary>
    private CharacterLightData _character;
    private UIButton _zoomInButton;
    private UIButton _zoomOutButton;
    /// <summary>
    /// While this is set, Update zooms in every frame until the camera reaches ZOOM_MIN_FOV
    /// exactly.
    /// </summary>
    private bool _doPaperDollCamZoomedIn;
    private bool _doMediumPaperDollCamZoom;
    /// <summary>
    /// All items of the current vendor, in sorted order. DrawVendorItems shows one page-sized slice
    /// of this list.
    /// </summary>
    private List<ItemDescription>[] _listItems = new List<ItemDescription>[(int)ItemListType.ItemListTypeCount];
    /// <summary>
    /// Ids, as strings, of tiles currently worn on the doll: the pack id for pack parts, the item
    /// id otherwise. DrawVendorItems uses it to choose between the take-off and try-on icons.
    /// </summary>
    private List<string> _listIdSelected = new List<string>();
    /// <summary>
    /// Maps each worn component item id to its pack id, or to -1 when it was tried on alone.
    /// EquipItem uses it to take off a whole pack when any of its slots is replaced.
    /// </summary>
    private Dictionary<int, int> _listItemSelected = new Dictionary<int, int>();
    private int[] _displayedPerPage = new int[(int)ItemListType.ItemListTypeCount];
    private string _serverResponse = string.Empty;

    /// <summary>
    /// Work lists rebuilt on every EquipItem call. Each holds (item id, pack id or -1) pairs: the
    /// items to take off and the items to put on.
    /// </summary>
    private List<KeyValuePair<int, int>> _itemsToUnEquip = new List<KeyValuePair<int, int>>();
    private List<KeyValuePair<int, int>> _itemsToEquip = new List<KeyValuePair<int, int>>();

    /// <summary>
    /// Each message field starts as a localization key. Localization overwrites it with the
    /// localized text.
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

    /// <summary>
    /// Format string, once localized, that receives the one-based page number and the page count.
    /// </summary>
    private string _pageCount = "PageCount";
    private bool _isPaperdollIdling = true;

    /// <summary>
    /// Id of the pet shown on the doll, or -1 when the monkey is shown. OnCustomizationDone hides
    /// the monkey renderer whenever this is not -1.
    /// </summary>
    private int _currentPetId = -1;
    private float _backGroundPosZ = -1f;

    /// <summary>
    /// Camera field of view and background depth that CloseMenu restores.
    /// </summary>
    private float _zoomOutFOV = ZOOM_MEDIUM_FOV;
    /// <summary>
    /// Y position the monkey is moved to in InitPaperDoll.
    /// </summary>
    private float _zoomOutY = 9999.24f;
    /// <summary>
    /// False while the camera is still easing toward ZOOM_MEDIUM_FOV. Update keeps calling
    /// ZoomPaperDollToFov until this becomes true.
    /// </summary>
    private bool _hasPaperDollCamZoomedToFov = true;
    /// <summary>
    /// False while the doll still has to turn toward _currentRotateToAngle. Update sets it back to
    /// true through RotatePaperDollToApproxAngle.
    /// </summary>
    private bool _hasPaperDollRotatedToAngle = true;
    private float _currentRotateToAngle = PAPERDOLL_DEFAULT_ROTATION_ANGLE;

    /// <summary>
    /// Camera, pet and background placement applied in PetReadyCB when a pet replaces the monkey on
    /// the doll.
    /// </summary>
    private float _petZoomFOV = 17f;
    private float _petZoomY = 9999.7f;
    private float _petZoomZ = -2.5f;
    private float _petBackGroundPosZ = -6f;

    private float _petInitialRotation = 290;
    /// <summary>
    /// NC pet counts taken in Start and in QuitMenu. Going from 0 to at least 1 opens the companion
    /// dialog.
    /// </summary>
    private int _numberOfNcPetsBeforePurchase = 0;
    private int _numberOfNcPetsAfterPurchase = 0;
	
	/// <summary>
	/// Set once Init has bound its child objects. OnVendorDataList clears it so the next
	/// UpdateVendorList runs the full Init again.
	/// </summary>
	private bool _init = false;
    private bool _localized = false;
    private UILabel _bananaCash;
    /// <summary>
    /// Preview label flashing for the item that OpenAtSpecificPage asked to highlight.
    /// StopFlasingButton stops it and clears the reference.
    /// </summary>
    private UILabel _flashingLabel;   
    private UILabel _monkeyLabel;
    private UILabel _monkeyBackground;
    private UIContainer _mainContainer;
    private UIButton[] _nextButton;
    private UIButton[] _prevButton;

    [System.ComponentModel.Browsable(false)]
    public UILabel _background;
    private UILabel _zenveLinLabel;
    private UILabel _levelTextLabel;
    private UIButton _bigBuyMoreCoconutButton;
    private UIButton _becomeMember;
    private UIButton _clearButton;
    private UIButton _rotateButton;
    /// <summary>
    /// Written only when a purchase or gift fails a balance check. OpenMenuLoadedConfirmation reads
    /// it.
    /// </summary>
    private ConfirmationWindowType _confirmationWindowType;
    /// <summary>
    /// When set, the next Update closes this menu and clears the flag.
    /// </summary>
    private bool _quitTrading = false;
    /// <summary>
    /// GoId of the vendor requested by TutorialEntrySetting. OnVendorDataList ignores vendor data
    /// for any other id.
    /// </summary>
    private string _vendorRequestedId;

    /* Inspector implementation */
    void IInspectable.PreProcessInspectorContent(ref InspectedObjectInfos inspectorInfos)
    {
    }

    /* Inspector implementation */
    void IInspectable.UpdateInspectorContent(ref InspectedObjectInfos inspectorInfos)
    {
    }

    /* Inspector implementation */
    void IInspectable.PostProcessInspectorContent(ref InspectedObjectInfos inspectorInfos)
    {
        // Three cases, chosen by the inspected object's name. Item icons get a price line, the
        // idol locker gets backstore progress, and a preview of a unique item the player already
        // owns gets a styled notice.
        if (inspectorInfos.InspectedObject.name.Contains("ItemIconButton")
		&& inspectorInfos.ItemDescription != null)
		{
            // Add Currency
            string Currency = string.Empty;
            // Index into HUDWindow.Currency: 0 for soft currency, 1 for premium. If the list is
            // too short, the bounds check leaves the icon out.
            int index = 0;

			if (inspectorInfos.ItemDescription.Currency == CurrencyType.MCurrency)
			{
				index = 1;
			}
			if( index < GameFlow.HUDWindow.Currency.Count && index >= 0 )
			{
				// The icon is registered with the inspector, and the returned value plus one is
				// formatted into the icon token.
				int k = GameFlow.HUDWindow.Inspector.AddIconToDescription( GameFlow.HUDWindow.Currency[ index ] );
				++k;
				Currency = GetIconString( k );
			}
			// The price line goes ahead of the existing description, separated by a line tag.
			inspectorInfos.Description = "Price : " + inspectorInfos.ItemDescription.GetPrice() + " " + Currency + "<line>" + inspectorInfos.Description;		
			
        }
        // Add IdolNb text for desc
        else if (inspectorInfos.InspectedObject.name.Contains("IdolLocker"))
        {
            // Example: with 3 idols collected of 5 needed, the text reads 'Still need to collect 2
            // idol to access backstore'.
            if (_currentVendor.CollectedIdol >= _currentVendor.NbIdolToAccessBackstore)
                inspectorInfos.Description = "Backstore is now open";
            else
                inspectorInfos.Description = "Still need to collect " + (_currentVendor.NbIdolToAccessBackstore - _currentVendor.CollectedIdol) + " idol to access backstore";
        }
        else if (inspectorInfos.InspectedObject.name.Contains("PreviewIcon")
            && inspectorInfos.ItemDescription != null
            && inspectorInfos.ItemDescription.UniqueInInventory
            && GameGlobals.CharacterInfos.HasItem(inspectorInfos.ItemDescription))
        {
            // The notice is first wrapped in lock tags. Those tags are then replaced with the
            // start and end tokens of the lock text style.
            inspectorInfos.Description += "<br><br><lock>" + _alreadyHaveUnique + "</lock>";
            inspectorInfos.Description = inspectorInfos.Description.Replace("<lock>", GameFlow.TextProcessor.GetTextStyle("<lock>").GetStartTokens());
            inspectorInfos.Description = inspectorInfos.Description.Replace("</lock>", GameFlow.TextProcessor.GetTextStyle("<lock>").GetEndTokens());
        }
    }

    /// <summary>
    /// Builds the giving context if your vendor needs to support gifting.
    /// </summary>
    protected virtual GiftingContext GetGiftingContext()
    {
        // Context handed to the gift card in OpenMenuGiftCardMenu. Subclasses override it to
        // change the gifting source.
        return GiftingContext.Inventory;
    }

    /// <summary>
    /// Gets the list of items for said index.
    /// </summary>
    /// <returns>copy of the list of items.</returns>
    /// <param name="index">Index.</param>
    protected List<ItemDescription> GetItemList(int index)
    {
        // Returns the stored list itself, not a copy, so changes made by a caller are what
        // DrawVendorItems will draw.
        return _listItems[index];
    }

    /// <summary>
    /// Gets the displayed per page number for said index.
    /// </summary>
    /// <returns>The displayed perpage.</returns>
    /// <param name="index">Index.</param>
    protected int GetDisplayedPerpage(int index)
    {
        return _displayedPerPage[index];
    }
    
    /// <summary>
    /// Start this instance.
    /// </summary>
    protected virtual void Start() 
    {
        // RemoveDelegateListener removes the handlers subscribed here when the component is
        // disabled or the application quits.
        _uiMenu = GameFlow.HUDWindow.Trade2NPC;
        GameGlobals.CharacterHandler.OnUpdateCash += new CharacterInfoHandler.OnUpdateCashDelegate(OnUpdateCash);
        ExternalInterface.OnZenveLinPurchase += new ExternalInterface.OnZenveLinPurchaseDelegate(OnZenveLinPurchase);
        GameFlow.SubscribeStatusUpdated += SubscribeStatusUpdated;
        GameGlobals.CharacterHandler.RefreshNcBalance();

        // In the newbie zone the sell tab button is disabled, leaving only buying.
        if (GameFlow.HUDWindow.PlayerInNewbZone)
        {
            UIButton sellButton = transform.FindChild("3_SellButton").GetComponent<UIButton>();
            if (sellButton != null)
            {
                sellButton.SetEnableUI(false);
            }
        }
        
        // Records the shop visit with the player's details, the tribe, the level name without
        // spaces, and the vendor name. The name is 'None' when no vendor or name is set yet.
        Omniture.LogOmniture("MQStats.shopVisit2", GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.VisitorName],
                                                 GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.UserID],
                                                 GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.Gender],
                                                 GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.DOB],
                                                 GameFlow.InfoLevel.Tribe.ToString(),
                                                 GameFlow.DisplayLevelName.Replace(" ", string.Empty),
                                                 _currentVendor == null || string.IsNullOrEmpty(_currentVendor.Name) ? "None" : _currentVendor.Name);

        // Init must bind the UI before SetPetAvailability reads _mainContainer. The NC pet count
        // taken afterwards is compared in QuitMenu.
        Init();
        SetPetAvailability();
        _numberOfNcPetsBeforePurchase = GameFlow.InventoryManager.GetNumberOfNCPetsOnPlayer();
    }

    /// <summary>
    /// Update this instance.
    /// </summary>
    protected virtual void Update()
	{
        // The branches below run in priority order: pending medium zoom first, then zoom-in, then
        // the 'Use' clip, then returning to idle. Only one runs per frame.
        if (!_paperDollInit)
        {
            InitPaperDoll(_addPaperDollItemId);
        }
        // Deferred quit: the flag is consumed before closing, so the quit happens once.
        if (_quitTrading)
        {
            _quitTrading = false;
            GameFlow.HUDWindow.QuitMenu(_uiMenu);
        }
        // Turns the doll one step per frame until the target angle falls within tolerance.
        if(!_hasPaperDollRotatedToAngle)
        {
            _hasPaperDollRotatedToAngle = RotatePaperDollToApproxAngle(_currentRotateToAngle);
        }
        // Medium zoom waits while 'Use' plays, because the 'Use' branch below zooms out during
        // that clip.
        if (_doMediumPaperDollCamZoom && !_hasPaperDollCamZoomedToFov && !paperdollAnimation.IsPlaying("Use")) // If the Paperdoll cam has to zoom to medium and if a Use animation is not playing
        {
            ZoomPaperDollToFov(ZOOM_MEDIUM_FOV);
        }
        else if (_doPaperDollCamZoomedIn)
        {
            // Zooms in one step. The flag clears once the camera sits exactly at ZOOM_MIN_FOV.
            ZoomPaperDoll("ZoomIn");
            _doPaperDollCamZoomedIn = !CheckIfCompletelyZoomedIn();
        }
        else if (paperdollAnimation != null && paperdollAnimation.IsPlaying("Use") && paperdollAnimation["Use"].enabled)
        {
            //stop the idle from playing
            _isPaperdollIdling = false;                                                                            //stop the joint things from being there when we're not using the item and we're looping the anims
            // While the use clip plays, the camera zooms out and medium zoom is re-armed. Once the
            // clip ends, the first branch brings the camera back to ZOOM_MEDIUM_FOV.
            ZoomPaperDoll("ZoomOut");
            _hasPaperDollCamZoomedToFov = false;
        }
        else if (paperdollAnimation != null && !_isPaperdollIdling && !paperdollAnimation.IsPlaying("AnimToPlay") && paperdollAnimation.wrapMode != WrapMode.Loop)              //this is for the weapons that aren't firing projectiles, sets the animation back to idle
        {
 
            // A one-shot clip has finished. Spawned weapon and projectile objects are removed and
            // the idle clip loops again.
            if (_currentWeaponObject != null)
            {
                Destroy(_currentWeaponObject);															   // this destroys the weapons that are not in animation
            }
            if (_currentProjectilePrefab != null)
            {
                Destroy(_currentProjectilePrefab);														   // this will destroy the projectiles when they're not in animation
            }
            _isPaperdollIdling = true;
            paperdollAnimation.wrapMode = WrapMode.Loop;
            CrossFadePaperDollAnimation("AnimToPlay");
        }
        else if (paperdollAnimation != null && !paperdollAnimation.IsPlaying("AnimToPlay") && !paperdollAnimation.IsPlaying("Use"))
        {
            // Fallback that restarts the looping idle clip whenever neither clip is playing.
            _isPaperdollIdling = true;
            paperdollAnimation.wrapMode = WrapMode.Loop;
            CrossFadePaperDollAnimation("AnimToPlay");
        }
    }
	
	private void OnUpdateCash(int cashAmount, int zenveLinAmount)
	{
		// Refreshes both balance labels. If the screen is visible, it redraws the page with
		// refresh set, so no product-view tracking is logged.
		UpdateZenveLin( zenveLinAmount );
		UpdateCash( cashAmount );
		
		if (GetComponent<UIContainer>().GetDisplay())
		{
			DrawVendorItems(ItemListType.VendorItems, true);
		}
	}

    private void OnZenveLinPurchase()
    {
        // Same refresh as OnUpdateCash, reading the premium balance from the player's character.
        UpdateZenveLin(GameGlobals.CharacterInfos.PlayerInfos.Character.ZenveLin);

        if (GetComponent<UIContainer>().GetDisplay())
        {
            DrawVendorItems(ItemListType.VendorItems, true);
        }
    }

    private void SubscribeStatusUpdated( bool subscribed  )
	{
		SetPetAvailability();
	}
    private void Localization()
    {
       // Runs once. After the first pass each field holds localized text instead of its key, so a
       // second pass would look up that text as if it were a key.
       if(!_localized)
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

    private void InitPaperDoll(int addPaperDollItemId)
    {
        // Needs both the paper-doll camera and the monkey. If either is missing nothing changes,
        // and Update calls this again next frame.
        Camera paperDollCam = GameFlow.PaperDollCam;
        _paperMonkey = GameFlow.PaperDollMonkey;

        if (paperDollCam != null && _paperMonkey != null)
        {
            GameObject paperdollwindow = transform.FindChild("4_PaperDollWindow").gameObject;
            UITexture paperdollWindowTexture = paperdollwindow.GetComponent<UITexture>();
            paperdollWindowTexture.SetDisplay(true);
            // Shows the shared paper-doll render texture in this screen's window.
            paperdollWindowTexture.Texture = GameFlow.HUDWindow.PaperDollTexture;
            paperdollWindowTexture.enabled = true;
                  
            _paperMonkey.transform.position = new Vector3(_paperMonkey.transform.position.x, _zoomOutY, _paperMonkey.transform.position.z);
            GameFlow.PaperdollCloner.DisplayCam(true);
            _paperDollInit = true;

            // Any pet preview is removed before the outfit is rebuilt. The camera is then moved to
            // a fixed y.
            DisplayPaperDollPet.GetInstance().DestoryPet();
            Vector3 paperdollCamZPos = GameFlow.PaperDollCam.transform.position;
            paperdollCamZPos.y = 9999.95f;
            GameFlow.PaperDollCam.transform.position = paperdollCamZPos;

            // Starts the try-on outfit fresh from the player's current character, dropping earlier
            // try-ons; ClearPaperDollClothing relies on this.
            _character = new CharacterLightData((CharacterLightData)GameGlobals.CharacterInfos.PlayerInfos.Character);

            // Applies the setup item without sound, then caches the doll's Animation for Update
            // and the weapon handlers.
            EquipItem(addPaperDollItemId.ToString(), false);
            CustomAvatarController customAvatarController = _paperMonkey.GetComponent<CustomAvatarController>();
            paperdollAnimation = customAvatarController.GetComponent<Animation>();
        }
    }

    /// <summary>
    /// Fade  the Paperdoll animation.
    /// </summary>
    private void CrossFadePaperDollAnimation(string animationName)
    {
        // 'Use' starts at once and interrupts anything playing. Every other clip cross-fades over
        // 0.6 seconds and is skipped while 'Use' plays, so idle never cuts a use clip short.
        if (animationName.Equals("Use"))
            paperdollAnimation.Play(animationName);
        else if (!paperdollAnimation.IsPlaying("Use"))
        {
            paperdollAnimation.CrossFade(animationName, 0.6f, PlayMode.StopSameLayer);
        }
    }

    /// <summary>
    /// Equips the actions with sound.
    /// </summary>
    /// <param name="ItemId">Item identifier.</param>
    private void Equip(string itemId)
    { EquipItem(itemId, true); }

    /// <summary>
    /// Equips the item.
    /// </summary>
    /// <param name="ItemId">Item identifier.</param>
    /// <param name="playSound">If set to <c>true</c> play sound.</param>
    private void EquipItem(string ItemId, bool playSound)
    {
        // Any pet preview is destroyed first. An empty id stops here, with the pet gone and
        // nothing else changed.
        DisplayPaperDollPet.GetInstance().DestoryPet();
        if (!string.IsNullOrEmpty(ItemId))
        {
            // int.Parse throws on ids that are not whole numbers.
            int itemInt = int.Parse(ItemId);
            ItemDescription itemDesc = GameGlobals.ItemHandler.GetItemFromId(itemInt);
            // Unknown items, and unique items the player already owns, are not tried on.
            if (itemDesc != null && !ShouldItemBeGreyedOut(itemDesc))
            {
                if (playSound)
                {
                    GameFlow.HUDWindow.PlayUISound("OnSelect");
                }

                // Holds (component item id, pack id) pairs, or (item id, -1) for a single item.
                List<KeyValuePair<int, int>> listItemEquipment = new List<KeyValuePair<int, int>>();

                // A super pack contributes each of its clothes, bling and accessory parts, each
                // tagged with the pack id. Every part also sets the camera move, so the last
                // matching part decides it.
                if (itemDesc.SubCategoryId == ItemSubCategory.SuperPack)
                {
                    List<int> itemsIdSuperPack = GameFlow.VendorCatalogsXML.GetSuperPacksItemsID(itemDesc.ItemId);

                    foreach (int itemIds in itemsIdSuperPack)
                    {
                        ItemDescription itemSuperPack = GameGlobals.ItemHandler.GetItemFromId(itemIds);
                        if (itemSuperPack != null)
                        {
                            if (itemSuperPack.InventoryCategoryID == ItemFilterCategory.Clothes
                                || itemSuperPack.InventoryCategoryID == ItemFilterCategory.Bling
                                || itemSuperPack.InventoryCategoryID == ItemFilterCategory.Accessory
                                )
                            {
                                listItemEquipment.Add(new KeyValuePair<int, int>(itemIds, itemInt));
                                RotateOrZoomPaperDollOnEquip(itemSuperPack);
                            }
                        }
                    }

                }
                else
                {
                    if (itemDesc.InventoryCategoryID == ItemFilterCategory.Clothes ||
                    itemDesc.InventoryCategoryID == ItemFilterCategory.Bling ||
                    itemDesc.InventoryCategoryID == ItemFilterCategory.Accessory)
                    {
                        listItemEquipment.Add(new KeyValuePair<int, int>(itemInt, -1));
                        RotateOrZoomPaperDollOnEquip(itemDesc);
                    }
                    else if (itemDesc.CategoryId == ItemCategory.Pet && _addPaperDollItemId == 0)
                    {
                        if (itemInt != _currentPetId)
                        {
                            GameObject paperdollwindow = transform.FindChild("4_PaperDollWindow").gameObject;
                            UITexture paperdollWindowTexture = paperdollwindow.GetComponent<UITexture>();
                            DisplayPaperDollPet.GetInstance().RenderPet(itemDesc, paperdollWindowTexture);
                        }
                        return;
                    }
                }
                // Wearing an item replaces any pet preview: the pet is destroyed and the camera
                // eases back to medium zoom.
                _currentPetId = -1;
                if (_paperPet != null)
                {
                    DestroyImmediate(_paperPet);
                    ZoomPaperDollToFov(ZOOM_MEDIUM_FOV);
                }

                _itemsToUnEquip.Clear();
                _itemsToEquip.Clear();

                /* For each KeyValuePair
                 *      Get the slot of the item in the character 
                 *      If the item in the character is not null then
                 *          If the item is a clothes and is already in equipment of character
                 *              Prepare to remove the items to the character 
                 *          else
                 *              Prepare to remove the item in the character in equipment
                 *      Prepare to add the clothes in character
                 */
                foreach (KeyValuePair<int, int> pairList in listItemEquipment)
                {
                    ItemDescription itemToEquip = GameGlobals.ItemHandler.GetItemFromId(pairList.Key);
                    if(itemToEquip != null)
                    {
                        ItemSubCategory itemId = itemToEquip.SubCategoryId;
                        ItemDescription itemEquipmentInCharacter = _character.Equipment.getSlot(itemId);
                        // Only items tried on in this session, meaning those in _listItemSelected,
                        // are queued for removal. The player's own equipment in that slot is
                        // simply overwritten by the new item.
                        if (itemEquipmentInCharacter != null && _listItemSelected.ContainsKey(itemEquipmentInCharacter.ItemId))
                        {
                            // Example: pack 500 put on shirt 10 and hat 11. Trying shirt 12 finds
                            // 10 in the shirt slot and maps it to pack 500, so both (10, 500) and
                            // (11, 500) are queued for removal.
                            int itemSuperPack = _listItemSelected[itemEquipmentInCharacter.ItemId];

                            //if the item in equipment is from the same SuperPack as the pair
                            if (itemSuperPack != -1)
                            {
                                // remove all the items of the SuperPack
                                foreach (int item in _listItemSelected.Keys)
                                {
                                    if (_listItemSelected[item] == itemSuperPack)
                                    {
                                        _itemsToUnEquip.Add(new KeyValuePair<int, int>(item, itemSuperPack));
                                    }
                                }
                            }
                            else
                            {
                                // remove the item of the slot in equipment
                                _itemsToUnEquip.Add(new KeyValuePair<int, int>(itemEquipmentInCharacter.ItemId, -1));
                            }
                        }
                        //Add item to equip after unequipping
                        _itemsToEquip.Add(pairList);
                    }
                }
                
                // we  must unequip the same item we want to equip in the character but thay must always be sync
                bool itemsHasSamePair = false;
                // An equip pair equal to a removal pair means the clicked item is already worn.
                // For example, clicking shirt 12 again queues (12, -1) both ways. The equip pass
                // below is then skipped, so a second click takes the item off.
                foreach (KeyValuePair<int, int> pairToEquip in _itemsToEquip)
                {
                    foreach (KeyValuePair<int, int> pairToUnequip in _itemsToUnEquip)
                    {
                        if (pairToEquip.Key == pairToUnequip.Key && pairToEquip.Value == pairToUnequip.Value)
                        {
                            itemsHasSamePair = true;
                            break;
                        }
                    }
                }

                foreach (KeyValuePair<int, int> pairToUnequip in _itemsToUnEquip)
                {
                    // Each removed slot goes back to what the player really wears there, or is
                    // emptied. The matching tile returns to its try-on icon, using the pack id for
                    // pack parts.
                    ItemDescription itemToUnequip = GameGlobals.ItemHandler.GetItemFromId(pairToUnequip.Key);
                    ItemSubCategory itemId = itemToUnequip.SubCategoryId;

                    _listIdSelected.Remove(ItemId);
                    ItemDescription defaultItem = ((CharacterLightData)GameGlobals.CharacterInfos.PlayerInfos.Character).Equipment.getSlot(itemId);
                    if (defaultItem != null)
                    {
                        _character.Equipment.equipSlot(itemId, defaultItem, true);
                    }
                    else
                    {
                        _character.Equipment.unequipSlot(itemId);
                    }
                    RemoveItemSelected(pairToUnequip.Value == -1 ? pairToUnequip.Key.ToString() : pairToUnequip.Value.ToString());
                }

                if (!itemsHasSamePair)
                {
                    foreach (KeyValuePair<int, int> pairList in _itemsToEquip)
                    {
                        ItemDescription itemDesc2 = GameGlobals.ItemHandler.GetItemFromId(pairList.Key);
                        ItemSubCategory itemId = itemDesc2.SubCategoryId;
                        _character.Equipment.equipSlot(itemId, itemDesc2, true);

                        // A part already recorded keeps its first pack id.
                        if (!_listItemSelected.ContainsKey(pairList.Key))
                        {
                            _listItemSelected.Add(pairList.Key, pairList.Value);
                        }

                        // Marks the tile as worn: the pack tile for pack parts, otherwise the
                        // item's own tile.
                        AddItemSelected(pairList.Value == -1 ? pairList.Key.ToString() : pairList.Value.ToString());

                    }
                }
            }
            // Rebuilds the doll's look from _character and passes this object to the customization
            // call. This runs for any non-empty id.
            CustomAvatarController customAvatarController = _paperMonkey.GetComponent<CustomAvatarController>();
            customAvatarController.SetCustomizationWithCB(_character, false, this.gameObject);
            
            if (itemDesc != null)
            {
                //Weapon
                if (itemDesc.SubCategoryId == ItemSubCategory.SuperPack)
                {
                    // For a pack, the first fans part, if there is one, stands in for the pack in
                    // the gadget check below.
                    List<int> itemsIdSuperPack = GameFlow.VendorCatalogsXML.GetSuperPacksItemsID(itemDesc.ItemId);

                    foreach (int itemIds in itemsIdSuperPack)
                    {
                        ItemDescription itemSuperPack = GameGlobals.ItemHandler.GetItemFromId(itemIds);
                        if (itemSuperPack != null)
                        {
                            if (itemSuperPack.SubCategoryId == ItemSubCategory.Fans)
                            {
                                itemDesc = itemSuperPack;
                                break;
                            }
                        }
                    }
                }

                // Equipment and weapons are shown in use, except style training sets and keep-all
                // items. The doll turns to the default angle, zoom-in stops, and the prefab bundle
                // downloads with OnWeaponLoaded as its callback.
                if (itemDesc.InventoryCategoryID == ItemFilterCategory.Equipment ||
                    itemDesc.InventoryCategoryID == ItemFilterCategory.Weapons)
                {
                    if (itemDesc.SubCategoryId != ItemSubCategory.StyleTrainingSet && itemDesc.ItemActionType != ItemActionType.KeepAll)
                    {
                        _currentRotateToAngle = PAPERDOLL_DEFAULT_ROTATION_ANGLE;
                        _hasPaperDollRotatedToAngle = false;
                        _doPaperDollCamZoomedIn = false;
                        GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnWeaponLoaded, itemDesc, itemDesc.PrefabName);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rotates the or zooms the paperDoll on item equip.
    /// </summary>
    /// <param name="itemDesc">Item desc.</param>
    private void RotateOrZoomPaperDollOnEquip(ItemDescription itemDesc)
    {
        // Clearing both flags starts the turn and zoom work in Update. Backpacks and clips turn
        // the doll to its back at medium zoom. Face, hair, glasses, caps and masks zoom in at the
        // default angle. Everything else uses the default angle at medium zoom.
        _hasPaperDollCamZoomedToFov = false;
        _hasPaperDollRotatedToAngle = false;
        _doPaperDollCamZoomedIn = false;
        if (itemDesc.SubCategoryId.Equals(ItemSubCategory.Backpack) ||
            itemDesc.SubCategoryId.Equals(ItemSubCategory.Clips))
        {
            _currentRotateToAngle = PAPERDOLL_BACKSIDE_ROTATION_ANGLE;
            _doMediumPaperDollCamZoom = true;
        }
        else
        {
            _currentRotateToAngle = PAPERDOLL_DEFAULT_ROTATION_ANGLE;
            if (itemDesc.SubCategoryId.Equals(ItemSubCategory.Face) ||
                itemDesc.SubCategoryId.Equals(ItemSubCategory.Hair) ||
                itemDesc.SubCategoryId.Equals(ItemSubCategory.Glasses) ||
                itemDesc.SubCategoryId.Equals(ItemSubCategory.Cap) ||
                itemDesc.SubCategoryId.Equals(ItemSubCategory.Mask))
            {
                _doPaperDollCamZoomedIn = true;
                _doMediumPaperDollCamZoom = false;
            }
            else
            {
                _doPaperDollCamZoomedIn = false;
                _doMediumPaperDollCamZoom = true;
            }
        }
    }

    /// <summary>
    /// Clears the paper doll clothing.
    /// </summary>
    private void ClearPaperDollClothing()
    {
        // Rebuilding the doll from the player's character drops all try-ons. Worn tiles then get
        // their try-on icons back.
        InitPaperDoll(_addPaperDollItemId);
        ResetAllItemsSelected();
    }

    /// <summary>
    /// Ons the customization done.
    /// </summary>
    private void OnCustomizationDone()
    {
        // Hides the monkey while a pet is the preview, and shows it otherwise.
        if(_currentPetId != -1 && _paperMonkey != null)
        {
            _paperMonkey.GetComponentInChildren<Renderer>().enabled = false;
        }
        else
        {
            _paperMonkey.GetComponentInChildren<Renderer>().enabled = true;
        }
    }

    /// <summary>
    /// What to do when the weapon loads on the paperdoll
    /// </summary>
    public void OnWeaponLoaded(string prefabName, System.Object data)
    {
        // Responds only when the downloaded bundle is the one requested. Any other name hides the
        // monkey labels instead.
        if (prefabName == ((ItemDescription)data).PrefabName)
        {
            // Load the asset, at this point it should be in the cache
            GameObject itemObject = (GameObject)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(prefabName);
            // Only one spawned weapon exists at a time; the previous one is destroyed before a new
            // one is made.
            if (_currentWeaponObject != null)
            {
                Destroy(_currentWeaponObject);
            }
            if (((ItemDescription)data).ItemActionType != ItemActionType.KeepAll)                        //if we want to keep shown, there is nothing to Instantiate
            {
                // Instantiate here
                _currentWeaponObject = (GameObject)Instantiate(itemObject, Vector3.zero, Quaternion.identity);
            }
            CustomAvatarController customAvatarController = _paperMonkey.GetComponent<CustomAvatarController>();
            GameObject weaponObject = null;
            // Keep-all items have no spawned copy, so their components are read from the loaded
            // asset itself.
            if (_currentWeaponObject != null)
            {
                weaponObject = _currentWeaponObject;
            }
            else // In the case of the weapon being the fan we need the instatiated object to work, but keep it hidden.
            {
                weaponObject = itemObject;
            }
            if (paperdollAnimation != null)
            {
                WeaponController weapon = weaponObject.GetComponent<WeaponController>();
                ExplodableController explodable = weaponObject.GetComponent<ExplodableController>();
                MeleeWeaponController meleeWeapon = weaponObject.GetComponent<MeleeWeaponController>();

                // Checks run melee first, then ranged, then explodable. A prefab carrying several
                // of these components is handled as the first match.
                if (meleeWeapon != null)
                {
                    // The weapon's AltUse clip is registered under 'Use' and played once. Update
                    // returns the doll to idle when it ends.
                    paperdollAnimation.AddClip(meleeWeapon.GetClip("AltUse"), "Use");
                    paperdollAnimation.wrapMode = WrapMode.Once;
                    CrossFadePaperDollAnimation("Use");

                    // Melee weapons always use projectile 0, attach at the right thumb, and then
                    // download that projectile.
                    int shootWeaponProjectileIndex = 0;
                    shootWeaponProjectileIndex = Mathf.Min(shootWeaponProjectileIndex, meleeWeapon.ProjectilePrefab.Length - 1);
                    var projectile = meleeWeapon.ProjectilePrefab[shootWeaponProjectileIndex];

                    meleeWeapon.Enable(true, customAvatarController.RightThumbJoint);
                    GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnProjectileDownloaded, (ItemDescription)data, projectile.name);
                }
                else if (weapon != null)
                {
                    paperdollAnimation.AddClip(weapon.GetClip("AltUse"), "Use");
                    paperdollAnimation.wrapMode = WrapMode.Once;
                    CrossFadePaperDollAnimation("Use");

                    // Ranged weapons use projectile 3, clamped to the last one. For example, with
                    // 2 prefabs the index becomes 1.
                    int shootWeaponProjectileIndex = 3;
                    shootWeaponProjectileIndex = Mathf.Min(shootWeaponProjectileIndex, weapon.ProjectilePrefab.Length - 1);
                    var projectile = weapon.ProjectilePrefab[shootWeaponProjectileIndex];

                    Transform joint = GetGadgetJoint(weapon.SnapOnTransform, customAvatarController);
                    // Keep-all items are not attached to a joint, but their projectile is still
                    // downloaded.
                    if (((ItemDescription)data).ItemActionType != ItemActionType.KeepAll)
                    {
                        weapon.Enable(true, joint);
                    }

                    GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnProjectileDownloaded, (ItemDescription)data, projectile.name);
                }
                else if (explodable != null)
                {
                    // Explodables are shown and launched at Clock.time plus 0.08, then attached at
                    // their snap joint. No projectile is downloaded for them.
                    explodable.EnableRenderer();
                    explodable.Launch(Clock.time + 0.08f, 1.0f);
                    explodable.Enable(true, GetGadgetJoint(explodable.SnapOnTransform, customAvatarController));
                }
            }
        }
        else if (_monkeyLabel != null)
        {
            _monkeyLabel.SetDisplay(false);
            _monkeyBackground.SetDisplay(false);
        }
    }

    private void OnProjectileDownloaded(string name, object data)
    {
        // Replaces any earlier projectile with a new one spawned 1 unit left of the monkey and
        // 0.45 above it.
        GameObject projPrefab = (GameObject)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(name);

        if (_currentProjectilePrefab != null)	 //this will destroy the projectiles when they're not in animation																
        {
            Destroy(_currentProjectilePrefab);
        }

        CustomAvatarController customAvatarController = _paperMonkey.GetComponent<CustomAvatarController>();
        Vector3 projectileStartPosition = new Vector3(_paperMonkey.transform.position.x - 1f, _paperMonkey.transform.position.y + .45f, _paperMonkey.transform.position.z);

        _currentProjectilePrefab = (GameObject)Instantiate(projPrefab, projectileStartPosition, Quaternion.identity);
        // Parented to the projectile hand. Its x scale takes the sign of the avatar's x scale so
        // it faces the same way: an avatar scaled -1 turns a scale of 2 into -2.
        _currentProjectilePrefab.transform.parent = customAvatarController.ProjectileHandJoint;
        _currentProjectilePrefab.transform.localScale = new Vector3(_currentProjectilePrefab.transform.localScale.x * Mathf.Sign(customAvatarController.transform.localScale.x),
            _currentProjectilePrefab.transform.localScale.y, _currentProjectilePrefab.transform.localScale.z);
        ProjectileController projectile = _currentProjectilePrefab.GetComponent<ProjectileController>();
		
		// Keep-all items keep the projectile visible after launch.
		bool keepVisible = false;
		if(((ItemDescription)data).ItemActionType == ItemActionType.KeepAll)
		{
			keepVisible = true;
		}

        // Fans, style training sets and hide-all items launch with 0 as the second value. Every
        // other projectile uses -2.
        if (((ItemDescription)data).SubCategoryId.Equals(ItemSubCategory.Fans) || ((ItemDescription)data).SubCategoryId.Equals(ItemSubCategory.StyleTrainingSet) || ((ItemDescription)data).ItemActionType.Equals(ItemActionType.HideAll))
        {
            projectile.Launch(Clock.time + 0.08f, 0.0f, 0.0f, _paperMonkey.GetComponent<CustomAvatarController>(), 0, 5.0f, keepVisible, false);
        }
        else
        {
            projectile.Launch(Clock.time + 0.08f, -2.0f, 0.0f,  _paperMonkey.GetComponent<CustomAvatarController>(), 0, 5.0f, keepVisible, false);
        }
    }

    /// <summary>
    /// Snap types that are not listed fall back to the right hand. Root_Transform attaches to this UI
    /// object's own transform.
    /// </summary>
    private Transform GetGadgetJoint(GadgetDefines.SnapOnTransformType snapOnTransform, CustomAvatarController customAvatarController)
    {
        Transform joint = null;
        if (snapOnTransform == GadgetDefines.SnapOnTransformType.Root_Transform)
        {
            joint = transform;
        }
        else if (snapOnTransform == GadgetDefines.SnapOnTransformType.LeftHand_Transform)
        {
            joint = customAvatarController.LeftHandJoint;
        }
        else if (snapOnTransform == GadgetDefines.SnapOnTransformType.RightThumb_Transform)
        {
            joint = customAvatarController.RightThumbJoint;
        }
        else if (snapOnTransform == GadgetDefines.SnapOnTransformType.LeftThumb_Transform)
        {
            joint = customAvatarController.LeftThumbJoint;
        }
		else if(snapOnTransform == GadgetDefines.SnapOnTransformType.LeftCapitate_Transform)
		{
			// The left capitate snap point maps to the projectile hand joint.
			joint = customAvatarController.ProjectileHandJoint;
		}
        else
        {
            joint = customAvatarController.RightHandJoint;
        }
        return joint;
    }

    public void OnPetLoaded(string prefabName, System.Object data)
    {
        // data carries the requested prefab name. A mismatch hides the monkey labels instead.
        if (prefabName == (string)data)
        {
            GameObject petGameObject = (GameObject)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(prefabName);
            
            // PetBuilder receives _paperPet, the loaded PetInformation and PetReadyCB, which
            // finishes the preview.
            new PetBuilder(_paperPet, petGameObject.GetComponent<PetInformation>(), PetReadyCB);
        }
        else if (_monkeyLabel != null)
        {
            _monkeyLabel.SetDisplay(false);
            _monkeyBackground.SetDisplay(false);
        }
    }

    public void PetReadyCB(bool success, Dictionary<PetAnimInfo.AnimType, List<PetAnimInfo>> dict)
    {
        // Loops the stand clip and keeps the skinned mesh updating off screen. It then places the
        // pet with the pet field of view, pushes the background to _petBackGroundPosZ, and hides
        // the monkey.
        string standAnimName = PetAnimInfo.AnimType.Stand.ToString();
        _paperPet.GetComponentInChildren<SkinnedMeshRenderer>().updateWhenOffscreen = true;
		
        AnimationController anim_controller = _paperPet.GetComponent<AnimationController>();
        anim_controller.SetWrapMode(standAnimName, WrapMode.Loop);
        anim_controller.Play(standAnimName);
        _paperPet.transform.position = new Vector3(_paperMonkey.transform.position.x, _petZoomY, _petZoomZ);
        GameFlow.PaperDollCam.fov = _petZoomFOV;
        GameFlow.PaperdollCloner.PaperDollBackground.transform.position = new Vector3(GameFlow.PaperdollCloner.PaperDollBackground.transform.position.x,
        GameFlow.PaperdollCloner.PaperDollBackground.transform.position.y ,_petBackGroundPosZ);
        _paperMonkey.GetComponentInChildren<Renderer>().enabled = false;

        if (_monkeyLabel != null)
        {
            _monkeyLabel.SetDisplay(false);
            _monkeyBackground.SetDisplay(false);
        }
    }

    /// <summary>
    /// Sets the selection texture to the 'equipped' state
    /// </summary>
    /// <param name="ItemId">Item identifier.</param>
    private void AddItemSelected(string ItemId)
    {
        // Each id is kept once. Only the first tile showing that id switches to its take-off icon.
        if (!_listIdSelected.Contains(ItemId))
        {
            _listIdSelected.Add(ItemId);
        }

        foreach (UIVendorItem uv in _vendorItem)
        {
            if (uv != null &&
                uv.GetItemIdAsString() != null && uv.GetItemIdAsString().Equals(ItemId))
            {
                uv.ChangeToTakeOffClothing();
                break;
            }
        }
    }

    /// <summary>
    /// Sets the selection texture of the 'removed' item
    /// </summary>
    /// <param name="ItemId">Item identifier.</param>
    private void RemoveItemSelected(string ItemId)
    {
        // Only the tile icon changes; _listIdSelected is left as it is.
        foreach (UIVendorItem uv in _vendorItem)
        {
            if (uv != null &&
                uv.GetItemIdAsString() != null && uv.GetItemIdAsString().Equals(ItemId))
            {
                //we don't need to keep track of taken off items
                uv.ChangeToTryOnClothing();
                break;
            }
        }
    }

    /// <summary>
    /// Resets the item selections to Tryon state for equipped items.
    /// </summary>
    private void ResetAllItemsSelected()
    {
        // Every worn tile goes back to the try-on icon; _listIdSelected keeps its entries.
        foreach (UIVendorItem uv in _vendorItem)
        {
            if (_listIdSelected.Contains(uv.GetItemIdAsString()))
            {
                uv.ChangeToTryOnClothing();
            }
        }
    }

    /// <summary>
    /// Buys the NC.
    /// </summary>
    private void BuyNC()
    {
        // Unregistered players get the registration menu. Registered players get a premium
        // confirmation, whose answer returns through OnConfirmation.
        _bigBuyMoreCoconutButton.GetComponent<UIAnimation>().PlayAnimation(true);
		
		if( ((CharacterLightData)GameGlobals.CharacterInfos.PlayerInfos.Character).Registered == false )
		{
			GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.RegisterFromPremium);        
			Omniture.LogOmniture("MQStats.trackRegisterPopup", "premium");
		}
		else
		{
			Omniture.LogOmniture("MQStats.trackGetNC");
			GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.ZenveLin, this.gameObject, _confirmBuyZenveLin);
		}
    }

    /// <summary>
    /// Opens the menu hands.
    /// </summary>
    /// <param name="menuName">Menu name.</param>
    /// <param name="data">Data.</param>
    private void OpenMenuHands(string menuName, System.Object data)
    {
        // One-shot handler: it unsubscribes once the hands menu is the menu instantiated, then
        // initializes that menu.
        if (menuName == GameFlow.HUDWindow.Hands.MenuName)
        {
            GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuHands;
             
            UIHands uiHands = GameFlow.HUDWindow.Hands.Menu.GetComponent<UIHands>();
			uiHands.Initialize(null, 2);
        }
    }

    /// <summary>
    /// Prints the hierachy.
    /// </summary>
    /// <param name="gameObject">Game object.</param>
    private void PrintHierarchy(GameObject gameObject)
    {
        // Logs the object and then each ancestor up to the root, one error line per level.
        if (gameObject != null)
        {
            GameFlow.LogError(gameObject.name, gameObject);
            if (gameObject.transform.parent != null)
            {
                PrintHierarchy(gameObject.transform.parent.gameObject);
            }
        }        
    }

	/// <summary>
	/// UITrade2 NPC init
	/// </summary>
	private void Init()
	{
		// Runs once and binds every child the screen uses, so it must come before drawing or
		// equipping. The FindChild paths are fixed names within this prefab.
		if(!_init)
		{
            _mainContainer = GetComponent<UIContainer>();     
			_bigBuyMoreCoconutButton = transform.FindChild("BigBuyMoreCoconutButton").GetComponent<UIButton>();
			_bigBuyMoreCoconutButton.MessageOnClick = "BuyNC";
            _bigBuyMoreCoconutButton.enabled = true;

			_zenveLinLabel = transform.FindChild("CoconutsCount").GetComponent<UILabel>();
			_bananaCash = transform.FindChild("BananasCount").GetComponent<UILabel>();
			_levelTextLabel = transform.FindChild("LevelText").GetComponent<UILabel>();
            _clearButton = transform.FindChild("ClearButton").GetComponent<UIButton>();
            _clearButton.enabled = true;
            _categoryName = transform.FindChild("CategoryName").GetComponent<UILabel>();
            _categoryName.enabled = true;
            Vector2 point = new Vector2(212.0f, 287.8f);
            _categoryName.RotateAroundPivot(point, 268.8f);
            _nextButton = new UIButton[ (int)(ItemListType.ItemListTypeCount)];
            _prevButton = new UIButton[ (int)(ItemListType.ItemListTypeCount)];

            // Zoom buttons are optional. When they are present, the camera starts at medium zoom.
            if (transform.FindChild("ZoomButtons") != null)
            {
                GameFlow.PaperDollCam.fieldOfView = ZOOM_MEDIUM_FOV;
                _zoomInButton = transform.FindChild("ZoomButtons/ZoomInButton").GetComponent<UIButton>();
                _zoomOutButton = transform.FindChild("ZoomButtons/ZoomOutButton").GetComponent<UIButton>();
                _zoomInButton.enabled = true;
                _zoomOutButton.enabled = true;
            }

            _nextButton[(int)ItemListType.VendorItems] = transform.FindChild("NextNormalButton").GetComponent<UIButton>();
            _prevButton[(int)ItemListType.VendorItems] = transform.FindChild("PreviousNormalButton").GetComponent<UIButton>();
            // The become-member button lives on the parent and may be absent.
            Transform becomeMember = transform.parent.FindChild("BecomeMember");
            if (becomeMember != null)
            {
                _becomeMember = becomeMember.GetComponent<UIButton>();
            }

            _background = transform.FindChild("BackGround").GetComponent<UILabel>();
			
			Transform pageCountLabel = transform.FindChild("PageCountLabel");
			_pageCountLabel[(int)ItemListType.VendorItems] = pageCountLabel != null ? pageCountLabel.GetComponent<UILabel>() : null ;
			
			// Six tile slots, VendorItem0 to VendorItem5, are bound here. This overrides any
			// per-page value set before Init.
			_displayedPerPage[(int)ItemListType.VendorItems] = 6;
			_vendorItem = new UIVendorItem[_displayedPerPage[(int)ItemListType.VendorItems]];
			
			for(int i = 0 ; i < _displayedPerPage[ (int)ItemListType.VendorItems ]; ++i )
			{
				_vendorItem[i] = transform.FindChild("SellArea/VendorItem" + i).GetComponent<UIVendorItem>() ;
			}
			
			
			// Every list starts empty, so UpdateVendorList can append to it.
			for( int i = 0; i < (int)ItemListType.ItemListTypeCount; ++i )
			{
				_listItems[i] = new List<ItemDescription>();
			}
			
			_currentPage[(int)ItemListType.VendorItems]  = 0;
			
			// Balance labels are filled from the player's character right away.
			UpdateCash(GameGlobals.CharacterInfos.PlayerInfos.Character.Cash);
			UpdateZenveLin(GameGlobals.CharacterInfos.PlayerInfos.Character.ZenveLin);

            _levelTextLabel.SetText( "Level " + ((CharacterLightData)GameGlobals.CharacterInfos.PlayerInfos.Character).GlobalLevel );
        
			// Localization runs before any drawing, so page labels and messages already hold their
			// texts. The paper doll is set up afterwards.
			Localization();
            InitPaperDoll(_addPaperDollItemId);

            // Monkey labels are optional. The checks on _monkeyLabel elsewhere expect it to stay
            // null when they are missing.
            if (transform.FindChild("MonkeyBackground") != null)
            {
                _monkeyLabel = transform.FindChild("MonkeyBackground").GetComponent<UILabel>();
                _monkeyBackground = transform.FindChild("MonkeyLabel").GetComponent<UILabel>();

            }
            
            UIContainer parent = transform.parent.GetComponent<UIContainer>();
            parent.SetDisplay(true);
            
            // The sorting dropdown reports clicks through DropdownClicked.
            DropdownMenu = transform.FindChild("SortingDropDown/DropdownMenu").GetComponent<UIDropdownMenu>();
            DropdownMenu.ActivateMenuButtons();
            _rotateButton = transform.FindChild("RotateButton").GetComponent<UIButton>();
           
            _init = true;
		}
    }

    private void SetPetAvailability()
    {
        // The panel shows only when this buy view is visible and the vendor sells pets. Any pet
        // preview is destroyed, which covers switching to the sell tab.
        bool displayPetAvailability = _mainContainer.GetDisplay() ? NeedToBlockPetStore() : false;
        if (_becomeMember != null )
        {
            _becomeMember.SetDisplay(displayPetAvailability);
        }
        if(PetAvailability != null)
        {
            PetAvailability.SetDisplay(displayPetAvailability);
        }

        if(_paperPet != null)   // Destroy the pet if the player went to the Sell tab when this one was on the paperdoll
        {
            DestroyImmediate(_paperPet);
        }
    }

    private bool NeedToBlockPetStore()
    {
        return isVendorSellPet();
    }

    private bool isVendorSellPet()
    {
       return _vendorStatus == NPCController.NPCStatus.Pets;
    }

    /// <summary>
    /// Switches from sell.
    /// </summary>
    public void SwitchFromSell()
    {
        // Coming back from the sell tab: the buy view is shown and the pet panel is evaluated
        // again.
        _mainContainer.SetDisplay(true);
        SetPetAvailability();
    }

    private bool RotatePaperDollToApproxAngle(float rotateToAngle)
    {
        // Turns the monkey one step and returns true once the target lies strictly within 30
        // degrees of the new angle; that last step is not applied. Example at 0.016 s per frame:
        // the step is 16. From 250 the new angle 266 gives the window (236, 296), which holds 280,
        // so the doll stays at 250.
        Transform paperDollMonkey = GameFlow.PaperDollMonkey.transform;
               
        Vector3 rotateAngles = paperDollMonkey.rotation.eulerAngles;
        rotateAngles.y += AUTO_PAPERDOLL_ROTATION_SPEED * Time.deltaTime;

        float approximation = DRAG_ROTATION_SPEED;
        float minApproximation = Mathf.Floor(rotateAngles.y) - approximation;
        float maxApproximation = Mathf.Floor(rotateAngles.y) + approximation;
        float rotateFloor = Mathf.Floor(rotateToAngle);

        if (rotateFloor > minApproximation && rotateFloor < maxApproximation)
        {            
            return true;
        }
        paperDollMonkey.rotation = Quaternion.Euler(rotateAngles);
        return false;
    }

    /// <summary>
    /// Rotate the paperdoll on an Angle
    /// </summary>
    /// <param name="rotateAngle">Rotate angle.</param>
    public void MouseRotationX(float rotateAngle)
    {
        Transform paperDollMonkey = null;

        // Dragging turns the pet if one is shown, otherwise the monkey. A drag value of 1 over a
        // 0.02 s frame turns it 0.6 degrees.
        if (_paperPet != null)
        {
            paperDollMonkey = _paperPet.transform;
        }
        else if (_paperMonkey != null)
        {
            paperDollMonkey = _paperMonkey.transform;
        }
        if (paperDollMonkey != null)
        {
            // The rotate button shows its pressed texture once dragging starts.
            if (RotateButtonDownStateTexture != null)
            {
                _rotateButton.ChangeNormalBackground(RotateButtonDownStateTexture);
            }

            Vector3 rotateAngles = paperDollMonkey.rotation.eulerAngles;
            rotateAngles.y += rotateAngle * DRAG_ROTATION_SPEED * Time.deltaTime;
            paperDollMonkey.rotation = Quaternion.Euler(rotateAngles);
        }
        else
        {
            GameFlow.LogError("PaperDoll monkey not found");
        }
    }
	
	/// <summary>
	/// Displays the vendor items.
	/// </summary>
	/// <param name="AItemListType">A item list type.</param>
	protected void DrawVendorItems(ItemListType aItemListType)
	{
		// A plain draw is not a refresh, so product views are tracked.
		DrawVendorItems(aItemListType, false);
	}
	
	/// <summary>
	/// Displays the vendor items.
	/// </summary>
	/// <param name="AItemListType">A item list type.</param>
	private void DrawVendorItems(ItemListType aItemListType, bool refresh)
	{
        if (Debug.isDebugBuild)
        {
            Debug.Log("^^^^^^^^^^^^^^^^^^ DRAWING VENDOR ITEMS!!");
        }
		
		int itemListType = (int) aItemListType;
		
		// Every slot on the page is hidden first, so slots past the end of the list stay hidden.
		for(int i = 0; i < _displayedPerPage[itemListType]; ++i)
		{
			switch(aItemListType)
			{
			case ItemListType.VendorItems:
				_vendorItem[i].SetDisplay(false);
				break;
			default:
				break;
			}
		}
		
        // Hook result: an item id to flash on this page, or 0 for none.
        int selectedIndex = OpenAtSpecificPage(itemListType);

		List<TradeItemObjectForTracking> packageItemsForTracking = new List<TradeItemObjectForTracking>() ;
		int itemCount = 0;
		bool skipCap = false;
        // Draws indices from page times page size up to the next page start, stopping at the list
        // end. For example, 14 items at 6 per page on page 2 fill slots 0 and 1 with items 12 and
        // 13.
        for (int i = _currentPage[itemListType] * _displayedPerPage[itemListType];
			i < (_currentPage[itemListType] + 1) * _displayedPerPage[itemListType]; ++i)
		{
			if (i >= _listItems[itemListType].Count)
			{
                break;
            }
			
			// Tiles receive a new ItemDescription built from the listed one.
			ItemDescription itemDesc = new ItemDescription(_listItems[itemListType][i]);
			
            UIVendorItem item = null;
            switch(aItemListType)
            {
                case ItemListType.VendorItems:
                    item = _vendorItem[itemCount];
                    break;
                default:
                    break;
            }
			
			int backGrpundTextureIndex = (int)BackgroundItemTexture.Normal;
			int backGrpundTextureIndexCash = (int)BackgroundItemTexture.GreyUnique;
            item.SetDisplay(true);
			
			Texture2D backGroundTexture = null;
			Texture2D backGroundTextureCash = null;
			Texture2D iconNormalTexture = null;
			Texture2D iconTexture = null;
			
			
			// Premium items and the tutorial pants use premium textures. Tryable items, and packs
			// with a tryable part, get the take-off icon if their id is in _listIdSelected and the
			// try-on icon otherwise. Other premium items get the premium hover texture.
			bool isTutorialItem = _listItems[itemListType][i].ItemId == TUTORIAL_PANTS_ID;			
			if(_listItems[itemListType][i].Currency == CurrencyType.MCurrency || isTutorialItem)
			{
				backGroundTexture = BackgroundItemZenveLin[backGrpundTextureIndex];
				backGroundTextureCash = BackgroundItemZenveLin[backGrpundTextureIndexCash];
				iconNormalTexture = ItemMouseOverAndClick[(int)ItemMouseOverAndClickTexture.PremiumMouseClick];
                if (IsTryable(_listItems[itemListType][i]))
                {
                    item.TryOnClothing = ItemMouseOverAndClick[(int)ItemMouseOverAndClickTexture.TryOnClothes];
                    item.TakeOffClothing = ItemMouseOverAndClick[(int)ItemMouseOverAndClickTexture.TakeOffClothes];

                    if (_listIdSelected.Contains(_listItems[itemListType][i].ItemId.ToString()))
                    {
                        iconTexture = ItemMouseOverAndClick[(int)ItemMouseOverAndClickTexture.TakeOffClothes];
                    }
                    else
                    {
                        iconTexture = ItemMouseOverAndClick[(int)ItemMouseOverAndClickTexture.TryOnClothes];
                    }
                }
                else if (_listItems[itemListType][i].SubCategoryId == ItemSubCategory.SuperPack)
                {
                    List<int> itemsIdSuperPack = GameFlow.VendorCatalogsXML.GetSuperPacksItemsID(_listItems[itemListType][i].ItemId);
                    foreach (int itemId in itemsIdSuperPack)
                    {
                        ItemDescription itemSuperPack = GameGlobals.ItemHandler.GetItemFromId(itemId);
                        if (itemSuperPack != null)
                        {
                            if (IsTryable(itemSuperPack))
                            {
                                iconTexture = ItemMouseOverAndClick[(int)ItemMouseOverAndClickTexture.TryOnClothes];
                                item.TryOnClothing = ItemMouseOverAndClick[(int)ItemMouseOverAndClickTexture.TryOnClothes];
                                item.TakeOffClothing = ItemMouseOverAndClick[(int)ItemMouseOverAndClickTexture.TakeOffClothes];
                                if (_listIdSelected.Contains(_listItems[itemListType][i].ItemId.ToString()))
                                {
                                    iconTexture = ItemMouseOverAndClick[(int)ItemMouseOverAndClickTexture.TakeOffClothes];
                                }
                                else
                                {
                                    iconTexture = ItemMouseOverAndClick[(int)ItemMouseOverAndClickTexture.TryOnClothes];
                                }

                                break;
                            }
                        }
                    }
                }
                else
                {
                    iconTexture = ItemMouseOverAndClick[(int)ItemMouseOverAndClickTexture.PremiumMouseOver];
                }
			}
			else
			{ 
				// Soft-currency items always get the normal click and hover textures.
				backGroundTexture = BackgroundItemBananas[backGrpundTextureIndex];
				backGroundTextureCash = BackgroundItemBananas[backGrpundTextureIndexCash];
				iconNormalTexture = ItemMouseOverAndClick[(int)ItemMouseOverAndClickTexture.NormalMouseClick];
				iconTexture = ItemMouseOverAndClick[(int)ItemMouseOverAndClickTexture.NormalMouseOver];
			}
			
			// The tutorial pants show the fake price instead of the catalog price.
			if (isTutorialItem)
			{
				item.SetItemPrice(_listItems[itemListType][i].Currency, 
				                  TUTORIAL_PANTS_FAKE_NC_AMOUNT, 
				                  backGroundTexture, 
				                  iconNormalTexture,
				                  iconTexture,
				                  backGroundTextureCash);
			}
			else 
			{
				item.SetItemPrice(_listItems[itemListType][i].Currency, 
				                  _listItems[itemListType][i].RegularPrice, 
				                  backGroundTexture, 
				                  iconNormalTexture,
				                  iconTexture,
				                  backGroundTextureCash);
			}
		
			
			//Set the itemDescription to display its info.
			item.BroadcastMessage("SetItem", itemDesc, SendMessageOptions.DontRequireReceiver);
			item.SetItemName(itemDesc.ItemName);
            
			// Flashes only when the hook named an item and this tile shows it.
			if(selectedIndex != 0 && itemDesc.ItemId == selectedIndex)
			{
				_flashingLabel = item.GetPreviewIconLabel();
				_flashingLabel.StartFlashing(12, Color.white, new Color(1.0f, 1.0f, 1.0f, 0.25f), 0.25f, false, false);
			}
			
            // The preview gets the discount price only inside the discount window, and -1
            // otherwise. It also gets whether a trail pass key is already held, and the grey-out
            // state for owned unique items.
            bool needTrailPassKey = DoesUserHaveTrailPassKey(itemDesc);
            bool shouldItemBeGreyedOut = ShouldItemBeGreyedOut(itemDesc);
            item.SetItemPreviewIcon( GameFlow.IconBankManager.GetItemIcon( itemDesc.PrefabName ),
			                        itemDesc.RarityId,
			                        itemDesc.LevelRequired,
			                        itemDesc.Tribe,
			                        itemDesc.ItemId.ToString(),
			                        itemDesc.IsInDiscountWindow(GameGlobals.Now) ? itemDesc.DiscountPrice : -1,
                                    needTrailPassKey,
			                        skipCap,
                                    shouldItemBeGreyedOut);


            // itemCount picks the next free slot, independent of the list index.
            ++itemCount;
			
			//Track vendor items
			TradeItemObjectForTracking packageItemForTracking = TradeItemObjectForTracking.packageItemTracking(itemDesc);
			packageItemsForTracking.Add(packageItemForTracking);
			
			// Update the display of items
			if( isTutorialItem)
			{
				// Every tile drawn after the tutorial pants on this page is passed skipCap set to
				// true.
				skipCap = true;
			}
		}
		
		// Product views are tracked only on non-refresh draws with a vendor set, as JSON built by
		// LitJson.
		if(!refresh && _currentVendor != null)
		{
		    Omniture.LogOmniture("MQStats.viewProducts", _currentVendor.GoId, _currentVendor.VendorId, JsonMapper.ToJson(packageItemsForTracking));
		}
		
        // Paging buttons appear only when there are more items than one page holds. Previous
        // always mirrors next.
        _nextButton[itemListType].SetDisplay(_listItems[itemListType].Count > _displayedPerPage[itemListType]);           
        _prevButton[itemListType].SetDisplay(_nextButton[itemListType].GetDisplay());
		
		if(_pageCountLabel[itemListType] != null)
		{
			// Page count is the ceiling of items over page size, with a minimum of 1. For example,
			// 14 items at 6 per page gives 3, and an empty list gives 1.
			int count = System.Math.Max((int)System.Math.Ceiling(((double)_listItems[itemListType].Count) / _displayedPerPage[itemListType]), 1);
			_pageCountLabel[itemListType].SetText(string.Format(_pageCount, _currentPage[itemListType] + 1, count ));
		}
	}

    /// <summary>
    /// Does the user have trailpass key when equipping the item
    /// </summary>
    /// <param name="tradeItem"></param>
    /// <returns></returns>
    private bool DoesUserHaveTrailPassKey(ItemDescription tradeItem)
    {
        ItemDescription trailPassKey = null;
        bool needTrailPassKey = false;

        // Returns true when the player already holds this trail pass key. For packs, any trail
        // pass key part found in inventory counts. Any other item returns false.
        if (tradeItem.SubCategoryId == ItemSubCategory.TrailPassKey)
        {
            trailPassKey = GameFlow.InventoryManager.GetItemInfoFromInventoryByID(tradeItem.ItemId);
        }
        else if (tradeItem.SubCategoryId.Equals(ItemSubCategory.SuperPack))
        {
            List<int> itemsIdSuperPack = GameFlow.VendorCatalogsXML.GetSuperPacksItemsID(tradeItem.ItemId);
            foreach (int itemIds in itemsIdSuperPack)
            {
                ItemDescription itemSuperPack = GameGlobals.ItemHandler.GetItemFromId(itemIds);
                if (itemSuperPack != null)
                {
                    if (itemSuperPack.SubCategoryId == ItemSubCategory.TrailPassKey)
                    {
                        trailPassKey = GameFlow.InventoryManager.GetItemInfoFromInventoryByID(itemSuperPack.ItemId); 
                        if (trailPassKey != null)
                        {
                            break;
                        }
                    }
                }
            }
        }
        if (trailPassKey != null)
        {
            needTrailPassKey = true;
        }

        return needTrailPassKey;
    }

    private bool IsTryable(ItemDescription itemDesc)
    {
        bool retVal = false;
        // Clothes, accessories, bling and equipment can be tried on. Among weapons, only fans can.
        retVal = itemDesc.InventoryCategoryID == ItemFilterCategory.Clothes ||
                           itemDesc.InventoryCategoryID == ItemFilterCategory.Accessory ||
                            itemDesc.InventoryCategoryID == ItemFilterCategory.Bling ||
                          itemDesc.InventoryCategoryID == ItemFilterCategory.Equipment;

        if (!retVal)
        {
            if (itemDesc.InventoryCategoryID == ItemFilterCategory.Weapons
                && itemDesc.SubCategoryId == ItemSubCategory.Fans)
            {
                retVal = true;
            }
        }

        return retVal;
    }
	
	/// <summary>
	/// Make sure the forge collections can get the focus from idol collector requests.
	/// </summary>
	/// <returns>The index of the section to open first.</returns>
	/// <param name="indexSection">Base value suggestion for the index to open.</param>
	protected virtual int OpenAtSpecificPage(int indexSection)
	{
		// Default: no item to flash. Subclasses return an item id to focus.
		return 0;
	}
	
	/// <summary>
	/// Updates the cash.
	/// </summary>
	private void UpdateCash(int cashAmount)
	{
		// Formatted with GameFlow's cap and indicator for large banana counts.
		_bananaCash.SetText( GameFlow.GetFormattedCount(cashAmount, GameFlow.MAX_VISUAL_BANANA_COUNT, GameFlow.MAX_VISUAL_BANANA_INDICATOR));
	}
	
	/// <summary>
	/// Updates the zenvelin and member rank.
	/// </summary>
	private void UpdateZenveLin(int zenveLinAmount)
    {
        // During the tutorial the label shows the balance plus the fake amount, so 0 shows 'You
        // have: 1', and the party panel is not updated.
        if (_inTutorialItemId != string.Empty)
        {
            int amount = zenveLinAmount + TUTORIAL_PANTS_FAKE_NC_AMOUNT;
            _zenveLinLabel.SetText("You have: " + GameFlow.GetFormattedCount(amount));
        }
        else
        {
            _zenveLinLabel.SetText("You have: " + GameFlow.GetFormattedCount(zenveLinAmount));
            // Outside the tutorial, the premium balance on the first party member panel is
            // refreshed too.
            Transform childTransform = GameFlow.HUDWindow.GroupParty.transform.FindChild("PlayerZone_1");
            UIPartyMember uiPartyMember = childTransform.GetComponent<UIPartyMember>();
            uiPartyMember.SetZenveLin();
        }
	}
		
	public void Gift(string itemId)
	{
		// A shortage of either currency opens an indication window. Otherwise the gift card menu
		// opens with the item, and OpenMenuGiftCardMenu fills it in once it exists.
		GameFlow.HUDWindow.PlayUISound("OnSelect");
		
		ItemDescription item = GameGlobals.ItemHandler.GetItemFromId( int.Parse(itemId) );
		
		if(item != null)
		{
			if( item.Currency == CurrencyType.SCurrency && GameGlobals.CharacterInfos.PlayerInfos.Character.Cash < item.GetPrice() )
			{
				_confirmationWindowType = ConfirmationWindowType.DoNothing;
				
				_serverResponse = _msgGiftBananaError;
				// The banana icon token is replaced with the token for icon index 1.
				_serverResponse = _serverResponse.Replace("<Banana icon>", GetIconString(1));
				GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.VendorIndication,
						this.gameObject, _serverResponse, GameFlow.HUDWindow.Currency, ConfirmationDefines.ConfirmationButton.No);
			}
			else if( item.Currency == CurrencyType.MCurrency  && GameGlobals.CharacterInfos.PlayerInfos.Character.ZenveLin < item.GetPrice() )
			{                    
			    _confirmationWindowType = ConfirmationWindowType.DoNothing;

                _serverResponse = _msgGiftNCError;
				GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.VendorIndication,
                            this.gameObject, _msgGiftNCError, GameFlow.HUDWindow.Currency, ConfirmationDefines.ConfirmationButton.Nothing);
			}
			else
			{
				// Unsubscribing before subscribing keeps a single handler however often this runs.
				GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuGiftCardMenu;
	            GameFlow.HUDWindow.MenuInstantiateDone += OpenMenuGiftCardMenu;
	
				GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.GiftCardMenu, item);
			}
		}
	}

	private void OpenMenuGiftCardMenu(string menuOpened, object data)
	{
		// One-shot: it removes itself once the gift card menu appears, then gives the card the
		// gifting context, the vendor ids and the item.
		if (menuOpened == GameFlow.HUDWindow.GiftCardMenu.MenuName) 
		{
			GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuGiftCardMenu;
			
			ItemDescription itemDescription = data as ItemDescription;
			if( itemDescription != null )
			{
				UIGiftingCard uiCard = GameFlow.HUDWindow.GiftCardMenu.Menu.GetComponent<UIGiftingCard>();
				uiCard.GiftingContext = GetGiftingContext();
				uiCard.GiftVendorId = _currentVendor.VendorId;
                uiCard.GiftItem = itemDescription;
                uiCard.GiftVendorGoId = _currentVendor.GoId;   
			}
		}
	}
	
	/// <summary>
	/// Validate if the player buy the item
	/// </summary>
	/// <param name="obj"></param>
	public void BuyItem(string itemId)
	{
		GameFlow.HUDWindow.PlayUISound("OnSelect");
		
		ItemDescription item = GameGlobals.ItemHandler.GetItemFromId( int.Parse(itemId) );
		
		if(item != null)
		{	
			// A soft-currency shortfall stores the banana error text, with the icon token set to
			// index 1.
			if( item.Currency == CurrencyType.SCurrency && GameGlobals.CharacterInfos.PlayerInfos.Character.Cash < item.GetPrice())
			{
				_confirmationWindowType = ConfirmationWindowType.DoNothing;
				
				_serverResponse = _msgBananaError;
				_serverResponse = _serverResponse.Replace("<Banana icon>", GetIconString(1));
            }

            // A premium shortfall shows the NC error unless the tutorial purchase is active.
            // Otherwise the purchase confirmation menu opens with the item, and OpenBuyItemMenu
            // fills it in.
            if (item.Currency == CurrencyType.MCurrency && GameGlobals.CharacterInfos.PlayerInfos.Character.ZenveLin < item.GetPrice() && _inTutorialItemId == string.Empty)
            {
				_confirmationWindowType = ConfirmationWindowType.DoNothing;
                
                _serverResponse = _msgNcError;
				GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.VendorIndication,
                            this.gameObject, _serverResponse, GameFlow.HUDWindow.Currency, ConfirmationDefines.ConfirmationButton.Nothing);
            }
            else
            {
                GameFlow.HUDWindow.MenuInstantiateDone -= OpenBuyItemMenu;
                GameFlow.HUDWindow.MenuInstantiateDone += OpenBuyItemMenu;

                GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.NcMallPurchaseConfirmationMenu, item);
            }
		}
    }

    private void OpenBuyItemMenu(string menuOpened, object data)
    {
        // One-shot: it fills the confirmation menu. A vendor with no GoId gets -1, and int.Parse
        // throws on a GoId that is not numeric. Opening this menu ends the tutorial purchase
        // state.
        if (menuOpened == GameFlow.HUDWindow.NcMallPurchaseConfirmationMenu.MenuName)
        {
            GameFlow.HUDWindow.MenuInstantiateDone -= OpenBuyItemMenu;

            ItemDescription itemDescription = data as ItemDescription;
            if (itemDescription != null)
            {
                UINcMallPurchaseConfirmation uiCard = GameFlow.HUDWindow.NcMallPurchaseConfirmationMenu.Menu.GetComponent<UINcMallPurchaseConfirmation>();
                uiCard.NcMallVendorId = !string.IsNullOrEmpty(_currentVendor.GoId) ? int.Parse(_currentVendor.GoId) : -1;
                uiCard.NcMallItem = itemDescription;
                if (_inTutorialItemId != string.Empty)
                {
                    _inTutorialItemId = string.Empty;
                }
            }
        }
    }

    public void PlayVictoryPurchaseAnimation()
    {
        // Removes any pet preview and shows the monkey. It then plays the monkey's
        // QuestcompletedLevelUp clip once under 'Use', so Update zooms out during the clip and
        // back to medium after it.
        _currentPetId = -1;

        if (_paperPet != null)
        {
            DestroyImmediate(_paperPet);
            ZoomPaperDollToFov(ZOOM_MEDIUM_FOV);
        }

        OnCustomizationDone();
        Animation monkeyAnimation = _paperMonkey.GetComponent<Animation>();
        paperdollAnimation.AddClip(monkeyAnimation.GetClip("QuestcompletedLevelUp"), "Use");
        paperdollAnimation.wrapMode = WrapMode.Once;
        CrossFadePaperDollAnimation("Use");

    }

    private IEnumerator Logout()
    {
        // Waits one frame, then opens the logout URL from Configuration.
        yield return null;
        Application.OpenURL(Configuration.LogoutUrl);
    }
	
	/// <summary>
	/// Gets the interaction result.
	/// </summary>
	/// <param name='result'>
	/// Result.
	/// </param>
	private void GetInteractionResult(int result)
	{
		// Maps the server result to a message. 0 refreshes both balances and leaves the message
		// empty. -1 to -8 get fixed texts. Any other code leaves the message empty but still plays
		// the error sound.
		_serverResponse = string.Empty;
		
		switch(result)
		{
		case 0: //CInteractionResult.OK
			UpdateCash(GameGlobals.CharacterInfos.PlayerInfos.Character.Cash);
            UpdateZenveLin(GameGlobals.CharacterInfos.PlayerInfos.Character.ZenveLin);
			break;
		case -1: //CInteractionResult.kErrorVendorInvalid
			_serverResponse = "Invalid Vendor ID";
			break;
		case -2: //CInteractionResult.kErrorItemInvalid
			_serverResponse = "Invalid Item ID";
			break;
		case -3: //CInteractionResult.kErrorNotEnoughCash
			_serverResponse = "Not Enough Cash";
			break;
		case -4:
			_serverResponse = "Not Enough Reputation";
			break;
		case -5: // CInteractionResult.kErrorHaveStackFull:
			_serverResponse = "Cash Error";
			break;
		case -6:
			_serverResponse = "Not Enough Item";
			break;
		case -7:
			_serverResponse = "Not For Sale";// CInteractionResult.kNotForSale
			break;
		case -8:
			_serverResponse = "Not For Buy";// CInteractionResult.kNotForBuy
			break;
		default:
			break;
		}
		
		if(result != 0) // CInteractionResult.OK
		{
			GameFlow.HUDWindow.PlayUISound("OnBuyError");
		}
		else
		{
			GameFlow.HUDWindow.PlayUISound("OnBuy");
		}
		
		// Opens the Message menu; OpenMenuLoadedConfirmation fills it once it is instantiated.
		GameFlow.HUDWindow.MenuInstantiateDone += OpenMenuLoadedConfirmation;
		GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.Message);
	}
		
	/// <summary>
	/// Quits the menu.
	/// </summary>
	/// <param name='menuName'>
	/// Menu name.
	/// </param>
	public void QuitMenu(string menuName)
	{
        // Resets the doll to medium zoom and a looping idle, and removes any pet. It then compares
        // NC pet counts with the count from Start: going from 0 to 1 or more opens the companion
        // dialog.
        _inTutorialItemId = string.Empty;
        GameFlow.PaperDollCam.fieldOfView = ZOOM_MEDIUM_FOV;
        paperdollAnimation.Stop();
        paperdollAnimation.wrapMode = WrapMode.Loop;
        CrossFadePaperDollAnimation("AnimToPlay");
        if(_paperPet != null)
        {
            DestroyImmediate(_paperPet);
        }
        _numberOfNcPetsAfterPurchase = GameFlow.InventoryManager.GetNumberOfNCPetsOnPlayer();
        if (_numberOfNcPetsBeforePurchase == 0 && _numberOfNcPetsAfterPurchase >= 1)
        {
            // Unsubscribing before subscribing keeps a single dialog handler.
            GameFlow.HUDWindow.MenuInstantiateDone -= MenuInstantiateDone;
            GameFlow.HUDWindow.MenuInstantiateDone += MenuInstantiateDone;
            GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.CompanionDialog);
        }        
	}

    public void MenuInstantiateDone(string menuName, System.Object data)
    {
        if (menuName == GameFlow.HUDWindow.CompanionDialog.MenuName)
        {
            // One-shot: it removes itself once the companion dialog exists.
            GameFlow.HUDWindow.MenuInstantiateDone -= MenuInstantiateDone;

            UIDialogBox dialogBox = GameFlow.HUDWindow.CompanionDialog.Menu.GetComponent<UIDialogBox>();
            
            List<string> messagesString = new List<string>();
            // Each step key is turned into a localized line, in list order.
            if (NcPetTutorialSteps.Count > 0)
            {
                for (int i = 0; i < NcPetTutorialSteps.Count; i++)
                {
                    string message = GameFlow.TutorialMessageXML.GetTutorialMessageLocalization(NcPetTutorialSteps[i]);
                    messagesString.Add(message);
                }
            }
            dialogBox.SetLineConversation(messagesString);
            // Starts the dialog under the title 'NC Pets' on the HUD window.
            dialogBox.InitializeDialogBox(GameFlow.HUDWindow.gameObject, "NC Pets", string.Empty, false, VoiceOverController.VOContext.comp);
        }
    }
	
	public void OpenMenuLoadedConfirmation(string menuToOpen, object data)
	{
		// Unsubscribes first, so it handles only the next menu instantiated, whichever one that
		// is.
		GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuLoadedConfirmation;

		if( menuToOpen == GameFlow.HUDWindow.Message.MenuName )
        {   //The message pop shown after every purchase reset the confirmation window type, after its closure.
			UILabel labelMessage = GameFlow.HUDWindow.Message.Menu.transform.GetComponentInChildren<UILabel>();
			// With a message, the text is shown and the transition turned off. With none, as after
			// a successful purchase, the message menu closes at once.
			if(labelMessage && !string.IsNullOrEmpty(_serverResponse))
			{
				labelMessage.SetText(_serverResponse);
				
				UITransitionHandler messageTransition = GameFlow.HUDWindow.Message.Menu.GetComponent<UITransitionHandler>();
				messageTransition.SetTransition(false);
			}
			else
			{
				GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.Message);
			}
		}
        else if (menuToOpen == GameFlow.HUDWindow.ConfirmationMsg.MenuName)
        {
			// For a confirmation message, DoNothing shows it as an indication and hides the No
			// button. A banana icon token is replaced with a token for the currency icon's place
			// in the title's icon list, adding the icon first if it is missing.
			UIConfirmation confirmation = GameFlow.HUDWindow.ConfirmationMsg.Menu.GetComponent<UIConfirmation>();
			ConfirmationDefines.ConfirmationTypes confirmationType = ConfirmationDefines.ConfirmationTypes.Vendor;
			
			if(_confirmationWindowType == ConfirmationWindowType.DoNothing)
			{
				confirmationType = ConfirmationDefines.ConfirmationTypes.VendorIndication;
				Transform forceYes = confirmation.transform.FindChild("No");
				forceYes.GetComponent<UIButton>().SetDisplay(false);
			}
			
			UIText titleText = confirmation.transform.FindChild("Title").GetComponent<UIText>();
			
			if(_serverResponse.Contains("<Banana icon>"))
			{
				int index = 0;
				if( !titleText.IconTextures.Contains(GameFlow.HUDWindow.Currency[0]) )
				{
					titleText.IconTextures.Add(GameFlow.HUDWindow.Currency[0]);
					index = titleText.IconTextures.Count;
				}
				else
				{
					index = titleText.IconTextures.IndexOf(GameFlow.HUDWindow.Currency[0]);
				}
				
				_serverResponse = _serverResponse.Replace("<Banana icon>", GetIconString(index));
 			}
			
			confirmation.SetStats(this.gameObject, confirmationType, _serverResponse, null);
        }
    }
	
	/// <summary>
	/// The confirmation want to close the parent.
	/// </summary>
	/// <param name="answer">Answer.</param>
	public void OnConfirmation(ConfirmationDefines.ConfirmationAnswer answer)
	{
        // Only premium and indication confirmations are handled. Accepting closes this menu and
        // asks the HUD to start getting premium currency.
        if (answer.ConfirmationType == ConfirmationDefines.ConfirmationTypes.ZenveLin
            || answer.ConfirmationType == ConfirmationDefines.ConfirmationTypes.VendorIndication)
        {
            GameFlow.HUDWindow.ConfirmationManager.CloseConfirmationWindow(answer.ConfirmationType);
            
            if (answer.IsAccepted)
            {
                GameFlow.HUDWindow.QuitMenu(_uiMenu);
                GameFlow.HUDWindow.GetZenveLin();
            }
        }
	}

	/// <summary>
	/// Sets the label for displaying the vendors name
	/// </summary>
	/// <param name="aVendorName"></param>
	public void UpdateVendorList( Vendor vendor, NPCController.NPCStatus npcStatus )
	{
		// Same as the three-argument form with no dropdown selection.
		UpdateVendorList( vendor, npcStatus, string.Empty );
	}
	
	public void UpdateVendorList( Vendor vendor, NPCController.NPCStatus npcStatus, string dropDownMenu )
	{
       // Sets the status and vendor and picks the background and page size. It then runs Init on
       // first use, or Reinitialize later. Regular and discount items are appended, sorted and
       // drawn from the current page, and the sell part gets the same vendor.
       _vendorStatus = npcStatus;
		//Clears the items and sets the new vendor
		_currentVendor = vendor;
		
		// check whats the background texture to set
		Texture2D bgTexture = GetBackgroundTexture(vendor);
		
		// The page size is set before Init, and on the first call Init replaces it with 6.
		_displayedPerPage[ (int)ItemListType.VendorItems] = GetNumberOfRegularItemsPerPage(_currentVendor);
		
		if (!_init)
		{
			Init();
		}
        else
        {
            Reinitialize();
        }

        _background.Style.normal.background = bgTexture;

        // Items are appended, not replaced; ResetItems is what empties the list.
        foreach (KeyValuePair<int, ItemDescription> pair in vendor.ItemList)
        {
            ItemDescription itemDescription = pair.Value;
            _listItems[(int)ItemListType.VendorItems].Add(itemDescription);
        }
		
		foreach (KeyValuePair<int, ItemDescription> pair in vendor.DiscountItemList)
        {
			ItemDescription itemDescription = pair.Value;
			_listItems[(int)ItemListType.VendorItems].Add(itemDescription);
		}

		SortItems(_listItems[(int)ItemListType.VendorItems], dropDownMenu);
		
		UISell2NPC playerSellPart = transform.parent.FindChild("PlayerSellpart").GetComponent<UISell2NPC>();
		playerSellPart.CurrentVendor = vendor;

		DrawVendorItems( ItemListType.VendorItems );
	}

    /// <summary>
    /// Sorts the items.  Override for default sort behavior.
    /// </summary>
    /// <returns>The items.</returns>
    /// <param name="itemList">Item list.</param>
    protected virtual void SortItems(List<ItemDescription> itemList, string dropDownMenu)
    {
        // Default order comes from Trade2NPCVendorItemSorter; the dropdown name is not used here.
        itemList.Sort(new Trade2NPCVendorItemSorter());
    }
    
    public void CloseMenu()
    {
        // Tells the vendor object the menu closed, restores the camera field of view and
        // background depth, and removes any pet.
        GameObject vendorGameObject = GameFlow.GetSceneObject(_currentVendor.GoId);
        if (vendorGameObject != null)
        {
            vendorGameObject.SendMessage("OnMenuClose", null, SendMessageOptions.DontRequireReceiver);
        }
        
        GameFlow.PaperDollCam.fov = _zoomOutFOV;
        GameFlow.PaperdollCloner.PaperDollBackground.transform.position = new Vector3(GameFlow.PaperdollCloner.PaperDollBackground.transform.position.x,
        GameFlow.PaperdollCloner.PaperDollBackground.transform.position.y, _backGroundPosZ);
        if (_paperPet != null)
        {
            DestroyImmediate(_paperPet);
        }
    }

    protected virtual void OnDisable()
    {
        // Unsubscribes the handlers added in Start.
        RemoveDelegateListener();
    }

    protected virtual void OnApplicationQuit()
    {
        RemoveDelegateListener();
    }

    private void RemoveDelegateListener()
    {
        // Delegates compare by target and method, so removing a new delegate instance detaches the
        // one added in Start.
        GameGlobals.CharacterHandler.OnUpdateCash -= new CharacterInfoHandler.OnUpdateCashDelegate(OnUpdateCash);
        ExternalInterface.OnZenveLinPurchase -= OnZenveLinPurchase;
        GameFlow.SubscribeStatusUpdated -= SubscribeStatusUpdated;

        // The confirmation handler is removed only when the HUD window exists.
        if (GameFlow.HUDWindow != null)
        {
            GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuLoadedConfirmation;
        }
    }

    public void ZoomPaperDoll(string zoomAction)
    {
        // Zoom moves by Lerp with t equal to 5 times deltaTime. Example: at 33 with 0.02 s per
        // frame, t is 0.1, so zooming in gives 33 + (21.95 - 33) * 0.1 = 31.895.
        float toZoom = 0.05f;
        if (zoomAction.Equals("ZoomIn"))
        {
            // At a bound exactly, the value is nudged 0.05 inside so the Lerp branch can run. The
            // Lerp aims 0.05 past the bound, so the value crosses it and the else branch snaps it
            // exactly to the bound.
            if(GameFlow.PaperDollCam.fieldOfView.Equals(ZOOM_MAX_FOV))
            {
                GameFlow.PaperDollCam.fieldOfView = (ZOOM_MAX_FOV - toZoom);
            }
            if (GameFlow.PaperDollCam.fieldOfView < ZOOM_MAX_FOV && GameFlow.PaperDollCam.fieldOfView > ZOOM_MIN_FOV)
            {                
                GameFlow.PaperDollCam.fieldOfView = Mathf.Lerp(GameFlow.PaperDollCam.fieldOfView, (ZOOM_MIN_FOV - toZoom), Time.deltaTime * 5);
            }
            else
            {
                GameFlow.PaperDollCam.fieldOfView = ZOOM_MIN_FOV;
            }
        }
        else if (zoomAction.Equals("ZoomOut"))
        {
            // Mirror of zoom-in, aiming 0.05 past ZOOM_MAX_FOV and snapping to it.
            if (GameFlow.PaperDollCam.fieldOfView.Equals(ZOOM_MIN_FOV))
            {
                GameFlow.PaperDollCam.fieldOfView = (ZOOM_MIN_FOV + toZoom);
            }
            if (GameFlow.PaperDollCam.fieldOfView > ZOOM_MIN_FOV && GameFlow.PaperDollCam.fieldOfView < ZOOM_MAX_FOV)
            {
                GameFlow.PaperDollCam.fieldOfView = Mathf.Lerp(GameFlow.PaperDollCam.fieldOfView, (ZOOM_MAX_FOV + toZoom), Time.deltaTime * 5);
            }
            else
            {
                GameFlow.PaperDollCam.fieldOfView = ZOOM_MAX_FOV;
            }
        }
    }

    private bool CheckIfCompletelyZoomedIn()
    {
        // Exact equality works because ZoomPaperDoll assigns ZOOM_MIN_FOV exactly.
        if (GameFlow.PaperDollCam.fieldOfView.Equals(ZOOM_MIN_FOV))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Zooms the doll so that it stops zooming at a specific Fov.
    /// </summary>
    /// <param name="toFov">To fov.</param>
    private void ZoomPaperDollToFov(float toFov)
    {
        // Only targets strictly between the bounds ease in. The wait ends when the whole-degree
        // parts match, for example 33.8 against 33. Targets outside the range are marked done at
        // once.
        if (toFov < ZOOM_MAX_FOV && toFov > ZOOM_MIN_FOV)
        {
            if (System.Math.Floor(GameFlow.PaperDollCam.fieldOfView) != System.Math.Floor(toFov))
            {
                GameFlow.PaperDollCam.fieldOfView = Mathf.Lerp(GameFlow.PaperDollCam.fieldOfView, toFov, Time.deltaTime * 5);
                _hasPaperDollCamZoomedToFov = false;
            }
            else
            {
                _hasPaperDollCamZoomedToFov = true;
            }
        }
        else
        {
            _hasPaperDollCamZoomedToFov = true;
        }
    }
	
	/// <summary>
	/// Change the Page of Items in the Store.
	/// If the Idol Section is open it changes the Idol collector Items.
	/// </summary>
	/// <param name="page">Page.</param>
	public void ChangePage(string page)
	{
		// Pages wrap: next after the last goes to 0, and previous before 0 goes to the last page.
		// For example, 14 items at 6 per page wraps back to page 2. The page count divides by
		// _displayedPerPage[0], the VendorItems entry.
		StopFlasingButton();

        GameFlow.HUDWindow.PlayUISound("OnSelect");

        switch (page)
        {
            case "PrevNormal":
                --_currentPage[ (int)(ItemListType.VendorItems) ];
                
				if( _currentPage[ (int)(ItemListType.VendorItems) ] < 0 )
                {
					_currentPage[ (int)(ItemListType.VendorItems) ] = (int)(System.Math.Ceiling((double)_listItems[ (int)(ItemListType.VendorItems) ].Count / (double)_displayedPerPage[0]) - 1);
                }
                
                DrawVendorItems( ItemListType.VendorItems );
                break;

            case "NextNormal":
                ++_currentPage[ (int)(ItemListType.VendorItems) ];

				if( _currentPage[ (int)(ItemListType.VendorItems) ] >= System.Math.Ceiling((double)_listItems[ (int)(ItemListType.VendorItems) ].Count / (double)_displayedPerPage[0]))
                {
                    _currentPage[(int)(ItemListType.VendorItems)] = 0;
                }

                DrawVendorItems( ItemListType.VendorItems );
                break;
        }
	}
    	
	/// <summary>
	/// Switches the sell.
	/// </summary>
	public void SwitchSell()
	{
		// Hides the buy view and the pet panel, then tells the sell part to show itself.
		GameFlow.HUDWindow.PlayUISound("OnScroll");
		
		_mainContainer.SetDisplay(false);
        SetPetAvailability();
        
		transform.parent.FindChild("PlayerSellpart").SendMessage("SwitchSell");
	}
	
	/// <summary>
	/// Resets the items.
	/// </summary>
	protected void ResetItems()
	{
		// Empties the items, returns to page 0 and rebinds the slots to the current page size. A
		// 9-per-page vendor therefore needs VendorItem0 to VendorItem8 under SellArea.
		if (_listItems[ (int)ItemListType.VendorItems ] != null)
		{
			_listItems[ (int)ItemListType.VendorItems ].Clear();
		}
		
		_currentPage[ (int)ItemListType.VendorItems ] = 0;
		
		_vendorItem = new UIVendorItem[_displayedPerPage[ (int)ItemListType.VendorItems]];
		for (int i = 0; i < _displayedPerPage[ (int)ItemListType.VendorItems]; ++i)
		{
			_vendorItem[i] = transform.FindChild("SellArea/VendorItem" + i).GetComponent<UIVendorItem>() ;
		}
	}
	
	/// <summary>
	/// Buys the items and tracks the purchase for Analytics
	/// </summary>
	/// <param name="sellItem">Sell item.</param>
	protected virtual void BuyItems(Dictionary<int, int> sellItem)
    {
        // Converts the catalog id to a vendor id and uses a GoId of "0" when none is set. It then
        // sends the buy request and records the purchase for analytics.
        int vendorId = GameFlow.VendorCatalogsXML.GetVendorIdFromVendorCatalogId(_currentVendor.VendorId);
        string goId = !string.IsNullOrEmpty(_currentVendor.GoId) ? _currentVendor.GoId : "0";
        if (Debug.isDebugBuild)
        {
            Debug.Log("Called BuyItems2");
        }

        GameGlobals.NpcHandler.BuyItems(vendorId.ToString(), sellItem, goId);

		Analytics.Purchases.OnBananaItemPurchase(_currentVendor != null ? _currentVendor.Name : string.Empty, sellItem);
	}
		
	/// <summary>
	/// What backgorund texture should be used with what vendor.
	/// If we pull the vendor skuid this should go away.
	/// </summary>
	/// <returns>The background texture.</returns>
	/// <param name="aVendor">A vendor.</param>
	protected virtual Texture2D GetBackgroundTexture(Vendor vendor)
    {
        // Index 0 for vendors with discount items, 1 otherwise, so BackgroundVendor must hold two
        // entries.
        Texture2D texture = BackgroundVendor[vendor.DiscountItemList.Count > 0 ? 0 : 1];
        return texture;
	}

    /// <summary>
    /// Gets the number of regular items per page. Override for specific vendors.
    /// </summary>
    /// <returns>The number of regular items per page.</returns>
    /// <param name="vendor">Vendor.</param>
    protected virtual int GetNumberOfRegularItemsPerPage(Vendor vendor)
    {
        // Vendors with discount items show 6 regular items per page; all others show 9.
        return vendor.DiscountItemList.Count > 0 ? 6 : 9;
    }

    /// <summary>
    /// Sets the Greyed out section of all vendor items that match the given itemDesc
    /// </summary>
    /// <param name="itemDesc">The itemDesc to test for a match</param>
    /// <param name="greyOut">true to grey out</param>
    private void ToggleGreyOutItem(ItemDescription itemDesc, bool greyOut)
    {
        // Checks every tile slot on the page for a match.
        foreach (UIVendorItem uiVendorItem in _vendorItem)
        {
            ToggleGreyOutIfMatchingItem(uiVendorItem, itemDesc, greyOut);
        }
    }

    /// <summary>
    /// Sets the Greyed out section of a specific uiVendorItem if it matches the given itemDesc
    /// </summary>
    /// <param name="uiVendorItem">the uiVendorItem to grey out</param>
    /// <param name="itemDesc">the itemDesc to test for matching with the uiVendorItem</param>
    /// <param name="greyOut">true to grey out</param>
    private void ToggleGreyOutIfMatchingItem(UIVendorItem uiVendorItem, ItemDescription itemDesc, bool greyOut)
    {
        // A tile matches when its click message data equals the item id as a string.
        if (uiVendorItem.ItemSelection.MessageDataOnClick == itemDesc.ItemId.ToString())
        {
            // Do not display tooltip if Grey out section is active.
            uiVendorItem.ShopCartButton.SetDisplay(!greyOut);
            uiVendorItem.SetGreyedOut(greyOut);
        }
    }

    private bool ShouldItemBeGreyedOut(ItemDescription item)
    {
        // Greyed out when the item is unique in inventory and the player already has it.
        return item.UniqueInInventory && GameGlobals.CharacterInfos.HasItem(item);
    }

	/// <summary>
	/// Hook run by UpdateVendorList on every call after the first; empty by default.
	/// </summary>
	protected virtual void Reinitialize()
	{
		
	}
	
	public override bool TutorialEntrySetting(string setting, string context)
	{
		// Handles only the "Vendor" setting, where context is the NPC's scene id. It listens for
		// vendor data, stores the status and id, targets the HUD at the NPC and queues a sync
		// event. It returns true only when an NPCController is found.
		if(setting == "Vendor")
		{
			GameObject npcGameObject = GameFlow.GetSceneObject(context);
			
			if(npcGameObject != null)
			{
				NPCController npc = npcGameObject.GetComponent<NPCController>();
				
				if(npc != null)
				{					
					GameGlobals.NpcHandler.OnVendorData += new NpcHandler.OnVendorDataDelegate(OnVendorDataList);
					_vendorStatus = npc.NpcStatus;
					_vendorRequestedId = context;
					GameFlow.HUDWindow.Target = npc.transform;
					
					// The final constructor argument is true here and false in OnVendorDataList
					// once the data has arrived.
					Trigger_SyncEvent syncEvent = new Trigger_SyncEvent(context, Clock.time, false, string.Empty, true);
					GameFlow.RoomManager.PushEventInServerQueue(syncEvent);
					
					return true;
				}
			}
		}
		
		return false;
	}
	
	private void OnVendorDataList(Vendor vendor)
	{
		// Data for other vendors is ignored. The matching vendor unsubscribes this handler and
		// queues the closing sync event.
		if( _vendorRequestedId == vendor.GoId )
		{
			GameGlobals.NpcHandler.OnVendorData -= new NpcHandler.OnVendorDataDelegate(OnVendorDataList);
			
			Trigger_SyncEvent syncEvent = new Trigger_SyncEvent(_vendorRequestedId, Clock.time, false, string.Empty, false);
			GameFlow.RoomManager.PushEventInServerQueue(syncEvent);
			
			// Clearing _init makes UpdateVendorList run the full Init; the tutorial is then told
			// the vendor is ready.
			_init = false;	
			UpdateVendorList(vendor, _vendorStatus);
			
			TutorialContextChange("VendorReady");
		}
	}

    public void DropdownClicked(string dropdownMenuName)
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("dropdownMenuName : " + dropdownMenuName);
        }
        // Forwards the dropdown name to the overridable filter.
        UpdateItemsForFilter(dropdownMenuName);
    }

    /// <summary>
    /// Updates the items for filter.
    /// </summary>
    /// <param name="dropdownMenuName">Dropdown menu name.</param>
    protected virtual void UpdateItemsForFilter(string dropdownMenuName)
    {
        // Base vendors log an error and keep their current order.
        Debug.LogError("Vendors cannot sort for now");
    }
	
	private string GetIconString(int aIconIndex)
	{
		// Pads the index to two digits: 3 becomes "<icon index = 03 size = 032X032> ", including
		// the trailing space.
		return "<icon index = " + aIconIndex.ToString().PadLeft(2, '0') + " size = 032X032> ";
	}
	
	protected void StopFlasingButton()
	{
		// Stops the flashing label and drops the reference, so a second call does nothing.
		if(_flashingLabel != null)
		{
			_flashingLabel.StopFlashing();
			_flashingLabel = null;
		}
	}
}
