/*
 * Fills one ability slot of a pet battle card from a PetBattlePetAbility record. DisplayAbility
 * writes the name, the cooldown and the target, then calls SetupAbilityIcons. SetupAbilityIcons
 * first resets the slot to a plain one-value layout, then switches on the ability type string to
 * choose the main icon and, for some types, a secondary icon through SetupSecondaryAbilityIcon.
 * The ability is kept in a field so that PerformAbilityPreview can later play its animation by
 * index.
 */
using UnityEngine;

public class UIPetBattlePetAbility : MonoBehaviour
{
    [SerializeField]
    private UILabel _abilityNameLabel;

    [SerializeField]
    private UILabel _coolDownRoundsLabel;

    [SerializeField]
    private UILabel _coolDownRestTextLabel;

    [SerializeField]
    private UILabel _damageOrHealthValueLabel;

    [SerializeField]
    private UILabel _abilityTypeIconLabel;

    [SerializeField]
    private UILabel _abilitySecondaryTypeIconLabel;

    [SerializeField]
    private UILabel _cooldownIconLabel;

    [SerializeField]
    private UIButton _previewAbilityButton;

    [SerializeField]
    private UILabel _targetIconLabel;

    [SerializeField]
    private UILabel _targetTextLabel;

    [SerializeField]
    private UILabel _damageOrHealthSecondaryValueLabel;

    [SerializeField]
    private UILabel _abilityTypeOverIconTextLabel;

    [SerializeField]
    private UIContainer _abilityExtrasContainer;

    [SerializeField]
    private UILabel _abilityRoundsLabel;

    [SerializeField]
    private Texture2D _damageIcon;

    [SerializeField]
    private Texture2D _healthIcon;

    [SerializeField]
    private Texture2D _shieldIcon;

    [SerializeField]
    private Texture2D _damageShieldIcon;

    [SerializeField]
    private Texture2D _damageStunIcon;

    [SerializeField]
    private Texture2D _damageHealIcon;

    [SerializeField]
    private Texture2D _stunShieldIcon;

    [SerializeField]
    private Texture2D _stunIcon;

    [SerializeField]
    private Texture2D _hideIcon;

    [SerializeField]
    private Texture2D _cooldownIcon;

    [SerializeField]
    private Texture2D _targetSingleIcon;

    [SerializeField]
    private Texture2D _targetAllIcon;

    /// <summary>
    /// Set by DisplayAbility and read later by PerformAbilityPreview, so a preview click before any
    /// DisplayAbility call has no ability to use.
    /// </summary>
    private PetBattlePetsXML.PetBattlePetAbility _ability;

    /// <summary>
    /// Can be called again on the same component for a different ability; every label it touches is
    /// set explicitly in each branch so nothing from the previous ability stays on screen.
    /// </summary>
    public void DisplayAbility(PetBattlePetsXML.PetBattlePetAbility ability)
    {
        this._ability = ability;

        this._abilityNameLabel.SetText(this._ability.abilityDisplayName);

        // A cooldown of 0 hides the rounds number, clears the "rest" text and removes the cooldown
        // icon. A cooldown of 2 shows "2" beside "rest" with the cooldown icon.
        if (this._ability.cooldownRounds == 0)
        {
            this._coolDownRestTextLabel.SetText(string.Empty);
            this._coolDownRoundsLabel.SetDisplay(false);
            this._cooldownIconLabel.ChangeNormalBackground(null);
        }
        else
        {
            this._coolDownRestTextLabel.SetText("rest");
            this._coolDownRoundsLabel.SetText(this._ability.cooldownRounds.ToString());
            this._coolDownRoundsLabel.SetDisplay(true);
            this._cooldownIconLabel.ChangeNormalBackground(this._cooldownIcon);
        }

        // The target labels are only updated when both target textures are assigned in the
        // inspector; otherwise they keep whatever they showed before.
        if (this._targetAllIcon != null && this._targetSingleIcon != null)
        {
            // Area-of-effect abilities, as judged by PetBattleArenaHUDWindow.IsAOE on the type
            // string, show the "all" icon; every other type shows "one".
            if (PetBattleArenaHUDWindow.IsAOE(this._ability.abilityType))
            {
                this._targetIconLabel.ChangeNormalBackground(this._targetAllIcon);
                this._targetTextLabel.SetText("all");
            }
            else
            {
                this._targetIconLabel.ChangeNormalBackground(this._targetSingleIcon);
                this._targetTextLabel.SetText("one");
            }
        }

        SetupAbilityIcons(this._ability);

        if (this._previewAbilityButton != null)
        {
            // The click message is the name of the private PerformAbilityPreview method in this
            // class.
            this._previewAbilityButton.MessageOnClick = "PerformAbilityPreview";
        }

    }

