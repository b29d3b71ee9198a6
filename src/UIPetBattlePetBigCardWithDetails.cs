/*
 * Fills a detailed pet card for one item id. It reads battle stats from the pet battle XML data
 * and the item description, then places name, accuracy, health and tier labels at either the small
 * or the big layout positions. Outside the evolution book it sets the evolve button state from the
 * player's battle points. It then fills the three ability containers through
 * UIPetBattlePetAbility, the tier background and the element badge. Finally it shows either a
 * static icon (evolution book) or a rendered paper-doll pet. The two display flags are stored in
 * fields because the helper methods read them, so DisplayCardDetails must set them before calling
 * those helpers.
 */
using UnityEngine;
using System.Collections.Generic;
using A2m.Server;

public class UIPetBattlePetBigCardWithDetails : MonoBehaviour
{
    [SerializeField]
    private UITexture _paperPetTexture; 

    [SerializeField]
    private UILabel _background;

    [SerializeField]
    private UILabel _accuracyLabel;

    [SerializeField]
    private UILabel _elementAssociationLabel;

    [SerializeField]
    private UILabel _elementAssociationBackground;

    [SerializeField]
    private UILabel _healthLabel;

    [SerializeField]
    private UILabel _nameOfPetLabel;

    [SerializeField]
    private UILabel _petTierLabel;

    [SerializeField]
    private UILabel _petIconLabel;

    [SerializeField]
    private UILabel _maxLevelLabel;

    [SerializeField]
    private UILabel _leveledUpStarBurstLabel;

    [SerializeField]
    private UILabel _battlePointsForNextTierLabel;

    [SerializeField]
    private UILabel _evolvePetButtonDisabled;

    [SerializeField]
    private UIButton _evolvePetButton;

    [SerializeField]
    private UIContainer _abilityOne;

    [SerializeField]
    private UIContainer _abilityTwo;

    [SerializeField]
    private UIContainer _abilityThree;

    /// <summary>
    /// Indexed directly by pet tier, so it needs an entry at every tier index in use (tier 3 needs
    /// at least four entries).
    /// </summary>
    [SerializeField]
    private List<Texture2D> _tierToBackgroundTextures;

    [SerializeField]
    private List<Texture2D> _tierToSmallBackgroundTextures;

    /// <summary>
    /// Searched linearly by element; the first entry with a matching element wins.
    /// </summary>
    [SerializeField]
    private List<UIPetBattlePetsCard.ElementAssociation> _elementAssociation;

    /// <summary>
    /// Stored by DisplayCardDetails and read by SetupElementAssociation to decide whether the
    /// element background is shown.
    /// </summary>
    private bool _calledFromEvolutionBook;

    /// <summary>
    /// Stored by DisplayCardDetails and read by SetupAbilities, SetupBackground and
    /// SetupElementAssociation to choose between the small and the big layout.
    /// </summary>
    private bool _showSmallBackground;

    private GameObject _paperPet;

    /// <summary>
    /// Ability container positions for the small layout; the matching big-layout positions follow.
    /// </summary>
    private static Vector2 ABILITY_ONE_CONTAINER_SMALL_POSITION = new Vector2(0f, 181f);

    private static Vector2 ABILITY_TWO_CONTAINER_SMALL_POSITION = new Vector2(0f, 221f);

    private static Vector2 ABILITY_THREE_CONTAINER_SMALL_POSITION = new Vector2(0f, 273f);

    private static Vector2 ABILITY_ONE_CONTAINER_BIG_POSITION = new Vector2(0f, 247f);

    private static Vector2 ABILITY_TWO_CONTAINER_BIG_POSITION = new Vector2(0f, 306f);

    private static Vector2 ABILITY_THREE_CONTAINER_BIG_POSITION = new Vector2(0f, 370f);

    /// <summary>
    /// Label positions for the small layout; each one has a big-layout counterpart below with the
    /// same role.
    /// </summary>
    private static Vector2 NAME_OF_PET_LABEL_SMALL_POSITION = new Vector2(1f, -1f);

