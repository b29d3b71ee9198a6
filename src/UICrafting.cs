using UnityEngine;
using A2m.Server;
using ChatHandling;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

public class UICrafting : MonoBehaviour
{
	/// <summary>
	/// Size of every per-ingredient slot array below; DisplayRecipe indexes these arrays by
	/// ingredient position, so a recipe must have at most this many ingredients.
	/// </summary>
	public const int MAX_INGREDIENTS = 4;		//4 ingredients maximumum
	public const float CRAFTING_COOLDOWN = 3f;	//cooldown time in seconds
	/// <summary>
	/// RenderCooldowns compares its Mathf.Clamp01 result to this, which works because the clamp
	/// returns exactly 1 once the elapsed time reaches the cooldown.
	/// </summary>
	public const float DONE = 1.0f;				//Domne value for cooldown

	//Selected Items Panel
	public GameObject SelectedItem;
	/// <summary>
	/// Expected to hold MAX_INGREDIENTS entries, each with the child objects Start looks up by
	/// name; slots 0 and 2 use the left empty skin, slots 1 and 3 the right one.
	/// </summary>
	public GameObject[] RequiredIngredients;

	//Catalog Panel
	public GameObject[] TailorCatalog;
	/// <summary>
	/// Start reads exactly four alchemy and five tailoring entries, matching the per-page counts
	/// each book uses.
	/// </summary>
	public GameObject[] AlchemyCatalog;

	//Filter Panels
	public GameObject BodyParts;
	public GameObject PotionTypes;

	//Skins states
	public Texture2D EmptyIngredientLeft;
	public Texture2D EmptyIngredientRight;
	public Texture2D TailoringBook;
	public Texture2D AlchemyBook;
	public Texture2D TailoringBookNoTab;
	public Texture2D AlchemyBookNoTab;
	public Texture2D CraftableOnlyMouseHover;
	public Texture2D CraftableOnlyMouseClick;
	//Misc
	private UILabel _selectedItemIcon;
	private UILabel _selectedItemName;
	private UILabel _selectedItemDescrition;
	private UILabel _uiPage;
	private UILabel _uiSection;
	private UILabel _background;
	
	/// <summary>
	/// The player's recipes that are valid and pass the current filters, in the order the
	/// character's recipe list holds them; FindRecipe only searches this list, so a recipe hidden
	/// by a filter cannot be selected.
	/// </summary>
	private List<Recipe> _recipeLists = new List<Recipe>();
	/// <summary>
	/// The slice of _recipeLists on the current page; its size never exceeds _recipePerPage, which
	/// is what lets RefreshRecipeList index the catalog slot arrays directly.
	/// </summary>
	private List<Recipe> _shownRecipeLists = new List<Recipe>();
	
	//required Ingredients
	private Rect _requiredIngDefaultDimensions;
	private UIContainer[] _requiredIngContainer = new UIContainer[MAX_INGREDIENTS];
	private UILabel[] _requiredIngIcon = new UILabel[MAX_INGREDIENTS];
	private UIItemInspector[] _requiredIngInspect = new UIItemInspector[MAX_INGREDIENTS];
	private UILabel[] _requiredIngNumber = new UILabel[MAX_INGREDIENTS];
	private UIContainer[] _requiredIngCooldown = new UIContainer[MAX_INGREDIENTS];
	private UILabel[] _requiredIngCooldownContents = new UILabel[MAX_INGREDIENTS];
	private bool _showingCooldowns = false;
	
	private UIContainer _mainContainer;
	private UIContainer _tailorCatalog;
	private UIContainer _alchemyCatalog;
	
	//Buttons
	private UIButton _createButton;
	private UIButton _previousPageButton;
	private UIButton _nextPageButton;
	private UIButton _tailoringButton;
	private UIButton _alchemyButton;
	private UIButton _craftNowButton;
	
	/// <summary>
	/// Five tailoring and four alchemy catalog slots, matching the _recipePerPage values of 5 and 4
	/// that the section handlers set.
	/// </summary>
	private UIRecipe[] _tailorRecipies = new UIRecipe[5];
	private UIRecipe[] _alchemyRecipies = new UIRecipe[4];
	
	/// <summary>
	/// Index i of this array and of _bodyFilters refer to the same body part; the filter strings
	/// passed to OnChangeBodyFilter must be 0 to 10.
	/// </summary>
	private UIButton[] _bodyPartsButtons = new UIButton[11];
	private UIButton[] _potionTypesButtons = new UIButton[5];
	
	private UIContainer _bodyPartsContainer;
	private UIContainer _potionTypesContainer;
	
	//Pagination
	private int _currentPage = 1;
	private int _recipePerPage = 5;
	private int _totalPage = 1;
	
	//Recipes and Crafting
	private InventoryManager _inventory;
	private UILabel _craftingDone;
	private UITransitionHandler _craftingHandlerDoneTransition;
	/// <summary>
	/// -1 means nothing is selected; the value is parsed from the catalog button's
	/// MessageDataOnClick string.
	/// </summary>
	private int _selectedRecipeID = -1;
	private Recipe _selectedRecipe = null;
	/// <summary>
	/// When true, IsRecipePassThroughFilters hides every recipe that getMaxCraftable reports as not
	/// makeable now.
	/// </summary>
	private bool _craftNowFilter = false;
	
	//Filters
	private bool[] _bodyFilters = new bool[11];
	private bool[] _potionFilters = new bool[5];
	/// <summary>
	/// Integer mirror of _currentBookSection, read by Start to decide which section handler opens
	/// the book.
	/// </summary>
	private int _currentStationType = -1;
	
	private BookSections _currentBookSection = BookSections.Tailoring;
	
	/// <summary>
	/// These three hold localization keys until Localization replaces them with the translated
	/// text.
	/// </summary>
	private string _noRecipeMsg = "NORECIPE";
	private string _clickRecipeMsg = "CLICKRECIPE";
	private string _msgUseError = "V_USE_ERROR";
	
	/// <summary>
	/// Set by page changes and first data arrival; Update consumes it and redraws at most once per
	/// frame.
	/// </summary>
	private bool _updatePage = false;
	
    /// <summary>
    /// Recipe id to open on, set through SetRecipePage before Start runs; -1 means open normally.
    /// </summary>
    private int _recipeOnLoad = -1;
	
	private CharacterData _characterData = null;

	//Player crafting
	private bool _crafting = false;
	/// <summary>
	/// Time.time at which the current craft began; RenderCooldowns, Update and
	/// DisplayCraftingSuccess all measure the cooldown from it, and 0 marks no craft running.
	/// </summary>
	private float _craftingTime = 0f;
	public string TailoringTitle = "Gear";
	public string AlchemyTitle = "Alchemy";
	public float CraftingBurstDuration = 3.0f;//duration in seconds
	private ParticlesController pc;

	//Text Settings
	private UILabel _errorText;
	private UILabel _postIt;
    private void Awake()
    {
        // Removing a handler that was never added is a no-op for C# events, so this is harmless on
        // first load.
        RemoveDelegateListener();	//unsubscribe then re-subscribe later to prevent dupes
    }

