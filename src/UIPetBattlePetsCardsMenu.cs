/*
 * Shows the player's owned battle pets as a paged grid, with a large detail card, an evolution
 * family panel and a battle points total. Init rebuilds everything from inventory. It filters
 * owned pets to those in the pet battle data, sorts them by species, item name and tier, and
 * counts pages of twelve. It then picks the page and the detail card and lays out the grid.
 * Evolving sends a request and remembers the page and the next-tier item id. The next inventory
 * refresh reruns Init, which returns to that page and shows the evolved pet flagged as new.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using A2m;
using A2m.Server;

public class UIPetBattlePetsCardsMenu : MonoBehaviour
{
    [SerializeField]
    private UIPetBattlePetBigCardWithDetails _bigCardContainer;
    
    [SerializeField]
    private UIPetBattlePetEvolutionFamily _petEvolutionFamilyContainer;
    
    [SerializeField]
    private UIContainer _cardsContainer;
    
    [SerializeField]
    private Vector2 _spacingBetweenCards;
    
    [SerializeField]
    private UILabel _pageNumberLabel;
    
    [SerializeField]
    private UILabel _totalBattlePointsLabel;
    
    [SerializeField]
    private UILabel _legendPopup;
    
    [SerializeField]
    private UIButton _nextButton;
    
    [SerializeField]
    private UIButton _previousButton;
    
    [SerializeField]
    private UIButton _showPetEvolutionFamily;
    
    [SerializeField]
    private UIButton _legendButton;

    private static int NUMBER_OF_ROWS_IN_CARDS_GRID = 4;
    private static int NUMBER_OF_COLS_IN_CARDS_GRID = 3;
    
    /// <summary>
    /// Each grid row holds NUMBER_OF_ROWS_IN_CARDS_GRID cards (see SetupCardsContainerGrid), so a
    /// page holds 4 × 3 = 12 cards.
    /// </summary>
    private int _totalCardsPerPage = NUMBER_OF_ROWS_IN_CARDS_GRID * NUMBER_OF_COLS_IN_CARDS_GRID;
    
    private List<PetBattlePetsXML.PetBattlePet> _petBattlePetsList;
    
    private int _currentPage;
    
    /// <summary>
    /// Page restored when Init rebuilds without a fresh open; set before an evolve request and
    /// whenever Init keeps the current page.
    /// </summary>
    private int _jumpToPage;
    
    private int _totalNumberOfPages;
    
    private int _totalBattlePoints;
    
    /// <summary>
    /// Next-tier item id of the pet just sent to evolve; 0 means none is pending, and Init resets
    /// it to 0 once it has been shown.
    /// </summary>
    private int _lastEvolvedPetItemId;
    
    /// <summary>
    /// Set by the inventory refresh that follows an evolve, and held until ShowCardDetails passes
    /// it to the big card once.
    /// </summary>
    private bool _newlyEvolved;
    
    private OpenVendorUI _openVendorUi;

    void Start()
    {
        GameFlow.InventoryManager.OnRefreshInventory -= this.OnInventoryUpdate;
        GameFlow.InventoryManager.OnRefreshInventory += this.OnInventoryUpdate;
        this._jumpToPage = 0;
        this._newlyEvolved = false;
        Init(true);
    }
    
    void OnDestroy()
    {
        GameFlow.InventoryManager.OnRefreshInventory -= this.OnInventoryUpdate;
    }
    
    private void GotoNextPage()
    {
        // There is no bounds check here; the next and previous buttons are hidden on the last and
        // first pages, and that keeps _currentPage in range.
        _currentPage++;
        PaginateCardGrid();
    }
    
    private void GotoPreviousPage()
    {
        _currentPage--;
        PaginateCardGrid();
    }
    
    private void EvolvePet(string itemIdString)
    {
        int itemId = 0;
        if (int.TryParse(itemIdString, out itemId))
        {
            ItemDescription itemBasicInfo = GameFlow.InventoryManager.GetItemInfoFromInventoryByID(itemId);
            // Non-subscribers who pick a member-only pet get the item popup instead of an evolve.
            if (itemBasicInfo != null &&
				itemBasicInfo.MemberOnly &&
                !GameFlow.Subscribe)
            {
                GameFlow.ContextualPopup.OpenItem(itemBasicInfo, true);
            }
            else
            {
                PetBattlePetsXML.PetBattlePet petBattlePetData = 
                    GameFlow.PetBattlePetsXML.PetBattlePetsDictionary[itemId];
                // Remembered so that the next Init shows the evolved form instead of the first
                // pet.
                _lastEvolvedPetItemId = petBattlePetData.nextTierItemId;
                GameGlobals.PetBattleHandler.SendPetBattleEvolve(itemId);
                this._jumpToPage = this._currentPage;
            }
        }
    }
    
    private void OnInventoryUpdate()
    {
        GameFlow.HUDWindow.PlayUISound("PetArenaOnTargetSelect");
        // Any refresh while an evolve is pending marks the next detail display as newly evolved.
        this._newlyEvolved = _lastEvolvedPetItemId != 0;
        Init();
    }
    
    private void Init(bool newlyOpened = false)
    {
        _petBattlePetsList = GetPetsOwnedByPlayer();
        
        // With no battle pets, the menu closes itself after a toaster and the rest of Init is
        // skipped.
        if (_petBattlePetsList == null || _petBattlePetsList.Count <= 0)
        {
            GameFlow.HUDWindow.ToasterEventsProxy.ShowTextOnlyToasterWithPosition(
                "Please adopt at least one pet to view Pet Masters' Cards", 
                ToasterValueObject.ToasterPositionTypes.PET_MASTERS_ICON);
            GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.PetBattlePetsCardMenu);
            return;
        }
        
        _totalBattlePoints = GameGlobals.GetTotalBattlePointsOwnedByPlayer();
        _totalBattlePointsLabel.SetText(GameFlow.GetFormattedCount(_totalBattlePoints));
        
        // Integer division plus the remainder check rounds up; e.g. 25 pets give 25 / 12 = 2 full
        // pages plus one page for the last pet, so 3.
        _totalNumberOfPages = _petBattlePetsList.Count / _totalCardsPerPage;
        // If there are any leftover cards, that would not fit entirely into one page,
        // then add one to total page count.
        if (_petBattlePetsList.Count % _totalCardsPerPage != 0)
        {
            _totalNumberOfPages++;
        }

		if (_legendPopup != null)
		{
			_legendPopup.SetDisplay(false);
		}
        
        string itemIdForShowingCardDetail = string.Empty;
        // A fresh open always starts at page 0, with the first sorted pet in the detail card.
        if (newlyOpened)
        {
            this._currentPage = 0;
            itemIdForShowingCardDetail = _petBattlePetsList[0].itemId.ToString();
        }
        else
        {
            if (_lastEvolvedPetItemId != 0)
            {
                itemIdForShowingCardDetail = _lastEvolvedPetItemId.ToString();
                _lastEvolvedPetItemId = 0;
            }
            else
            {
                itemIdForShowingCardDetail = _petBattlePetsList[0].itemId.ToString();
                this._jumpToPage = this._currentPage;
            }
            // The page saved before an evolve is kept unless it now lies past the last page.
            if (this._jumpToPage < this._totalNumberOfPages)
            {
                _currentPage = this._jumpToPage;
            }
            else
            {
                // E.g. if the pets drop from 13 to 12, the page count goes from 2 to 1 and a saved
                // page index of 1 becomes 0.
                _currentPage = this._totalNumberOfPages - 1;
            }
        }
        
        PaginateCardGrid();
        
        ShowCardDetails(itemIdForShowingCardDetail);
        
        // Created once, then reused by every OpenSellVendor call.
        if (_openVendorUi == null)
        {
            _openVendorUi = new OpenVendorUI();
        }
        
        // The evolution family panel is hidden on every rebuild until OpenEvolutionDisplay shows
        // it.
        _petEvolutionFamilyContainer.GetComponent<UIContainer>().SetDisplay(false);
    }
    
    private void ShowCardDetails(string itemIdString)
    {
        // The family button carries the same item id, so OpenEvolutionDisplay shows this pet's
        // family.
        _showPetEvolutionFamily.MessageDataOnClick = itemIdString;
        
        int itemId = int.Parse(itemIdString);
        _bigCardContainer.DisplayCardDetails(itemId, _totalBattlePoints, false, false, _newlyEvolved);
        // Cleared after one use so later detail displays are not flagged.
        _newlyEvolved = false;
    }
    
    private void PaginateCardGrid()
    {
        // endIndex holds a count for GetRange, not an end index; e.g. page 2 of 25 pets gives
        // start 24, the count is trimmed to 25 - 24 = 1, and the call is GetRange(24, 1).
        int startIndex = _currentPage * _totalCardsPerPage;
        int endIndex = _totalCardsPerPage;
		
        // If startIndex lies past the list, the grid keeps its previous cards and only the label
        // and buttons change.
        if (_petBattlePetsList.Count > startIndex)
        {
            if (startIndex + endIndex >= _petBattlePetsList.Count)
            {
                endIndex = _petBattlePetsList.Count - startIndex;
            }
            
            List<PetBattlePetsXML.PetBattlePet> currentPageList = 
                _petBattlePetsList.GetRange(startIndex, endIndex);
            SetupCardsContainerGrid(currentPageList);
        }
        
        int currentPageDisplay = _currentPage + 1;
        _pageNumberLabel.SetText(currentPageDisplay + "/" + _totalNumberOfPages);
        
        _previousButton.SetDisplay(true);
        _nextButton.SetDisplay(true);
        
        // With a single page, both buttons end up hidden.
        if (currentPageDisplay == _totalNumberOfPages)
        {
            _nextButton.SetDisplay(false);
        }        
        if (currentPageDisplay == 1)
        {
            _previousButton.SetDisplay(false);
        }
    }
    
    private void SetupCardsContainerGrid(List<PetBattlePetsXML.PetBattlePet> currentPageList)
    {
        List<UIBaseComponent> childs = _cardsContainer.GetChilds();
        int childrenCount = _cardsContainer.GetChildCount();
        
        int colIndex = 0;
        int rowIndex = -1;
        float spacingInX = _spacingBetweenCards.x;
        float spacingInY = _spacingBetweenCards.y;

        // Every child of the container is positioned whether or not a pet fills it; children past
        // the page's pets are hidden.
        for (int i = 0; i < childrenCount; i++)
        {
            // Every child must be a UIContainer, or this cast throws.
            UIContainer petBattlePetCard = (UIContainer)childs[i];
            
            colIndex++;
            // A new row starts every NUMBER_OF_ROWS_IN_CARDS_GRID cards: i = 0..3 fill row 0 at
            // columns 0..3, i = 4 starts row 1 at column 0, and i = 5 lands at (1 × spacing.x, 1 ×
            // spacing.y).
            if (i % NUMBER_OF_ROWS_IN_CARDS_GRID == 0)
            {
                rowIndex++;
                colIndex = 0;
            }

            petBattlePetCard.gameObject.name = "PetBattleCard_" + i;
            petBattlePetCard.SetPosition(colIndex * spacingInX, rowIndex * spacingInY);

            if (i >= currentPageList.Count)
            {
                petBattlePetCard.SetDisplay(false);
            }
            else
            {
                petBattlePetCard.SetDisplay(true);
                AddCardDetails(petBattlePetCard, currentPageList[i]);
            }
        }
        
        _cardsContainer.UpdateChilds();
        
    }
    
    private void AddCardDetails(UIContainer petBattlePetCard, PetBattlePetsXML.PetBattlePet petBattlePet)
    {
        UIPetBattlePetsCard petBattlePetCardDetails = petBattlePetCard.GetComponent<UIPetBattlePetsCard>();
        
        // Points are read again for each card; the card is flagged ready to evolve when the next
        // tier's cost is not -1 and is at most the player's total, e.g. 500 needed with 620 owned.
        int totalBattlePointsOwnedByPlayer = GameGlobals.GetTotalBattlePointsOwnedByPlayer();
        int battlePointsNeededForTheNextTier = petBattlePet.nextTierBattlePointsNeeded;
        if (battlePointsNeededForTheNextTier != -1 && 
            battlePointsNeededForTheNextTier <= totalBattlePointsOwnedByPlayer)
        {
            petBattlePetCardDetails.SetCardDetails(petBattlePet, true);
        }
        else
        {
            petBattlePetCardDetails.SetCardDetails(petBattlePet, false);
        }
    }
    
    private List<PetBattlePetsXML.PetBattlePet> GetPetsOwnedByPlayer()
    {
        List<ItemDescription> inventoryList = 
            GameFlow.InventoryManager.GetItemsWithCategory(ItemCategory.Pet);
            
		List<PetBattlePetsXML.PetBattlePet> petBattlePetsOwnedByPlayer = 
            new List<PetBattlePetsXML.PetBattlePet>();
			
        for (int i = 0; i < inventoryList.Count; i++)
        {
            ItemDescription petItem = inventoryList[i];
            // Inventory pets that are absent from the pet battle data are left out of the grid.
            bool petIsInPetBattleList = 
                GameFlow.PetBattlePetsXML.PetBattlePetsDictionary.ContainsKey(petItem.ItemId);
			
            if (petIsInPetBattleList)
            {
                PetBattlePetsXML.PetBattlePet petBattlePet = 
                    GameFlow.PetBattlePetsXML.PetBattlePetsDictionary[petItem.ItemId];
                petBattlePetsOwnedByPlayer.Add(petBattlePet);
            }
        }
        
		// Sort the list in alphabetical order of species name and then tier amount
        petBattlePetsOwnedByPlayer.Sort(new SortPetBattlePet());
        
        return petBattlePetsOwnedByPlayer;
    }
    
    /// <summary>
    /// Orders pets by species, then by inventory item name combined with tier, for
    /// GetPetsOwnedByPlayer.
    /// </summary>
    internal class SortPetBattlePet : IComparer<PetBattlePetsXML.PetBattlePet>
    {
        public virtual int Compare(PetBattlePetsXML.PetBattlePet a, PetBattlePetsXML.PetBattlePet b)
        {
            int result = 0;
            string aPetSpeciesName = a.species;
            string bPetSpeciesName = b.species;
            // string.Compare with two strings uses the current culture's ordering.
            result = string.Compare(aPetSpeciesName, bPetSpeciesName);
			
            // If both pets are the same species, then sort the pets by name and tier
            if (result == 0)
            {
                ItemDescription aPetItem = GameFlow.InventoryManager.GetItemInfoFromInventoryByID(a.itemId);
                ItemDescription bPetItem = GameFlow.InventoryManager.GetItemInfoFromInventoryByID(b.itemId);

                string aPetItemName = aPetItem.ItemName;
                string bPetItemName = bPetItem.ItemName;
                result = string.Compare(aPetItemName, bPetItemName);
                // The tier comparison is added to the name result rather than used only on a tie,
                // so for equal names the tier alone decides the order.
                result += a.tier.CompareTo(b.tier);
            }
            
            return result;
        }
    }

    private void OpenSellVendor(string vendorListIdString)
    {
        _openVendorUi.OpenSpecificVendor(vendorListIdString, true);
    }
    
    private void OpenEvolutionDisplay(string petItemIdString)
    {
        // Expects the numeric id placed on the family button by ShowCardDetails.
        int itemId = int.Parse(petItemIdString);
        List<PetBattlePetsXML.PetBattlePet> evolutionFamily = 
            GameFlow.PetBattlePetsXML.GetPetEvolutionFamily(itemId);
        
        _petEvolutionFamilyContainer.GetComponent<UIContainer>().SetDisplay(true);
        _petEvolutionFamilyContainer.DisplayPetEvolutionFamily(itemId, evolutionFamily);
    }
    
    private void ToggleLegend(UIButton.MessageHoverChangedData data)
    {
        // Hover data "1" shows the legend; any other value hides it.
        bool showLegend = data.InfosOnHover == "1" ? true : false;
        
        _legendPopup.SetDisplay(showLegend);
        // Flips the data the button sends next, so the following hover message toggles the legend
        // the other way.
        _legendButton.InfosOnHover = showLegend ? "0" : "1";
    }
}