    private static Vector2 ACCURACY_LABEL_SMALL_POSITION = new Vector2(96f, 161f);

    private static Vector2 HEALTH_LABEL_SMALL_POSITION = new Vector2(156f, 161f);

    private static Vector2 PET_ICON_SMALL_POSITION = new Vector2(19f, 32f);

    private static Vector2 PET_TIER_LABEL_SMALL_POSITION = new Vector2(142f, 32f);

    private static Vector2 NAME_OF_PET_LABEL_BIG_POSITION = new Vector2(29f, 5f);

    private static Vector2 ACCURACY_LABEL_BIG_POSITION = new Vector2(128f, 216f);

    private static Vector2 HEALTH_LABEL_BIG_POSITION = new Vector2(205f, 216f);

    private static Vector2 PET_ICON_BIG_POSITION = new Vector2(70f, 55f);

    private static Vector2 PET_TIER_LABEL_BIG_POSITION = new Vector2(203f, 37f);

    /// <summary>
    /// Scale and position of the element background for each layout, used only when the card is
    /// shown from the evolution book.
    /// </summary>
    private static Vector2 ELEMENT_ASSOCIATION_SMALL_SCALE = new Vector2(197f, 133f);

    private static Vector2 ELEMENT_ASSOCIATION_SMALL_POSITION = new Vector2(1f, 27f);

    private static Vector2 ELEMENT_ASSOCIATION_BIG_SCALE = new Vector2(264f, 176f);

    private static Vector2 ELEMENT_ASSOCIATION_BIG_POSITION = new Vector2(1f, 38f);