    /// <summary>
    /// X position of the extras container when only the main value is shown; SetupAbilityIcons
    /// applies it on every reset.
    /// </summary>
    public float abilitiesExtraNoSecondIconXPos = 70f;

    /// <summary>
    /// X position of the extras container when a secondary icon is also shown, applied by
    /// SetupSecondaryAbilityIcon to make room for the second icon.
    /// </summary>
    public float abilitiesExtraSecondIconXPos = 112f;

    /// <summary>
    /// Shows a second icon and value next to the main one and moves the extras container from
    /// abilitiesExtraNoSecondIconXPos to abilitiesExtraSecondIconXPos (70 to 112 by default). It
    /// does nothing if the secondary value label is not assigned.
    /// </summary>
    private void SetupSecondaryAbilityIcon(Texture2D icon, string text)
    {
        if (this._damageOrHealthSecondaryValueLabel == null)
        {
            return;
        }

        this._abilitySecondaryTypeIconLabel.ChangeNormalBackground(icon);
        this._damageOrHealthSecondaryValueLabel.SetText(text);

        this._abilitySecondaryTypeIconLabel.SetDisplay(true);
        this._damageOrHealthSecondaryValueLabel.SetDisplay(true);

        this._abilityExtrasContainer.RenderWindow.WindowParams.x = abilitiesExtraSecondIconXPos;
    }


