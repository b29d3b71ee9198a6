/*
 * Fills the ability inspect panel from a pet's data and one of its abilities. SetupAbilityInspect
 * first hides each widget through ResetAbilityIcons. It then shows the description, the cooldown
 * block, the pet's accuracy and the one-or-all target icon, and finally hands the ability to
 * SetupMainAndSecondaryAbilities. That method turns the main and secondary widgets on, picks
 * textures and texts by matching the abilityType string, and hides what the matched case does not
 * use. It also calls AdjustAbilityInfoPosition to show or hide the secondary row and move the info
 * block to match.
 */
using UnityEngine;


/// <summary>
/// Class responsible for displaying ability information on PetBattleConfirmationFrameWindow
/// </summary>
public class UIPetBattleArenaAbilityInspect : MonoBehaviour
{
    /// <summary>
    /// General ability information container
    /// </summary>
    [SerializeField]
    private UIContainer _abilityInfoContainer;

    /// <summary>
    /// Container for secondary abilities to display if exists
    /// </summary>
    [SerializeField]
    private UIContainer _secondaryAbilitiesContainer;

    /// <summary>
    /// Container for cooldown information if exists
    /// </summary>
    [SerializeField]
    private UIContainer _cooldownContainer;

    /// <summary>
    /// Text mesh for main ability amount (cooldown, damage)
    /// </summary>
    [SerializeField]
    private UILabel _mainAbilityAmount;

	/// <summary>
	/// Text mesh with icon for main ability
	/// </summary>
	[SerializeField]
	private UILabel _mainAbilityIcon;

	/// <summary>
	/// Label drawn over the main icon; only the two shield cases show it, filled with the
	/// mitigation value.
	/// </summary>
	[SerializeField]
	private UILabel _mainAbilityOverIconText;

	/// <summary>
	/// Label that the timed cases fill with durationRounds; the damage and heal cases hide it.
	/// </summary>
	[SerializeField]
	private UILabel _mainAbilityCooldown;

    [SerializeField]
    private UILabel _mainAbilityNameText;

    /// <summary>
    /// Text mash for secondary ability amount
    /// </summary>
    [SerializeField]
    private UILabel _secondaryAbilityAmountText;

	/// <summary>
	/// Small icon of the secondary row, given the heal or damage texture.
	/// </summary>
	[SerializeField]
	private UILabel _secondaryAbilityTypeIcon;

    /// <summary>
    /// Text mesh with single target icon
    /// </summary>
    [SerializeField]
    private UILabel _oneTargetIcon;

	/// <summary>
	/// Shown instead of _oneTargetIcon when abilityTarget does not contain "single".
	/// </summary>
	[SerializeField]
	private UILabel _allTargetsIcon;

    /// <summary>
    /// Text for targets amount
    /// </summary>
    [SerializeField]
    private UILabel _targetsText;

    /// <summary>
    /// Text for ability accuracy
    /// </summary>
    [SerializeField]
    private UILabel _accuracyText;

    /// <summary>
    /// Text mesh with cooldown icon
    /// </summary>
    [SerializeField]
    private UILabel _cooldownIcon;

    /// <summary>
    /// Text for ability cooldown amount
    /// </summary>
    [SerializeField]
    private UILabel _cooldownText;

    /// <summary>
    /// Shown together with the cooldown icon and text only when cooldownRounds is above 0.
    /// </summary>
    [SerializeField]
    private UILabel _cooldownLabel;

    /// <summary>
    /// Text for ability description
    /// </summary>
    [SerializeField]
    private UILabel _abilityDescriptionText;

    /// <summary>
    /// Large textures for the main icon, chosen by ability type; the small ones go on the secondary
    /// icon.
    /// </summary>
    [SerializeField]
    private Texture2D _largeDamageTexture;

    [SerializeField]
    private Texture2D _largeShieldTexture;

    [SerializeField]
    private Texture2D _largeHealTexture;

    [SerializeField]
    private Texture2D _largeStunTexture;

    [SerializeField]
    private Texture2D _largeHideTexture;

    [SerializeField]
    private Texture2D _smallDamageTexture;

    [SerializeField]
    private Texture2D _smallHealTexture;

    #region positions

    /// <summary>
    /// Anchor of the info block with and without a secondary row; only x differs.
    /// </summary>
    private static Vector2 ABILITIES_SLOT_POSITION_WITH_SECONDARY = new Vector2(126, 37);
    private static Vector2 ABILITIES_SLOT_POSITION_NO_SECONDARY = new Vector2(101, 37);

    #endregion