    public void DisplayCardDetails(int itemId, int totalBattlePoints, bool calledFromEvolutionBook, bool showSmallBackground, bool showLeveledUpStarBurst)
    {
        _calledFromEvolutionBook = calledFromEvolutionBook;
        _showSmallBackground = showSmallBackground;

        PetBattlePetsXML.PetBattlePet petBattlePet = GameFlow.PetBattlePetsXML.PetBattlePetsDictionary[itemId];
        // A null entry logs the item id and returns before any part of the card is changed.
        if (petBattlePet == null)
        {
            Debug.LogError("Pet Battle Pet is not found in Dictionary : ItemId : " + itemId);
            return;
        }

        A2m.Server.ItemDescription itemDescription = GameGlobals.ItemHandler.GetItemFromId(itemId);

        _nameOfPetLabel.SetText(itemDescription.ItemName);
        _accuracyLabel.SetText(petBattlePet.accuracy.ToString() + "%");
        _petTierLabel.SetText("Lvl " + petBattlePet.tier.ToString());

        // The health text is the same in both layouts; only the label positions differ.
        if (_showSmallBackground)
        {
            _healthLabel.SetText(petBattlePet.health.ToString() + "HP");
            _nameOfPetLabel.SetPosition(NAME_OF_PET_LABEL_SMALL_POSITION);
            _accuracyLabel.SetPosition(ACCURACY_LABEL_SMALL_POSITION);
            _healthLabel.SetPosition(HEALTH_LABEL_SMALL_POSITION);
            _petTierLabel.SetPosition(PET_TIER_LABEL_SMALL_POSITION);
        }
        else
        {
            _healthLabel.SetText(petBattlePet.health.ToString() + "HP");
            _nameOfPetLabel.SetPosition(NAME_OF_PET_LABEL_BIG_POSITION);
            _accuracyLabel.SetPosition(ACCURACY_LABEL_BIG_POSITION);
            _healthLabel.SetPosition(HEALTH_LABEL_BIG_POSITION);
            _petTierLabel.SetPosition(PET_TIER_LABEL_BIG_POSITION);
        }

        if (this._battlePointsForNextTierLabel != null)
        {
            _battlePointsForNextTierLabel.SetText(petBattlePet.nextTierBattlePointsNeeded.ToString());
        }

        // The evolve controls and the max-level label are only managed outside the evolution book.
        // When called from the book, this block is skipped and those controls keep their earlier
        // state.
        if (!_calledFromEvolutionBook)
        {
            // Both evolve buttons are hidden first, so at most the one picked below ends up
            // visible.
            this._evolvePetButton.SetDisplay(false);
            this._evolvePetButtonDisabled.SetDisplay(false);

            // A next-tier item id of 0 marks the last tier in the family and shows the max-level
            // label.
            if (petBattlePet.nextTierItemId == 0)
            {
                this._maxLevelLabel.SetDisplay(true);
            }
            else
            {
                this._maxLevelLabel.SetDisplay(false);
            }

            if (petBattlePet.nextTierItemId == 0)
            {
                // In a pet's evolution family, the pet's sequence is Tier#1 -> Tier#2 -> Tier#3
                // it means that the Tier#3 does not have its next tier or evolution pet.
                this._evolvePetButton.SetDisplay(false);
                this._evolvePetButtonDisabled.SetDisplay(false);
                _battlePointsForNextTierLabel.SetDisplay(false);
            }
            else if (totalBattlePoints >= petBattlePet.nextTierBattlePointsNeeded)
            {
                this._evolvePetButton.SetDisplay(true);
                this._evolvePetButton.MessageDataOnClick = itemId.ToString();
                _battlePointsForNextTierLabel.SetDisplay(true);
            }
            else
            {
                this._evolvePetButton.SetDisplay(false);
                this._evolvePetButtonDisabled.SetDisplay(true);
                _battlePointsForNextTierLabel.SetDisplay(true);
            }

        }

        SetupAbilities(petBattlePet);

        SetupBackground(petBattlePet.tier);

        SetupElementAssociation(itemDescription.Elemental);

        // The evolution book shows a static inventory icon placed for the current layout; every
        // other caller gets the paper-doll pet rendered into the card texture.
        if (_calledFromEvolutionBook && _petIconLabel != null)
        {
            Texture2D _iconTexture = GameFlow.IconBankManager.GetItemIcon(itemDescription.PrefabName);
            _petIconLabel.ChangeNormalBackground(_iconTexture);

            if (_showSmallBackground)
            {
                _petIconLabel.SetPosition(PET_ICON_SMALL_POSITION);
            }
            else
            {
                _petIconLabel.SetPosition(PET_ICON_BIG_POSITION);
            }
        }
        else
        {
            DisplayPaperPet(itemDescription);
        }

        // The star burst is set on every call, so passing false clears one left from an earlier
        // display.
        if (_leveledUpStarBurstLabel != null)
        {
            _leveledUpStarBurstLabel.SetDisplay(showLeveledUpStarBurst);
        }
    }

    /// <summary>
    /// Hides all three containers, then shows the one matching each ability's index (1, 2 or 3) at
    /// the current layout's position. Abilities with any other index are skipped, and a container
    /// with no ability stays hidden. Each container is expected to carry a UIPetBattlePetAbility
    /// component that fills its contents.
    /// </summary>
    private void SetupAbilities(PetBattlePetsXML.PetBattlePet petBattlePet)
    {
        List<PetBattlePetsXML.PetBattlePetAbility> abilities = petBattlePet.abilities;

        _abilityOne.SetDisplay(false);
        _abilityTwo.SetDisplay(false);
        _abilityThree.SetDisplay(false);

        for (int index = 0; index < abilities.Count; index++)
        {
            PetBattlePetsXML.PetBattlePetAbility petBattlePetAbility = abilities[index];

            UIContainer abilityContainer = null;

            if (petBattlePetAbility.index == 1)
            {
                abilityContainer = this._abilityOne;

                if (_showSmallBackground)
                {
                    abilityContainer.SetPosition(ABILITY_ONE_CONTAINER_SMALL_POSITION);
                }
                else
                {
                    abilityContainer.SetPosition(ABILITY_ONE_CONTAINER_BIG_POSITION);
                }
            }
            else if (petBattlePetAbility.index == 2)
            {
                abilityContainer = this._abilityTwo;
                if (_showSmallBackground)
                {
                    abilityContainer.SetPosition(ABILITY_TWO_CONTAINER_SMALL_POSITION);
                }
                else
                {
                    abilityContainer.SetPosition(ABILITY_TWO_CONTAINER_BIG_POSITION);
                }
            }
            else if (petBattlePetAbility.index == 3)
            {
                abilityContainer = this._abilityThree;
                if (_showSmallBackground)
                {
                    abilityContainer.SetPosition(ABILITY_THREE_CONTAINER_SMALL_POSITION);
                }
                else
                {
                    abilityContainer.SetPosition(ABILITY_THREE_CONTAINER_BIG_POSITION);
                }
            }

            if (abilityContainer == null)
            {
                continue;
            }

            abilityContainer.SetDisplay(true);

            UIPetBattlePetAbility petBattlePetUIAbility = abilityContainer.GetComponent<UIPetBattlePetAbility>();
            petBattlePetUIAbility.DisplayAbility(petBattlePetAbility);
        }

    }