    /// <summary>
    /// Runs in two steps. It first returns the slot to a default state: secondary icon and value
    /// hidden, rounds hidden, main value shown, overlay text hidden and extras container at the
    /// no-second-icon position. It then adjusts that state for the ability type. A type string
    /// matching none of the cases leaves the default state, with the main value label keeping its
    /// previous text and icon.
    /// </summary>
    private void SetupAbilityIcons(PetBattlePetsXML.PetBattlePetAbility ability)
    {
        _abilitySecondaryTypeIconLabel.SetDisplay(false);

        if (this._abilityRoundsLabel != null)
        {
            this._abilityRoundsLabel.SetDisplay(false);
        }

        if (this._damageOrHealthValueLabel != null)
        {
            this._damageOrHealthValueLabel.SetDisplay(true);
        }

        if (this._damageOrHealthSecondaryValueLabel != null)
        {
            this._damageOrHealthSecondaryValueLabel.SetDisplay(false);
        }

        if (_abilityExtrasContainer != null)
        {
            _abilityExtrasContainer.RenderWindow.WindowParams.x = abilitiesExtraNoSecondIconXPos;
        }

        if (this._abilityTypeOverIconTextLabel != null)
        {
            this._abilityTypeOverIconTextLabel.SetDisplay(false);
        }

        switch (ability.abilityType)
        {
            // Damage types show the damage value with the damage icon. A positive health value
            // adds it as a secondary heal icon: damage 30 and health 10 show "30" with the damage
            // icon and "10" with the health icon.
            case "direct attack":
            case "aoe damage":
                {
                    this._damageOrHealthValueLabel.SetText(this._ability.damageValue.ToString());
                    this._abilityTypeIconLabel.ChangeNormalBackground(this._damageIcon);
                    if (ability.healthValue > 0)
                    {
                        SetupSecondaryAbilityIcon(_healthIcon, ability.healthValue.ToString());
                    }
                }
                break;

            // The main slot shows the stun icon with the duration in rounds, the main value is
            // hidden, and the damage value moves to the secondary slot.
            case "dmg + stun":
                {
                    if (this._abilityRoundsLabel != null)
                    {
                        this._abilityRoundsLabel.SetText(this._ability.durationRounds.ToString());
                    }
                    this._abilityTypeIconLabel.ChangeNormalBackground(this._stunIcon);
                    if (this._abilityRoundsLabel != null)
                    {
                        this._abilityRoundsLabel.SetDisplay(true);
                    }
                    this._damageOrHealthValueLabel.SetDisplay(false);
                    SetupSecondaryAbilityIcon(_damageIcon, ability.damageValue.ToString());
                }
                break;

            // Stun shows only the stun icon and the duration in rounds; no damage or health number
            // is displayed.
            case "stun":
                {
                    if (this._abilityRoundsLabel != null)
                    {
                        this._abilityRoundsLabel.SetText(this._ability.durationRounds.ToString());
                    }
                    this._abilityTypeIconLabel.ChangeNormalBackground(this._stunIcon);
                    if (this._abilityRoundsLabel != null)
                    {
                        this._abilityRoundsLabel.SetDisplay(true);
                    }
                    this._damageOrHealthValueLabel.SetDisplay(false);
                }
                break;

            case "aoe stun":
                {
                    if (this._abilityRoundsLabel != null)
                    {
                        this._abilityRoundsLabel.SetText(this._ability.durationRounds.ToString());
                    }
                    this._abilityTypeIconLabel.ChangeNormalBackground(this._stunIcon);
                    if (this._abilityRoundsLabel != null)
                    {
                        this._abilityRoundsLabel.SetDisplay(true);
                    }
                    this._damageOrHealthValueLabel.SetDisplay(false);
                }
                break;

            // Hide follows the same layout as stun, using the hide icon with the duration in
            // rounds.
            case "hide":
                {
                    if (this._abilityRoundsLabel != null)
                    {
                        this._abilityRoundsLabel.SetText(this._ability.durationRounds.ToString());
                    }
                    this._abilityTypeIconLabel.ChangeNormalBackground(this._hideIcon);
                    if (this._abilityRoundsLabel != null)
                    {
                        this._abilityRoundsLabel.SetDisplay(true);
                    }
                    this._damageOrHealthValueLabel.SetDisplay(false);
                }
                break;

            // Direct heal is the only case that puts the health value in the main value label with
            // the health icon.
            case "direct heal":
                {
                    this._damageOrHealthValueLabel.SetText(this._ability.healthValue.ToString());
                    this._abilityTypeIconLabel.ChangeNormalBackground(this._healthIcon);
                }
                break;

            // Shield shows the shield icon with its duration in rounds, and the mitigation amount
            // as text drawn over the icon instead of in the main value label.
            case "shield":
                {
                    if (this._abilityRoundsLabel != null)
                    {
                        this._abilityRoundsLabel.SetText(this._ability.durationRounds.ToString());
                    }
                    this._abilityTypeIconLabel.ChangeNormalBackground(this._shieldIcon);
                    if (this._abilityRoundsLabel != null)
                    {
                        this._abilityRoundsLabel.SetDisplay(true);
                    }
                    this._damageOrHealthValueLabel.SetDisplay(false);
                    if (this._abilityTypeOverIconTextLabel != null)
                    {
                        this._abilityTypeOverIconTextLabel.SetDisplay(true);
                    }
                    if (this._abilityTypeOverIconTextLabel != null)
                    {
                        this._abilityTypeOverIconTextLabel.SetText(this._ability.healthMitigation.ToString());
                    }
                }
                break;

            // Same layout as shield, plus the damage value in the secondary slot.
            case "dmg shield aoe":
                {
                    if (this._abilityRoundsLabel != null)
                    {
                        this._abilityRoundsLabel.SetText(this._ability.durationRounds.ToString());
                    }
                    this._abilityTypeIconLabel.ChangeNormalBackground(this._shieldIcon);
                    if (this._abilityRoundsLabel != null)
                    {
                        this._abilityRoundsLabel.SetDisplay(true);
                    }
                    this._damageOrHealthValueLabel.SetDisplay(false);
                    SetupSecondaryAbilityIcon(_damageIcon, ability.damageValue.ToString());
                    if (this._abilityTypeOverIconTextLabel != null)
                    {
                        this._abilityTypeOverIconTextLabel.SetDisplay(true);
                    }
                    if (this._abilityTypeOverIconTextLabel != null)
                    {
                        this._abilityTypeOverIconTextLabel.SetText(this._ability.healthMitigation.ToString());
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Triggered by the preview button's click message; plays the animation matching the stored
    /// ability's index on the shared paper-doll pet.
    /// </summary>
    private void PerformAbilityPreview()
    {
        DisplayPaperDollPet.GetInstance().PlayPetBattleAnimation(this._ability.index);
    }

}