	/// <summary>
	/// Setups the ability inspect.
	/// </summary>
	/// <param name="petBattlePet">Pet battle pet.</param>
	/// <param name="ability">Ability.</param>
	public void SetupAbilityInspect(PetBattlePetsXML.PetBattlePet petBattlePet, PetBattlePetsXML.PetBattlePetAbility ability)
    {        
        // Resetting first stops widgets from a previously inspected ability from staying visible,
        // because later steps only switch on what this ability needs.
        ResetAbilityIcons();

        //Setup ability description
        _abilityDescriptionText.SetDisplay(true);
        _abilityDescriptionText.SetText(ability.description);

		//Setup cooldown
		if(ability.cooldownRounds > 0){
			// Only a positive cooldown shows the block. Its icon and labels were hidden by the
			// reset, so they are shown again here; 0 or less hides the whole container.
			_cooldownContainer.SetDisplay(true);

			_cooldownIcon.SetDisplay(true);
			_cooldownText.SetDisplay(true);
            _cooldownLabel.SetDisplay(true);
			Debug.Log("ability.cooldownRounds : " + ability.cooldownRounds.ToString());
			_cooldownText.SetText(ability.cooldownRounds.ToString());
		}else{
			_cooldownContainer.SetDisplay(false);
		}

        //Setup accuracy
        _accuracyText.SetDisplay(true);
        // Accuracy comes from the pet, not the ability; 85 shows as "85%".
        _accuracyText.SetText(petBattlePet.accuracy.ToString() + "%");

        //Setup targets
        if (ability.abilityTarget.Contains("single"))
        {
            // Any abilityTarget containing the case-sensitive substring "single" counts as one
            // target; every other value shows the all-targets icon.
            _oneTargetIcon.SetDisplay(true);
            _targetsText.SetText("one");
        }
        else
        {
            _allTargetsIcon.SetDisplay(true);
            _targetsText.SetText("all");
        }
       
        SetupMainAndSecondaryAbilities(ability);
    }