	/// <summary>
	/// Sends the three keys in a fixed order and reads the results back by index 0, 1, 2 in that
	/// same order, so adding a key means appending it to both.
	/// </summary>
	private void Localization()
	{
		List<string> myTextsToLocalized = new List<string>();
		myTextsToLocalized.Add(_noRecipeMsg);
		myTextsToLocalized.Add(_clickRecipeMsg);
		myTextsToLocalized.Add(_msgUseError);
		
		string[] myLocalizedText = new string[myTextsToLocalized.Count];
		if(GameGlobals.LocalizationHandler.GetUIText(myTextsToLocalized, out myLocalizedText)) 
		{
			// A label still showing the raw key is swapped for its translation; labels already
			// showing other text are left alone.
			if(_errorText.Content.text == _noRecipeMsg)
			{
				_errorText.Content.text = myLocalizedText[0];
			}
			_noRecipeMsg = myLocalizedText[0];
			
			// The post-it always gets the translated no-recipe text; RefreshRecipeList decides
			// when it is visible.
			_postIt.Content.text = _noRecipeMsg;
			
			if(_selectedItemDescrition.Content.text == _clickRecipeMsg)
			{
				_selectedItemDescrition.SetText(myLocalizedText[1]);
			}
			_clickRecipeMsg = myLocalizedText[1];

			_msgUseError =  myLocalizedText[2];
		}
	}

	// Use this for initialization
	private void Start ()
    {
        // OnEnable may already have subscribed before Start, so the handler is removed first to
        // avoid a second subscription.
        RemoveDelegateListener();	//unsubscribe then re-subscribe later to prevent dupes
        AddDelegateListener();
        _currentStationType = (int)BookSections.Tailoring;
        
        //attach to objects and instantiate variables
        _selectedItemIcon = SelectedItem.transform.FindChild("1_SI_Icon").GetComponent<UILabel>();
        _selectedItemName = SelectedItem.transform.FindChild("2_SI_Name").GetComponent<UILabel>();
        _selectedItemDescrition = SelectedItem.transform.FindChild("3_SI_Description").GetComponent<UILabel>();
        _mainContainer = transform.GetComponent<UIContainer>();
        _background = transform.FindChild("00_Background").GetComponent<UILabel>();
        _craftingDone = transform.FindChild("19_DoneCrafting").GetComponent<UILabel>();
        _craftingHandlerDoneTransition = _craftingDone.transform.GetComponent<UITransitionHandler>();
        _craftingDone.SetDisplay(false);

        _tailorCatalog = transform.FindChild("13_TailoringCatalog").GetComponent<UIContainer>();
        _alchemyCatalog = transform.FindChild("14_AlchemyCatalog").GetComponent<UIContainer>();

        _requiredIngContainer[0] = RequiredIngredients[0].GetComponent<UIContainer>();
        _requiredIngContainer[1] = RequiredIngredients[1].GetComponent<UIContainer>();
        _requiredIngContainer[2] = RequiredIngredients[2].GetComponent<UIContainer>();
        _requiredIngContainer[3] = RequiredIngredients[3].GetComponent<UIContainer>();
        
        _requiredIngIcon[0] = RequiredIngredients[0].transform.FindChild("1_ReqIng1_Icon").GetComponent<UILabel>();
        _requiredIngIcon[1] = RequiredIngredients[1].transform.FindChild("1_ReqIng2_Icon").GetComponent<UILabel>();
        _requiredIngIcon[2] = RequiredIngredients[2].transform.FindChild("1_ReqIng3_Icon").GetComponent<UILabel>();
        _requiredIngIcon[3] = RequiredIngredients[3].transform.FindChild("1_ReqIng4_Icon").GetComponent<UILabel>();
        
        _requiredIngInspect[0] = RequiredIngredients[0].transform.FindChild("1_ReqIng1_Icon").GetComponent<UIItemInspector>();
        _requiredIngInspect[1] = RequiredIngredients[1].transform.FindChild("1_ReqIng2_Icon").GetComponent<UIItemInspector>();
        _requiredIngInspect[2] = RequiredIngredients[2].transform.FindChild("1_ReqIng3_Icon").GetComponent<UIItemInspector>();
        _requiredIngInspect[3] = RequiredIngredients[3].transform.FindChild("1_ReqIng4_Icon").GetComponent<UIItemInspector>();
        
        _requiredIngNumber[0] = RequiredIngredients[0].transform.FindChild("2_ReqIng1_Number").GetComponent<UILabel>();
        _requiredIngNumber[1] = RequiredIngredients[1].transform.FindChild("2_ReqIng2_Number").GetComponent<UILabel>();
        _requiredIngNumber[2] = RequiredIngredients[2].transform.FindChild("2_ReqIng3_Number").GetComponent<UILabel>();
        _requiredIngNumber[3] = RequiredIngredients[3].transform.FindChild("2_ReqIng4_Number").GetComponent<UILabel>();

        // Each slot's cooldown overlay and the label inside it are cached so SetCooldownHeight can
        // resize them every frame without searching.
        for (int i = 0; i < MAX_INGREDIENTS; i++) {
            UIContainer cooldownCon = RequiredIngredients[i].transform.FindChild("0_Cooldown").GetComponent<UIContainer>();
            _requiredIngCooldown[i] = cooldownCon;
            _requiredIngCooldownContents[i] = cooldownCon.GetComponentInChildren<UILabel>();
            _requiredIngDefaultDimensions = cooldownCon.RenderWindow.WindowParams;
        }

        _bodyPartsContainer = BodyParts.GetComponent<UIContainer>();
        _bodyPartsButtons[0] = BodyParts.transform.FindChild("0_BP_Head").GetComponent<UIButton>();
        _bodyPartsButtons[1] = BodyParts.transform.FindChild("1_BP_Scalp").GetComponent<UIButton>();
        _bodyPartsButtons[2] = BodyParts.transform.FindChild("2_BP_UpperFace").GetComponent<UIButton>();
        _bodyPartsButtons[3] = BodyParts.transform.FindChild("3_BP_LowerFace").GetComponent<UIButton>();
        _bodyPartsButtons[4] = BodyParts.transform.FindChild("4_BP_Ears").GetComponent<UIButton>();
        _bodyPartsButtons[5] = BodyParts.transform.FindChild("5_BP_Shirt").GetComponent<UIButton>();
        _bodyPartsButtons[6] = BodyParts.transform.FindChild("6_BP_Wrist").GetComponent<UIButton>();
        _bodyPartsButtons[7] = BodyParts.transform.FindChild("7_BP_Back").GetComponent<UIButton>();
        _bodyPartsButtons[8] = BodyParts.transform.FindChild("8_BP_Legs").GetComponent<UIButton>();
        _bodyPartsButtons[9] = BodyParts.transform.FindChild("9_BP_Tail").GetComponent<UIButton>();
        _bodyPartsButtons[10] = BodyParts.transform.FindChild("10_BP_Weapon").GetComponent<UIButton>();
        
        _potionTypesContainer = PotionTypes.GetComponent<UIContainer>();
        _potionTypesButtons[0] = PotionTypes.transform.FindChild("0_PT_Potions").GetComponent<UIButton>();
        _potionTypesButtons[1] = PotionTypes.transform.FindChild("1_PT_Elixirs").GetComponent<UIButton>();
        _potionTypesButtons[2] = PotionTypes.transform.FindChild("2_PT_Bombs").GetComponent<UIButton>();
        _potionTypesButtons[3] = PotionTypes.transform.FindChild("3_PT_Refined").GetComponent<UIButton>();
        _potionTypesButtons[4] = PotionTypes.transform.FindChild("4_PT_Purified").GetComponent<UIButton>();
        
        _tailorRecipies[0] = TailorCatalog[0].transform.GetComponent<UIRecipe>();
        _tailorRecipies[1] = TailorCatalog[1].transform.GetComponent<UIRecipe>();
        _tailorRecipies[2] = TailorCatalog[2].transform.GetComponent<UIRecipe>();
        _tailorRecipies[3] = TailorCatalog[3].transform.GetComponent<UIRecipe>();
        _tailorRecipies[4] = TailorCatalog[4].transform.GetComponent<UIRecipe>();
        
        _alchemyRecipies[0] = AlchemyCatalog[0].transform.GetComponent<UIRecipe>();
        _alchemyRecipies[1] = AlchemyCatalog[1].transform.GetComponent<UIRecipe>();
        _alchemyRecipies[2] = AlchemyCatalog[2].transform.GetComponent<UIRecipe>();
        _alchemyRecipies[3] = AlchemyCatalog[3].transform.GetComponent<UIRecipe>();
        
        _tailoringButton = transform.FindChild("12_TailoringButton").GetComponent<UIButton>();
        _alchemyButton = transform.FindChild("11_AlchemyButton").GetComponent<UIButton>();
        _createButton = transform.FindChild("8_CreateButton").GetComponent<UIButton>();
        _previousPageButton = transform.FindChild("9_PreviousPageButton").GetComponent<UIButton>();
        _nextPageButton = transform.FindChild("10_NextPageButton").GetComponent<UIButton>();
        _craftNowButton = transform.FindChild("5_CraftNowButton").GetComponent<UIButton>();

        _uiPage = transform.FindChild("1_CurrentPage").GetComponent<UILabel>();
        _uiSection = transform.FindChild("2_CurrentBookSection").GetComponent<UILabel>();

        _inventory = GameFlow.InventoryManager;
        pc = GameFlow.Slave.GetComponent <ParticlesController>();
        _errorText = transform.FindChild("17_ErrorText").GetComponent<UILabel>();
        _postIt = transform.FindChild("18_PostIt").GetComponent<UILabel>();
        	
		// Must run after _errorText, _postIt and _selectedItemDescrition are assigned, since it
		// reads and writes their text.
		Localization();
        
        // SetRecipe changes the section, page and selection before the section handler below runs,
        // and that handler keeps the page because the section is already set.
        if(_recipeOnLoad != -1)
        {
            SetRecipe();
        }

        // Opens the book on whichever section is current, which sets the background, filters,
        // per-page count and first list refresh.
        switch(_currentStationType) {
        case (int)(BookSections.Tailoring):  OnTailoringSection(); break;
        case (int)(BookSections.Alchemy): 	 OnAlchemySection();   break;
        default: break;
        }
    }