    /// <summary>
    /// Chooses the small or big texture for the pet's tier and resizes the background label to that
    /// texture's pixel width and height. Nothing changes when the big-texture entry for the tier is
    /// null.
    /// </summary>
    private void SetupBackground(int tier)
    {
        if (_tierToBackgroundTextures[tier] != null)
        {
            if (_showSmallBackground)
            {
                _background.ChangeNormalBackground(_tierToSmallBackgroundTextures[tier]);
                _background.SetScale(_tierToSmallBackgroundTextures[tier].width, _tierToSmallBackgroundTextures[tier].height);
            }
            else
            {
                _background.ChangeNormalBackground(_tierToBackgroundTextures[tier]);
                _background.SetScale(_tierToBackgroundTextures[tier].width, _tierToBackgroundTextures[tier].height);
            }
        }
    }

    /// <summary>
    /// Finds the first association for the pet's element; with no match it returns and leaves the
    /// badge as it was. The element background is shown only from the evolution book, scaled and
    /// placed for the current layout.
    /// </summary>
    private void SetupElementAssociation(Elemental element)
    {
        UIPetBattlePetsCard.ElementAssociation elementAssociation = null;

        for (int index = 0; index < this._elementAssociation.Count; index++)
        {
            if (this._elementAssociation[index].Element == element)
            {
                elementAssociation = this._elementAssociation[index];
                break;
            }
        }

        if (elementAssociation == null)
        {
            return;
        }

        _elementAssociationLabel.ChangeNormalBackground(elementAssociation.Texture);

        this._elementAssociationBackground.SetDisplay(false);

        if (this._calledFromEvolutionBook)
        {
            _elementAssociationBackground.ChangeNormalBackground(elementAssociation.BackgroundTexture);
            this._elementAssociationBackground.SetDisplay(true);

            if (_showSmallBackground)
            {
                this._elementAssociationBackground.SetScale(ELEMENT_ASSOCIATION_SMALL_SCALE);
                this._elementAssociationBackground.SetPosition(ELEMENT_ASSOCIATION_SMALL_POSITION);
            }
            else
            {
                this._elementAssociationBackground.SetScale(ELEMENT_ASSOCIATION_BIG_SCALE);
                this._elementAssociationBackground.SetPosition(ELEMENT_ASSOCIATION_BIG_POSITION);
            }
        }
        else
        {
            _elementAssociationBackground.SetDisplay(false);
        }

        this._elementAssociationLabel.SetDisplay(false);

    }

    /// <summary>
    /// Hands the item description and the card's texture to the shared paper-doll renderer.
    /// </summary>
    private void DisplayPaperPet(A2m.Server.ItemDescription itemDescription)
    {
        DisplayPaperDollPet.GetInstance().RenderPet(itemDescription, _paperPetTexture);
    }

}