    private void SetupMainAndSecondaryAbilities(PetBattlePetsXML.PetBattlePetAbility ability)
    {
        // Turns on every main and secondary widget up front; each case below hides the ones it
        // does not use. A type string matching no case leaves them all shown, keeping their
        // previous texts and textures.
        _mainAbilityAmount.SetDisplay(true);
		_mainAbilityCooldown.SetDisplay(true);
        _mainAbilityIcon.SetDisplay(true);
		_mainAbilityOverIconText.SetDisplay(false);

        _secondaryAbilityTypeIcon.SetDisplay(true);
        _secondaryAbilityAmountText.SetDisplay(true);

        switch (ability.abilityType)
        {
            case "direct attack":
				case "aoe damage":
			{   
				// The secondary row and wider layout appear only when the attack also heals;
				// healthValue 5 shows the heal icon with "5", while 0 hides the row.
				AdjustAbilityInfoPosition(ability.healthValue > 0);
	            _mainAbilityIcon.ChangeNormalBackground(_largeDamageTexture);
	            _mainAbilityAmount.SetText(ability.damageValue.ToString());

				// Damage types show an amount and no duration.
				_mainAbilityCooldown.SetDisplay(false);

	            //Setup secondary icon and additional info
	            if (ability.healthValue > 0)
	            {
	                // show heal value
	                _secondaryAbilityTypeIcon.ChangeNormalBackground(_smallHealTexture);
	                _secondaryAbilityAmountText.SetText(ability.healthValue.ToString());               
	            } 
	            else
	            {
	                _secondaryAbilityTypeIcon.SetDisplay(false);
	                _secondaryAbilityAmountText.SetDisplay(false);
	            }
	            break;
			}

	        case "dmg + stun":
			{
				// Stun with damage always has a secondary row, which shows the damage; the main
				// label shows the stun duration instead of an amount.
				AdjustAbilityInfoPosition(true);
	            _mainAbilityIcon.ChangeNormalBackground(_largeStunTexture);
				_mainAbilityCooldown.SetText(ability.durationRounds.ToString()); //changed from cooldown to  duration
                _mainAbilityAmount.SetDisplay(false);

				_secondaryAbilityTypeIcon.ChangeNormalBackground(_smallDamageTexture);
				_secondaryAbilityAmountText.SetText(ability.damageValue.ToString());

	            break;
			}

			case "stun":
			case "aoe stun":
			{
				// Pure stuns have no secondary row and no amount.
				AdjustAbilityInfoPosition(false);
	            _mainAbilityIcon.ChangeNormalBackground(_largeStunTexture);
				// Stun types show duration rounds here, as the other timed abilities do.
				_mainAbilityCooldown.SetText(ability.durationRounds.ToString());
                _mainAbilityAmount.SetDisplay(false);
				_secondaryAbilityTypeIcon.SetDisplay(false);
                _secondaryAbilityAmountText.SetDisplay(false);
	            break;
			}

			case "hide":
			{
				// Hide shows only its duration rounds on the main icon.
				AdjustAbilityInfoPosition(false);
	            _mainAbilityIcon.ChangeNormalBackground(_largeHideTexture);
				_mainAbilityCooldown.SetText(ability.durationRounds.ToString()); //changed from cooldown to  duration
				_mainAbilityAmount.SetDisplay(false);
				_secondaryAbilityTypeIcon.SetDisplay(false);
				_secondaryAbilityAmountText.SetDisplay(false);
	            break;
			}

			case "direct heal":
			{
				// A heal's main amount is its healthValue, with no duration and no secondary row.
				AdjustAbilityInfoPosition(false);
	            _mainAbilityIcon.ChangeNormalBackground(_largeHealTexture);
				_mainAbilityAmount.SetText(ability.healthValue.ToString());
				_mainAbilityCooldown.SetDisplay(false);
				_secondaryAbilityTypeIcon.SetDisplay(false);
				_secondaryAbilityAmountText.SetDisplay(false);
	            break;
			}

			case "shield":
			{
				AdjustAbilityInfoPosition(false);
	            _mainAbilityIcon.ChangeNormalBackground(_largeShieldTexture);
				_mainAbilityCooldown.SetText(ability.durationRounds.ToString()); //Changed from cooldown to duration
				// Shields show the mitigation value over the icon, with the duration in the main
				// duration label.
				_mainAbilityOverIconText.SetText(ability.healthMitigation.ToString());
				_mainAbilityOverIconText.SetDisplay(true);
				_mainAbilityAmount.SetDisplay(false);
				_secondaryAbilityTypeIcon.SetDisplay(false);
				_secondaryAbilityAmountText.SetDisplay(false);
				
	            break;
			}

			case "dmg shield aoe":
			{
				// An area damage shield combines the shield layout with a damage row, so it needs
				// the wider position.
				AdjustAbilityInfoPosition(true);
	            _mainAbilityIcon.ChangeNormalBackground(_largeShieldTexture);
				_mainAbilityCooldown.SetText(ability.durationRounds.ToString()); //cooldownrounds to durationrounds
				_mainAbilityOverIconText.SetText(ability.healthMitigation.ToString());
				_mainAbilityOverIconText.SetDisplay(true);
				_mainAbilityAmount.SetDisplay(false);

				_secondaryAbilityTypeIcon.ChangeNormalBackground(_smallDamageTexture);
				_secondaryAbilityAmountText.SetText(ability.damageValue.ToString());
	            break;
			}
        }
    }

    /// <summary>
    /// Moves the info block right when a secondary row is shown, to x 126 instead of 101.
    /// </summary>
    private void AdjustAbilityInfoPosition(bool hasSecondaryAbility)
    {
        if (hasSecondaryAbility)
        {
            _secondaryAbilitiesContainer.SetDisplay(true);
            _abilityInfoContainer.SetPosition(ABILITIES_SLOT_POSITION_WITH_SECONDARY.x, ABILITIES_SLOT_POSITION_WITH_SECONDARY.y);
        }
        else
        {
            _secondaryAbilitiesContainer.SetDisplay(false);
            _abilityInfoContainer.SetPosition(ABILITIES_SLOT_POSITION_NO_SECONDARY.x, ABILITIES_SLOT_POSITION_NO_SECONDARY.y);
        }
    }

    /// <summary>
    /// Hides the widgets that setup may later show, including the secondary container. The info
    /// container's visibility is left as it is, and the cooldown container is always set explicitly
    /// by SetupAbilityInspect.
    /// </summary>
    private void ResetAbilityIcons()
    {        
        _secondaryAbilitiesContainer.SetDisplay(false);
        
        _mainAbilityAmount.SetDisplay(false);
        _mainAbilityIcon.SetDisplay(false);
		_mainAbilityOverIconText.SetDisplay(false);

		_mainAbilityCooldown.SetDisplay(false);
    
        _secondaryAbilityTypeIcon.SetDisplay(false);
        _secondaryAbilityAmountText.SetDisplay(false);

        _oneTargetIcon.SetDisplay(false);
        _allTargetsIcon.SetDisplay(false);
        _accuracyText.SetDisplay(false);

        _cooldownIcon.SetDisplay(false);
        _cooldownText.SetDisplay(false);
        _cooldownLabel.SetDisplay(false);

        _abilityDescriptionText.SetDisplay(false);
    }
}