    void Update()
    {
        // The character data is taken only once, the first frame PlayerInfos is available;
        // afterwards only _updatePage triggers a redraw.
        if (GameGlobals.CharacterInfos.PlayerInfos != null && _characterData == null)
        {
            _characterData = GameGlobals.CharacterInfos.PlayerInfos.Character;	//if playerInfo is initialized assign character data from CharacterInfos class
            foreach (Recipe recipe in _characterData.RecipeList.List)
            {
                if (IsRecipeValid(recipe) && !IsRecipePassThroughFilters(recipe))
                {
                    _recipeLists.Add(recipe);
                }
            }
            // Forces the redraw below in the same frame, and UpdateRecipeList there clears and
            // rebuilds _recipeLists with the current filters.
            _updatePage = true;
        }

        if (_updatePage)
        {
            if (!_crafting)
            {
                // Page label and arrow buttons are set here from the previous _totalPage and set
                // again by UpdateRecipeList once RefreshRecipeList recalculates it.
                _uiPage.Content.text = "Page " + _currentPage + "/" + _totalPage;
                _previousPageButton.SetDisplay(!(_currentPage == 1));
                _nextPageButton.SetDisplay(!(_currentPage == _totalPage));
                ResetUIElements();
                _updatePage = false;
                UpdateRecipeList();
            }
            else
            {
                // The request is dropped rather than kept, so the page is not redrawn after the
                // craft finishes.
                _updatePage = false;	//do not refresh while crafting
            }
        }
        if (_crafting)
        {
            // Any other emote means the craft was interrupted, so crafting state is cleared and
            // the recipe panel redrawn without StopCrafting.
            if (GameFlow.StateActEmote.EmotePlaying != "CraftAlchemy"
                    && GameFlow.StateActEmote.EmotePlaying != "CraftTailor")
            {
                _crafting = false;
                pc.StopAllParticles();
                _craftingTime = 0f;
                UpdateDisplay();
                return;
            }

            // Normal end of a craft: CRAFTING_COOLDOWN seconds after CraftItem recorded the start
            // time, the emote and particles are stopped.
            if (Time.time > _craftingTime + CRAFTING_COOLDOWN)
            {
                StopCrafting();
                _crafting = false;
                _craftingTime = 0f;
                UpdateDisplay();
            }
			
			// When the craft just ended, _craftingTime is 0, so the elapsed time is the whole
			// Time.time, the fraction clamps to 1 and the overlays are hidden.
			RenderCooldowns ();
        }

    }

    /// <summary>
    /// Converts elapsed craft time into an overlay height that shrinks from full to zero. For
    /// example 1.5 s into the 3 s cooldown gives prc 0.5 and half the default slot height.
    /// </summary>
    private void RenderCooldowns() {
        float timeSpent = Time.time - _craftingTime;
        float prc = Mathf.Clamp01(timeSpent / CRAFTING_COOLDOWN);
        if (prc == DONE) {
            HideCooldowns();
            return;
        }

        float maxHeight = _requiredIngDefaultDimensions.height;
        float newHeight = (1f - prc) * maxHeight;
        SetCooldownHeight(newHeight, maxHeight);
    }

