/*
 * Fills a compact pet card in a collection list from a PetBattlePet record. It prefers the
 * inventory copy of the item, which carries an owned count, and falls back to the item catalog.
 * The click button is wired to report "ShowCardDetails" with the item id to its parent. For
 * members-only pets when the player is not subscribed, the tier background falls back to index 0,
 * the lock icon is shown and the element is treated as Undefined.
 */
using UnityEngine;
using System.Collections.Generic;
using A2m.Server;

public class UIPetBattlePetsCard : MonoBehaviour
{

    [SerializeField]
    private UIButton _cardButton;

    [SerializeField]
    private UILabel _petTextureLabel;

    [SerializeField]
    private UILabel _petName;

    [SerializeField]
    private UILabel _petTierBackgroundLabel;

    [SerializeField]
    private UILabel _petTierIndicatorLabel;

    [SerializeField]
    private UILabel _accuracy;

    [SerializeField]
    private UILabel _health;

    [SerializeField]
    private UILabel _numberOfCards;


    [SerializeField]
    private UILabel _elementAssociationLabel;

    [SerializeField]
    private UILabel _elementAssociationBackground;

    [SerializeField]
    private UILabel _memberLockIcon;

    [SerializeField]
    private UILabel _newlyLevelUpIcon;

    [SerializeField]
    private UILabel _abilityOneNameLabel;

    [SerializeField]
    private UILabel _abilityTwoNameLabel;

    [SerializeField]
    private UILabel _abilityThreeNameLabel;

    [SerializeField]
    private List<Texture2D> _tierToBackgroundTextures;

    [SerializeField]
    private List<ElementAssociation> _elementAssociationTextures;

    public UIButton CardButton
    {
        get
        {
            return _cardButton;
        }
    }

    public void SetCardDetails(PetBattlePetsXML.PetBattlePet petBattlePet, bool showNewlyLevelUpIcon)
    {
        A2m.Server.ItemDescription _itemDescription = GameFlow.InventoryManager.GetItemInfoFromInventoryByID(petBattlePet.itemId);
        string petPrefabName = string.Empty;

        // The count badge is hidden first and only shown when more than one copy is owned; a count
        // of 1 shows no number.
        _numberOfCards.SetDisplay(false);

        if (_itemDescription == null)
        {
            _itemDescription = GameGlobals.ItemHandler.GetItemFromId(petBattlePet.itemId);
        }

        petPrefabName = _itemDescription.ItemName;

        if (_itemDescription.ItemNumber > 1)
        {
            _numberOfCards.SetDisplay(true);
            _numberOfCards.SetText(_itemDescription.ItemNumber.ToString());
        }

        string _iconName = _itemDescription.PrefabName;
        Texture2D _iconTexture = GameFlow.IconBankManager.GetItemIcon(_iconName);
        _petTextureLabel.ChangeNormalBackground(_iconTexture);

        _cardButton.MessageToParent = true;
        _cardButton.MessageToContainer = false;
        _cardButton.MessageOnClick = "ShowCardDetails";
        _cardButton.MessageDataOnClick = petBattlePet.itemId.ToString();

        _petName.SetText(petPrefabName);
        _accuracy.SetText(petBattlePet.accuracy.ToString() + "%");
        _health.SetText(petBattlePet.health.ToString() + "HP");
        _petTierIndicatorLabel.SetText("Lvl " + petBattlePet.tier.ToString());

        SetupAbilitiesText(petBattlePet.abilities);

        SetupBackgroundTextures(petBattlePet.tier, _itemDescription);

        SetupElementAssociation(_itemDescription);

        _newlyLevelUpIcon.SetDisplay(showNewlyLevelUpIcon);
    }


    private void SetupAbilitiesText(List<PetBattlePetsXML.PetBattlePetAbility> abilities)
    {
        _abilityOneNameLabel.SetText(string.Empty);
        _abilityTwoNameLabel.SetText(string.Empty);
        _abilityThreeNameLabel.SetText(string.Empty);

        for (int index = 0; index < abilities.Count; index++)
        {
            PetBattlePetsXML.PetBattlePetAbility ability = abilities[index];

            if (ability.index == 1)
            {
                _abilityOneNameLabel.SetText(ability.abilityDisplayName);
            }
            else if (ability.index == 2)
            {
                _abilityTwoNameLabel.SetText(ability.abilityDisplayName);
            }
            else if (ability.index == 3)
            {
                _abilityThreeNameLabel.SetText(ability.abilityDisplayName);
            }
        }

    }

    /// <summary>
    /// A locked members-only pet uses the tier-0 background whatever its real tier. The tier is
    /// then used as a direct index into _tierToBackgroundTextures.
    /// </summary>
    private void SetupBackgroundTextures(int tier, A2m.Server.ItemDescription itemDescription)
    {
        if (itemDescription.MemberOnly && !GameFlow.Subscribe)
        {
            tier = 0;
            _memberLockIcon.SetDisplay(true);
        }
        else
        {
            _memberLockIcon.SetDisplay(false);
        }

        if (_tierToBackgroundTextures[tier] != null)
        {
            _petTierBackgroundLabel.ChangeNormalBackground(_tierToBackgroundTextures[tier]);
        }
    }

    /// <summary>
    /// A locked members-only pet is looked up as Undefined, so the Undefined entry's textures are
    /// used. With no matching entry the method returns and leaves the badge unchanged.
    /// </summary>
    private void SetupElementAssociation(A2m.Server.ItemDescription itemDescription)
    {
        A2m.Server.Elemental element = itemDescription.Elemental;

        if (itemDescription.MemberOnly && !GameFlow.Subscribe)
        {
            element = A2m.Server.Elemental.Undefined;
        }

        ElementAssociation elementAssociation = null;

        for (int index = 0; index < this._elementAssociationTextures.Count; index++)
        {
            if (this._elementAssociationTextures[index].Element == element)
            {
                elementAssociation = this._elementAssociationTextures[index];
                break;
            }
        }

        if (elementAssociation == null)
        {
            return;
        }

        _elementAssociationLabel.ChangeNormalBackground(elementAssociation.Texture);
        _elementAssociationBackground.ChangeNormalBackground(elementAssociation.BackgroundTexture);
        _elementAssociationLabel.SetDisplay(false);
    }

    /// <summary>
    /// Pairs an element with its icon and background textures; serializable so lists of it can be
    /// filled in the inspector, and also used by UIPetBattlePetBigCardWithDetails.
    /// </summary>
    [System.Serializable]
    public class ElementAssociation
    {
        public A2m.Server.Elemental Element;
        public Texture2D Texture;
        public Texture2D BackgroundTexture;
    }
}