    /// <summary>
    /// The handler is attached before OpenMenu so it receives the menu-ready callback, and it
    /// detaches itself on the first call.
    /// </summary>
    private void OpenQuantityMenu() {
        GameFlow.HUDWindow.MenuInstantiateDone += OpenMenuQuantityDownloaded;
        GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.Quantity);
    }

    void OpenMenuQuantityDownloaded(string menuToOpen, object data)
    {
        GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuQuantityDownloaded;
        // The callback fires for any menu; only the quantity menu is configured, with its maximum
        // set to how many the selected recipe's ingredients allow.
        if (menuToOpen == GameFlow.HUDWindow.Quantity.MenuName)
        {
            UIQuantity quantity = GameFlow.HUDWindow.Quantity.Menu.GetComponent<UIQuantity>();
            int maxAmount = getMaxCraftable(_selectedRecipe);
            quantity.SetStats(base.gameObject, maxAmount, ConfirmationDefines.ConfirmationTypes.Quantity);
        }
    }

	/// <summary>
	/// Handles the quantity menu's answer; only an accepted Quantity answer starts a craft.
	/// </summary>
	public void OnConfirmation(ConfirmationDefines.ConfirmationAnswer answer) {
		try
		{
			if(answer.ConfirmationType != ConfirmationDefines.ConfirmationTypes.Quantity) {
				Debug.LogWarning("Unexpected quantity response ");
				return;
			}

			if(!answer.IsAccepted) {
				return;
			}

			CraftItem(answer.Quantity);
		}
		finally
		{
			// Runs on every path, including the warning, a declined answer or an exception from
			// CraftItem, so the confirmation window is always closed.
			GameFlow.HUDWindow.ConfirmationManager.CloseConfirmationWindow(answer.ConfirmationType);
		}
	}

	/// <summary>
	/// Shrinks each overlay from the top: the window's top moves down by offset while its height
	/// drops to newHeight, so the bottom edge stays put. With a height of 40 and newHeight 10, the
	/// top moves down 30.
	/// </summary>
	private void SetCooldownHeight(float newHeight, float maxHeight) {
		float yPos = _requiredIngDefaultDimensions.yMin;
		float width = _requiredIngDefaultDimensions.width;
		var offset = maxHeight - newHeight;

		for (int i = 0; i < MAX_INGREDIENTS; i++) {
			UIContainer cooldownContainer = _requiredIngCooldown[i];
			UILabel cooldownText = _requiredIngCooldownContents[i];
			
			if (cooldownContainer == null) continue;

			// Slots past the recipe's ingredient count get zero height; because newHeight and
			// offset stay zero for the rest of the loop, every later slot is hidden as well.
			if (_selectedRecipe == null || i >= _selectedRecipe.Ingredients.Count) {
				offset = 0;
				newHeight = 0;
			}
			
			var def = _requiredIngDefaultDimensions;
			Rect newWindow = new Rect(def.xMin, offset + yPos, width, newHeight);
			// The label is shifted up by the same offset it lost, so its text stays at the same
			// screen position while the overlay clipping it shrinks.
			Rect textWindow = new Rect(def.xMin, offset * -1, width, maxHeight);

			cooldownContainer.RenderWindow.WindowParams = newWindow;
			cooldownText.RenderWindow.WindowParams = textWindow;
		}
	}

	private void HideCooldowns() {
		// A zero height and zero maximum give a zero offset, collapsing every overlay to an empty
		// rectangle at its default top.
		SetCooldownHeight(0, 0);
	}

    private void UpdateDisplay()
    {
        DisplayRecipe();
    }

    /// <summary>
    /// Requires PlayerInfos to be set, since it reads the character directly; called from Start
    /// only when _recipeOnLoad is set.
    /// </summary>
    void SetRecipe()
    {
        Recipe recipe = null;
        _characterData = GameGlobals.CharacterInfos.PlayerInfos.Character;

        foreach (Recipe recipeItem in _characterData.RecipeList.List)
        {
            if (recipeItem.RecipeId == _recipeOnLoad)
            {
                recipe = recipeItem;
                break;
            }
        }

        if (recipe != null)
        {
            // The section is set before GetRecipeList because the filters it applies depend on the
            // current book.
            BookSections type = GetRecipeType(recipe);
            _currentStationType = (int)(type);
            _currentBookSection = type;
            if(_currentBookSection == BookSections.Alchemy)
                _recipePerPage = 4;

            GetRecipeList();	// make sure we have the list of recipe before displaying the one wanted
            int recipeIndex = _recipeLists.IndexOf(recipe);	//then get the recipe list INDEX
            // Integer division picks the page; with 5 per page, index 7 gives 7/5 + 1 = page 2. If
            // the recipe was filtered out, IndexOf returns -1 and -1/5 truncates to 0, giving page
            // 1.
            _currentPage = recipeIndex/_recipePerPage + 1;	//then preopen the page where the recipe we wan is
            OnSelectRecipe(_recipeOnLoad.ToString());	//then highlight the proper recipe
            _updatePage = true;	
        }
    }

    public void SetRecipePage (int recipeId)
    {
        _recipeOnLoad = recipeId;
    }

    /// <summary>
    /// The new recipe argument is ignored; the whole list is rebuilt from the character's current
    /// recipe list.
    /// </summary>
    public void OnRecipeListUpdate(Recipe newRecipe)
    {
        UpdateRecipeList();
    }

    public void OnTailoringSection()
    {
        // Switching books is blocked during a craft so the displayed recipe and its cooldown
        // overlay stay in place.
        if(_crafting)
            return;
        GameFlow.HUDWindow.PlayUISound("OnPageFlip");

        _background.ChangeNormalBackground(TailoringBook);
        // The page resets only when actually changing books, so a page chosen by SetRecipe
        // survives Start calling this for the same book.
        if (_currentBookSection == BookSections.Alchemy)
            _currentPage = 1;
        _currentBookSection = BookSections.Tailoring;
        _currentStationType = (int)(BookSections.Tailoring);
        _uiSection.SetText(TailoringTitle );
        _recipePerPage = 5;
        
        _tailoringButton.SetDisplay(false);
        _alchemyButton.SetDisplay(true);
        _potionTypesContainer.SetDisplay(false);
        _bodyPartsContainer.SetDisplay(true);
        _tailorCatalog.SetDisplay(true);
        _alchemyCatalog.SetDisplay(false);
        
        _selectedItemIcon.Style.normal.background = null;
        _selectedItemName.Content.text = string.Empty;
        _selectedItemDescrition.SetText(string.Empty);
        
        // Every body-part button is selected and every filter cleared, so opening the book shows
        // all tailoring categories.
        foreach(UIButton button in _bodyPartsButtons)
            button.ButtonSelection(true);
        for(int i=0; i<_bodyFilters.Length; i++)
            _bodyFilters[i] = false;
		
        _mainContainer.UpdateChilds();
        UpdateRecipeList();
		HideCraftingDoneBurst ();
    }
    
    public void OnAlchemySection()
    {
        if(_crafting)
            return;
        GameFlow.HUDWindow.PlayUISound("OnPageFlip");

        _background.ChangeNormalBackground(AlchemyBook);
        if (_currentBookSection == BookSections.Tailoring) 
            _currentPage = 1;
        _currentBookSection = BookSections.Alchemy;
        _currentStationType = (int)(BookSections.Alchemy);
        _uiSection.SetText(AlchemyTitle);
        _recipePerPage = 4;
        
        _tailoringButton.SetDisplay(true);
        _alchemyButton.SetDisplay(false);
        _potionTypesContainer.SetDisplay(true);
        _bodyPartsContainer.SetDisplay(false);
        _tailorCatalog.SetDisplay(false);
        _alchemyCatalog.SetDisplay(true);
        
        _selectedItemIcon.Style.normal.background = null;
        _selectedItemName.Content.text = string.Empty;
        _selectedItemDescrition.SetText( string.Empty);
        
        // Every potion-type button is selected and every filter cleared, so opening the book shows
        // all alchemy categories.
        foreach(UIButton button in _potionTypesButtons)
            button.ButtonSelection(true);
        for(int i=0; i<_potionFilters.Length; i++)
            _potionFilters[i] = false;
		
        _mainContainer.UpdateChilds();
        UpdateRecipeList();
		HideCraftingDoneBurst ();
    }
       
    public void OnChangeBodyFilter(string bodyFilter)
    {
        if(_crafting)
            return;
        GameFlow.HUDWindow.PlayUISound("OnScroll");

        // The argument is the button index as text; anything non-numeric throws, and anything
        // outside 0 to 10 indexes past the arrays.
        int numFilter = int.Parse(bodyFilter, CultureInfo.InvariantCulture);
        // Sets the button's selection from the current filter, then reads the filter back as not
        // selected, so each click toggles one category and the button and flag stay in step. A
        // shown category (false) becomes hidden (true).
        _bodyPartsButtons[numFilter].ButtonSelection(_bodyFilters[numFilter]);
        _bodyFilters[numFilter] = !_bodyPartsButtons[numFilter].IsSelected();
        // Filtering can shrink the list below the current page, so the view returns to page 1.
        _currentPage = 1;
        UpdateRecipeList();

		HideCraftingDoneBurst ();
    }
    
    public void OnChangePotionFilter(string potionFilter)
    {
        if(_crafting)
            return;

        GameFlow.HUDWindow.PlayUISound("OnScroll");
        // Same toggle as the body filter, for indices 0 to 4.
        int numFilter = int.Parse(potionFilter, CultureInfo.InvariantCulture);
        _potionTypesButtons[numFilter].ButtonSelection(_potionFilters[numFilter]);
        _potionFilters[numFilter] = !_potionTypesButtons[numFilter].IsSelected();
        _currentPage = 1;
        UpdateRecipeList();
		HideCraftingDoneBurst ();
    }
    
    public void OnChangeCraftNowFilter()
    {
        if(_crafting)
            return;
        GameFlow.HUDWindow.PlayUISound("OnScroll");
        
        //Hack button hover/flashonclick images change since UIButtons are controlled from UIContainers
        Texture2D current_HoverFX = _craftNowButton.HoverFX;
        Texture2D current_FlashOnClick = _craftNowButton.FlashOnClick;

        // Swaps the button's hover and click images with the ones held in the public fields, so
        // every click alternates between the two sets.
        _craftNowButton.HoverFX = CraftableOnlyMouseHover;
        _craftNowButton.FlashOnClick = CraftableOnlyMouseClick;
        CraftableOnlyMouseHover = current_HoverFX;
        CraftableOnlyMouseClick = current_FlashOnClick;

        // Toggles the button and takes the filter from its resulting selection.
        _craftNowButton.ButtonSelection(!_craftNowFilter);
        _craftNowFilter = _craftNowButton.IsSelected();
        _currentPage = 1;
        UpdateRecipeList();
		HideCraftingDoneBurst ();
    }
    
    /// <summary>
    /// No bounds check here; the next button is hidden on the last page by Update and
    /// UpdateRecipeList.
    /// </summary>
    public void OnNextPage()
    {
        GameFlow.HUDWindow.PlayUISound("OnSelect");
        _currentPage++;
        _updatePage = true;
		HideCraftingDoneBurst ();
    }
    
    public void OnPreviousPage()
    {
        GameFlow.HUDWindow.PlayUISound("OnSelect");

        _currentPage--;
        _updatePage = true;
		HideCraftingDoneBurst ();
    }

	public void OnCraftDone(int recipeId, int result)
	{
			// Detaches itself, because CraftItem attaches this handler once per craft request.
			GameGlobals.CharacterHandler.OnCraftDone -= OnCraftDone;

            if (result < 1)
            {
                Debug.LogWarning("No item crafted for recipe " + recipeId);
            }

	    // A result below 1 is only logged; the success display still runs.
	    StartCoroutine(DisplayCraftingSuccess(recipeId, result));
	}

    IEnumerator DisplayCraftingSuccess(int recipeId, int quantity) 
    {
        
        // If the server answers before the cooldown ends, the message waits for the rest of it. A
        // craft started at 10 s that answers at 11.2 s waits 1.8 s.
        float doneCraftingAt = _craftingTime + CRAFTING_COOLDOWN;
        if (Time.time < doneCraftingAt)
        {
            // ITEM-2622 Workaround -- wait for crafting cooldown to finish before displaying "Successfully Crafted!" message 
            float displayDelay = doneCraftingAt - Time.time;
            yield return new WaitForSeconds(displayDelay);
        }

        GameFlow.HUDWindow.PlayUISound("OnQuestCompleted");

	    // Looked up in the filtered list, so the recipe has to still pass the current filters when
	    // the reply arrives.
	    Recipe recipe = FindRecipe(recipeId);

	    // Quantities above one get a suffix, so 3 gives " x3" and 1 gives nothing.
	    string quantityStr = quantity > 1 ? " x" + quantity : string.Empty;
	    GameFlow.HUDWindow.ToasterEventsProxy.ShowTextOnlyToasterWithPosition("Crafted " + recipe.ItemDescription.ItemName + quantityStr, ToasterValueObject.ToasterPositionTypes.INVENTORY_ICON);

			StartCoroutine(CraftingDoneBurst(CraftingBurstDuration));

			// Logs an analytics event with the account's SSO values, the current level's tribe,
			// the level name without spaces and the recipe id.
			Omniture.LogOmniture("MQStats.itemCrafted",new object[] {GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.Name],
				GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.CharacterName],
				GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.Tribe],
				GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.Gender],
				GameFlow.InfoLevel.Tribe.ToString(),
				GameFlow.DisplayLevelName.Replace(" ",string.Empty),
				recipeId
			});
	}
    
    public void OnSelectRecipe(string recipeIDString)
    {
        // The selection sound plays even when a craft is running and the selection is refused.
        GameFlow.HUDWindow.PlayUISound("OnSelect");

        if(_crafting)
            return;
        // A string that does not parse leaves the current panel untouched.
        if(int.TryParse(recipeIDString, out _selectedRecipeID))
        {
            DisplayRecipe();
            HideCraftingDoneBurst();
        }
    }
    
    /// <summary>
    /// Rebuilds the selected-recipe panel: the ingredient slots are reset first, then filled for
    /// the found recipe, so a recipe no longer in _recipeLists leaves all slots empty.
    /// </summary>
    private void DisplayRecipe()
    {
        _selectedRecipe = FindRecipe(_selectedRecipeID);
        
        for (int i=0; i < _requiredIngContainer.Length; i++)
        {
            if(i == 0 || i == 2)
                _requiredIngContainer[i].Style.normal.background = EmptyIngredientLeft;
            else
                _requiredIngContainer[i].Style.normal.background = EmptyIngredientRight;
            _requiredIngIcon[i].Style.normal.background = null;
            _requiredIngInspect[i].RemoveItem();
            _requiredIngNumber[i].Content.text = string.Empty;
        }
        HideCooldowns();
        
        if(_selectedRecipe != null)
        {
            _selectedItemIcon.Style.normal.background = GameFlow.IconBankManager.GetItemIcon(_selectedRecipe.ItemDescription.PrefabName);
            _selectedItemIcon.GetComponent<UIItemInspector>().SetItem(_selectedRecipe.ItemDescription); 
            _selectedItemName.Content.text = _selectedRecipe.ItemDescription.ItemName;
            _selectedItemDescrition.SetText( _selectedRecipe.ItemDescription.DescriptionText);
            // Builds a style tag from the lower-cased ItemRarity enum name, such as "<common>",
            // and forces its alpha to 1 before applying its colour to the name.
            TextProcessor.TextStyle text_style = GameFlow.TextProcessor.GetTextStyle("<" + ((ItemRarity)_selectedRecipe.ItemDescription.RarityId).ToString().ToLower() + ">");
            if (text_style != null)
            {
                text_style.Color.a = 1.0f;
                _selectedItemName.Style.normal.textColor = text_style.Color;
            }

            for(int i = 0; i < _selectedRecipe.Ingredients.Count; i++)
            {
                if(_selectedRecipe.Ingredients[i] != null)
                {
                    _requiredIngContainer[i].SetDisplay(true);
                    _requiredIngContainer[i].Style.normal.background = null;
                    _requiredIngIcon[i].Style.normal.background = GameFlow.IconBankManager.GetItemIcon(_selectedRecipe.Ingredients[i].ItemDescription.PrefabName);
                    _requiredIngInspect[i].SetItem(_selectedRecipe.Ingredients[i].ItemDescription, _requiredIngIcon[i].Style.normal.background);
                    
                    // Shows held and required counts, red when short; holding 2 of a required 5
                    // shows "2/5" in red.
                    int inventoryCount = _inventory.GetItemCountFromInventory(_selectedRecipe.Ingredients[i].ItemDescription.PrefabName);
                    int requiredCount = _selectedRecipe.Ingredients[i].Count;
                    _requiredIngNumber[i].Content.text = inventoryCount.ToString() + "/" + requiredCount.ToString();
                    
                    if(inventoryCount < requiredCount)
                        _requiredIngNumber[i].Style.normal.textColor = Color.red;
                    else
                        _requiredIngNumber[i].Style.normal.textColor = Color.white;
                }
            }
            // The create button is only enabled when the inventory covers at least one full craft.
            _createButton.SetEnableUI(IsItemCraftable(_selectedRecipe));
        }
        
        // Sends RecipeSelected with the id to every component on this object and its children, for
        // example so catalog entries can mark the selection.
        BroadcastMessage("RecipeSelected", _selectedRecipeID);
    }

        public void OnCreate()
        {
            GameFlow.HUDWindow.PlayUISound("OnSelect");
            OpenQuantityMenu();
        }

        private void CraftItem(int quantity) {
            _crafting = true;
            // Crafting only starts when a player exists and its state machine is in StateIdle;
            // otherwise the localized use error pops up.
            if (GameFlow.Player != null && GameFlow.PlayerController.GetSM().GetCurrentState().GetType() == typeof(StateIdle))
            {
                GameFlow.HUDWindow.PlayUISound("OnAccept");
                if (_currentBookSection == BookSections.Tailoring)
                {
                    GameFlow.StateActEmote.SetEmoteChosen("CraftTailor", -1f);
                }
                else if (_currentBookSection == BookSections.Alchemy)
                {
                    GameFlow.StateActEmote.SetEmoteChosen("CraftAlchemy", -1f);
                }
                GameFlow.InputController.BlockInput(false, this);
                _createButton.SetEnableUI(false);
                // Recorded before the request is sent so the cooldown and the delayed success
                // message measure from the same moment.
                _craftingTime = Time.time;
                GameGlobals.CharacterHandler.CraftRecipe(_selectedRecipeID, quantity);
                // OnCraftDone removes itself when it runs, so each craft adds exactly one
                // subscription.
                GameGlobals.CharacterHandler.OnCraftDone += OnCraftDone;
            }
            else {
                GameFlow.HUDWindow.PopupMessage(_msgUseError);
            }
        }

    /// <summary>
    /// Classifies a recipe by its item's subcategory: the listed ones go to Alchemy, every other
    /// subcategory to Tailoring.
    /// </summary>
    private BookSections GetRecipeType(Recipe recipe)
    {
        switch(recipe.ItemDescription.SubCategoryId)
        {
            case ItemSubCategory.Trap:
            case ItemSubCategory.Scroll:
            case ItemSubCategory.Enhancement:
            case ItemSubCategory.Reagent:
            case ItemSubCategory.Potion:
            case ItemSubCategory.Bomb:
            case ItemSubCategory.Weapon:
            case ItemSubCategory.Elixir:
            case ItemSubCategory.Antidote:
                return BookSections.Alchemy;
        }
        return BookSections.Tailoring;
    }

    /// <summary>
    /// Returns false to hide a recipe. Each book's switch hides subcategories it does not list, so
    /// a recipe only shows in the book whose switch names its subcategory, and then only if that
    /// category's filter flag is off.
    /// </summary>
    private bool IsRecipePassThroughFilters(Recipe filteredRecipe)
    {
        if (_currentBookSection == BookSections.Tailoring)
        {
            switch (filteredRecipe.ItemDescription.SubCategoryId)
            {
                case ItemSubCategory.Headgear:
                    if (_bodyFilters[(int) (BodyFilterTypes.Head)])
                        return false;
                    break; 
                case ItemSubCategory.Hair:
                    if (_bodyFilters[(int) (BodyFilterTypes.Scalp)])
                        return false;
                    break; 
                case ItemSubCategory.Glasses:
                    if (_bodyFilters[(int) (BodyFilterTypes.UpperFace)])
                        return false;
                    break;
                case ItemSubCategory.Facewear:
                    if (_bodyFilters[(int) (BodyFilterTypes.LowerFace)])
                        return false;
                    break; 
                case ItemSubCategory.Earring:
                    if (_bodyFilters[(int) (BodyFilterTypes.Ears)])
                        return false;
                    break; 
                case ItemSubCategory.Shirt:
                    if (_bodyFilters[(int) (BodyFilterTypes.Shirt)])
                        return false;
                    break;  
                case ItemSubCategory.Wrist:
                    if (_bodyFilters[(int) (BodyFilterTypes.Wrist)])
                        return false;
                    break;
                case ItemSubCategory.Back:
                    if (_bodyFilters[(int) (BodyFilterTypes.Back)])
                        return false;
                    break;
                case ItemSubCategory.PantsSkirt:
                    if (_bodyFilters[(int) (BodyFilterTypes.Legs)])
                        return false;
                    break;
                case ItemSubCategory.Cloak:
                    if (_bodyFilters[(int) (BodyFilterTypes.Tail)])
                        return false;
                    break;   
                // ItemSubCategory.Weapon is also in GetRecipeType's Alchemy list, but the Alchemy
                // switch below does not list it, so weapon recipes are only listed in the
                // Tailoring book.
                case ItemSubCategory.Weapon:
                    if (_bodyFilters[(int) (BodyFilterTypes.Weapon)])
                        return false;
                    break;  
                default: 
                    return false; 
            }
        }
        else if (_currentBookSection == BookSections.Alchemy)
        {
            switch (filteredRecipe.ItemDescription.SubCategoryId)
            {
                case ItemSubCategory.Reagent:
                case ItemSubCategory.Enhancement:
                case ItemSubCategory.Trap:
                case ItemSubCategory.Scroll:
                    // These categories are only filtered by name: a name containing "Refined" or
                    // "Purified" is hidden when that filter is on, and any other name in them is
                    // always shown.
                    if((filteredRecipe.ItemDescription.ItemName.Contains("Refined") && _potionFilters[(int)(PotionFilterTypes.Refined)]) 
                        || (filteredRecipe.ItemDescription.ItemName.Contains("Purified") && _potionFilters[(int)(PotionFilterTypes.Purified)]))
                        return false;
                    break;		   
                case ItemSubCategory.Potion:
                // Antidotes share the Potions filter with potions.
                case ItemSubCategory.Antidote: 
                    if(_potionFilters[(int)(PotionFilterTypes.Potions)])
                        return false;
                    break;		   
                case ItemSubCategory.Bomb:
                    if(_potionFilters[(int)(PotionFilterTypes.Bombs)])
                        return false;
                    break;		   
                case ItemSubCategory.Elixir:
                    if(_potionFilters[(int)(PotionFilterTypes.Elixirs)])
                        return false;
                    break;
                default:
                    return false;
            }
        }

        // Runs after the category checks, so with the craft-now filter on a recipe must pass both.
        if(!IsItemCraftable(filteredRecipe) && _craftNowFilter)
            return false;
        return true;
    }
    
    private bool IsItemCraftable(Recipe recipe)
    {
				return getMaxCraftable (recipe) > 0;
    }

		// Check to see how many of the recipe the player can make based on available mats
		private int getMaxCraftable(Recipe recipe) {
				// Returns -1 when no ingredient is non-null, which IsItemCraftable treats as not
				// craftable.
				int min = -1;
				for (int i = 0; i < recipe.Ingredients.Count; i++) {
						if (recipe.Ingredients [i] != null) {
								int inventoryCount = _inventory.GetItemCountFromInventory (recipe.Ingredients [i].ItemDescription.PrefabName);
								int requiredCount = recipe.Ingredients [i].Count;
								// Integer division rounds down, so partial sets do not count; each
								// required Count must be positive since it is the divisor.
								int possible = inventoryCount / requiredCount;

                                if (min == -1 || possible < min)
                                {
										min = possible;
								}
						}
				}
				return min;
		}

    /// <summary>
    /// Linear search of the filtered list; returns the first match or null.
    /// </summary>
    private Recipe FindRecipe(int recipeID)
    {
        foreach(Recipe recipe in _recipeLists)
            if(recipe.RecipeId == recipeID)
                return recipe;
        return null;
    }

    /// <summary>
    /// A recipe needs a result prefab and at least one ingredient, each with a prefab name, before
    /// any other code reads them.
    /// </summary>
    private bool IsRecipeValid(Recipe recipe)
    {
        if(recipe.ItemDescription.PrefabName == null || recipe.Ingredients.Count == 0)
            return false;
        foreach(Ingredient ingredient in recipe.Ingredients)
        {
            if(ingredient.ItemDescription.PrefabName == null)
                return false;
        }
        return true;
    }
    
    /// <summary>
    /// Rebuilds _recipeLists without touching the page or the catalog, for callers such as
    /// SetRecipe that only need the list; does nothing without character data.
    /// </summary>
    private void GetRecipeList()
    {
        if(_characterData != null)
        {
            _recipeLists.Clear();
            foreach(Recipe recipe in _characterData.RecipeList.List)
            {
                if(IsRecipeValid(recipe) && IsRecipePassThroughFilters(recipe))
                {
                    _recipeLists.Add(recipe);
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the filtered list, lays out the current page, then refreshes the page label and
    /// arrows with the _totalPage RefreshRecipeList just computed.
    /// </summary>
    private void UpdateRecipeList()
    {
        if(_characterData != null)
        {
            _recipeLists.Clear();
            foreach(Recipe recipe in _characterData.RecipeList.List)
            {
                if(IsRecipeValid(recipe) && IsRecipePassThroughFilters(recipe))
                {
                    _recipeLists.Add(recipe);
                }
            }
            RefreshRecipeList();
        }
        _uiPage.Content.text = "Page " + _currentPage + "/" + _totalPage;
        _previousPageButton.SetDisplay(!(_currentPage == 1));
        _nextPageButton.SetDisplay(!(_currentPage == _totalPage));
    }

    /// <summary>
    /// index is one-based, so 1 is the first recipe on the page; it must be at least 1, and past
    /// the page's size it returns null.
    /// </summary>
    public ItemDescription GetItemInfoFromCrafting(int index)
    {
        int recipeIndex = index - 1;
        ItemDescription item = null;
        if (recipeIndex < _shownRecipeLists.Count && _shownRecipeLists[recipeIndex] != null)
            item = new A2m.Server.ItemDescription(_shownRecipeLists[recipeIndex].ItemDescription);
        return item;
    }

    /// <summary>
    /// One-based lookup into the selected recipe's ingredients, returning null when no recipe is
    /// selected or the index is past the ingredient list.
    /// </summary>
    public ItemDescription GetIngredientInfoFromCrafting(int index)
    {
        int ingredientIndex = index - 1;
        Recipe recipe = FindRecipe(_selectedRecipeID);
        ItemDescription item = null;
        if (recipe != null)
            if (ingredientIndex < recipe.Ingredients.Count && recipe.Ingredients[ingredientIndex] != null)
                item = new A2m.Server.ItemDescription(recipe.Ingredients[ingredientIndex].ItemDescription);
        return item;
    }
    
    private void RefreshRecipeList()
    {
        _shownRecipeLists.Clear();
        int recipeCount = 0;
        foreach(Recipe recipe in _recipeLists)
        {
            // Keeps list positions from (page - 1) * perPage up to but not including page *
            // perPage; page 2 with 5 per page keeps positions 5 to 9.
            if(recipeCount < _currentPage * _recipePerPage && recipeCount >= (_currentPage - 1) * _recipePerPage)
            {
                _shownRecipeLists.Add(recipe);
            }
            recipeCount++;
        }
        ResetUIElements();
        
        if (_currentBookSection == BookSections.Tailoring)
        {
            // A first page that is not full, or exactly full with five recipes in total, counts as
            // one page, which also makes an empty list show "1/1" instead of 0 pages. Otherwise
            // the count rounds up, so 12 recipes give 12/5 + 1 = 3 pages.
            if (_shownRecipeLists.Count < 5 || (_shownRecipeLists.Count == 5 && _recipeLists.Count == 5))
            {
                if(_currentPage == 1)
                    _totalPage = 1;
                else
                    _totalPage = (_recipeLists.Count / 5) + ((_recipeLists.Count % 5) == 0 ? 0 : 1);
            }
            else
                _totalPage = (_recipeLists.Count / 5) + ((_recipeLists.Count % 5) == 0 ? 0 : 1);

            for(int i = 0; i < _shownRecipeLists.Count; i++)
            {
                _tailorRecipies[i].RecipeID = _shownRecipeLists[i].RecipeId;
                _tailorRecipies[i].RecipeIcon = GameFlow.IconBankManager.GetItemIcon(_shownRecipeLists[i].ItemDescription.PrefabName);
                _tailorRecipies[i].Inspector.SetItem(_shownRecipeLists[i].ItemDescription);
                _tailorRecipies[i].RecipeName = _shownRecipeLists[i].ItemDescription.ItemName;
                _tailorRecipies[i].RecipeRarity = _shownRecipeLists[i].ItemDescription.RarityId;
                // The button's click data is the recipe id as text, which OnSelectRecipe parses
                // back.
                _tailorRecipies[i].Button.MessageDataOnClick = _shownRecipeLists[i].RecipeId.ToString();
                _tailorRecipies[i].RecipeCraftable = IsItemCraftable(_shownRecipeLists[i]);

                TextProcessor.TextStyle text_style = GameFlow.TextProcessor.GetTextStyle("<" + ((ItemRarity)_shownRecipeLists[i].ItemDescription.RarityId).ToString().ToLower() + ">");
                if (text_style != null)
                {
                    text_style.Color.a = 1.0f;
                    _tailorRecipies[i].SetNameColor(text_style.Color);
                }

                _tailorRecipies[i].RefreshUI();
            }
            
        }
        
        else if (_currentBookSection == BookSections.Alchemy)
        {
            // Same page count as the tailoring branch with 4 per page; 9 recipes give 9/4 + 1 = 3
            // pages.
            if (_shownRecipeLists.Count < 4 || (_shownRecipeLists.Count == 4 && _recipeLists.Count == 4))
            {
                if(_currentPage == 1)
                    _totalPage = 1;
                else
                    _totalPage = (_recipeLists.Count / 4) + ((_recipeLists.Count % 4) == 0 ? 0 : 1);
            }
            else
                _totalPage = (_recipeLists.Count / 4) + ((_recipeLists.Count % 4) == 0 ? 0 : 1);
            
            for(int i = 0; i < _shownRecipeLists.Count; i++)
            {
                _alchemyRecipies[i].RecipeID = _shownRecipeLists[i].RecipeId;
                _alchemyRecipies[i].RecipeIcon = GameFlow.IconBankManager.GetItemIcon(_shownRecipeLists[i].ItemDescription.PrefabName);
                _alchemyRecipies[i].Inspector.SetItem(_shownRecipeLists[i].ItemDescription);
                _alchemyRecipies[i].RecipeName = _shownRecipeLists[i].ItemDescription.ItemName;
                _alchemyRecipies[i].RecipeRarity = _shownRecipeLists[i].ItemDescription.RarityId;
                _alchemyRecipies[i].Button.MessageDataOnClick = _shownRecipeLists[i].RecipeId.ToString();
                _alchemyRecipies[i].RecipeCraftable = IsItemCraftable(_shownRecipeLists[i]);

                TextProcessor.TextStyle text_style = GameFlow.TextProcessor.GetTextStyle("<" + ((ItemRarity)_shownRecipeLists[i].ItemDescription.RarityId).ToString().ToLower() + ">");
                if (text_style != null)
                {
                    text_style.Color.a = 1.0f;
                    _alchemyRecipies[i].SetNameColor(text_style.Color);
                }

                _alchemyRecipies[i].RefreshUI();
            }
        }
        
        if(_shownRecipeLists.Count > 0)
        {
            _errorText.SetDisplay(false);
            _postIt.SetDisplay(false);
            // Keeps the current selection while it is still on this page; otherwise the first
            // recipe on the page is selected and the description panel reset.
            Recipe recipe = _selectedRecipe;
            if (!_shownRecipeLists.Contains(_selectedRecipe))
            {
                recipe = _shownRecipeLists[0];
                _selectedItemDescrition.SetText(string.Empty);
                _selectedItemDescrition.RenderWindow.WindowParams.y = 70;
                _selectedItemDescrition.RenderWindow.WindowParams.height = 52;
                _selectedItemIcon.Style.normal.background = null;
            }
            // Goes through OnSelectRecipe, so during a craft the selection is not changed and only
            // the sound plays.
            OnSelectRecipe(recipe.RecipeId.ToString());
        }
        else
        {
            // An empty page shows the post-it with the no-recipe text and clears the selected-item
            // panel.
            _postIt.SetDisplay(true);
            _createButton.SetEnableUI(false);
            _selectedItemIcon.Style.normal.background = null;
            _selectedItemName.Content.text = string.Empty;
            _selectedItemDescrition.SetText(string.Empty);
        }
    }
    
    /// <summary>
    /// Empties every catalog slot in both books and resets the four ingredient slots to their empty
    /// skins; the cooldown overlays are not touched.
    /// </summary>
    private void ResetUIElements()
    {
        for (int i=0; i < _tailorRecipies.Length; i++)
            _tailorRecipies[i].SetEmpty();
        for (int i=0; i < _alchemyRecipies.Length; i++)
            _alchemyRecipies[i].SetEmpty();
        for (int i=0; i < _requiredIngContainer.Length; i++)
        {
            if(i == 0 || i == 2)
                _requiredIngContainer[i].Style.normal.background = EmptyIngredientLeft;
            else
                _requiredIngContainer[i].Style.normal.background = EmptyIngredientRight;
            _requiredIngIcon[i].Style.normal.background = null;
            _requiredIngInspect[i].RemoveItem();
            _requiredIngNumber[i].Content.text = string.Empty;
        }
    }

	private void OnDisable() 
    {
        RemoveDelegateListener();
		// Stops the emote and particles if the panel closes mid-craft.
		if( _crafting )
		{
			StopCrafting();//making sure we allow input for when we exit this view
		}
	}

	private void StopCrafting()
	{
			// Update compares EmotePlaying to the two crafting emote names, so setting any other
			// name here is what it sees as the craft having ended.
			GameFlow.StateActEmote.EmotePlaying = "StopEmote";
			GameFlow.StateActEmote.SetEmoteChosen(string.Empty, -1);
			pc.StopAllParticles();
	}
	
	
	/// <summary>
	/// Shows the done label with its transition for the given number of seconds, then hides it.
	/// Other handlers may hide it earlier by calling HideCraftingDoneBurst, but the transition is
	/// still switched off when the wait ends.
	/// </summary>
	IEnumerator CraftingDoneBurst(float duration)
	{
		Debug.Log("Displaying burst");
		_craftingDone.SetDisplay(true);
		_craftingDone.enabled = true;        
		_craftingHandlerDoneTransition.SetTransition(true);
		yield return new WaitForSeconds(duration);
		_craftingHandlerDoneTransition.SetTransition(false);
		HideCraftingDoneBurst ();
	}

	private void HideCraftingDoneBurst()
	{
        _craftingDone.SetDisplay(false);
	}

    private void OnEnable()
    {
        // Removing before adding leaves exactly one subscription, however many times the panel is
        // enabled.
        RemoveDelegateListener();	//unsubscribe then re-subscribe later to prevent dupes
        AddDelegateListener();
    }

    private void OnApplicationQuit()
    {
        RemoveDelegateListener();
    }

    private void AddDelegateListener()
    {
        GameGlobals.CharacterHandler.OnRecipeListUpdate += new CharacterInfoHandler.OntRecipeListUpdateDelegate(this.OnRecipeListUpdate);
    }

    private void RemoveDelegateListener()
    {
        // C# delegate removal matches on target and method, so a newly built delegate for the same
        // method removes the earlier subscription.
        GameGlobals.CharacterHandler.OnRecipeListUpdate -= new CharacterInfoHandler.OntRecipeListUpdateDelegate(this.OnRecipeListUpdate);
    }
}
