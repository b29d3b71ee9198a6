/*
 * Shows an inspected character's paper doll with its level, name, tribe, equipped items and
 * per-effect stat labels. SetInspectPlayer must run before Start, because Start, StartPaperDoll
 * and the inspector hooks all read the CharacterStatsManager it creates. If the resistances panel
 * exists, Start binds the labels, maps twelve effect types to labels and calls StartPaperDoll,
 * which fills the ten wardrobe slots and asks the shared paper-doll model's CustomAvatarController
 * to apply the character's look, passing this object along. OnCustomizationDone then computes the
 * stat values and shows the model and panels, and QuitMenu later restores the shared model and
 * camera.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using A2m.Server;

[AddComponentMenu("UI/HUD/Windows/Others/UIInspectMenu")]
public class UIInspectMenu : MonoBehaviour,IInspectable
{
    #region public Fields
    const int NUMBER_OF_STATS_PER_ROW =5 ;
    /// <summary>
    /// StartPaperDoll takes a UIWardRobe from each of these slot objects and stores it at the slot
    /// id of its subcategory.
    /// </summary>
    public GameObject Head_EquipObj;
    public GameObject Legs_EquipObj;
    public GameObject Torso_EquipObj;
    public GameObject UpperFace_EquipObj;
    public GameObject LowerFace_EquipObj;
    public GameObject Ears_EquipObj;
    public GameObject Wrist_EquipObj;
    public GameObject Backpack_EquipObj;
    public GameObject Tail_EquipObj;
    public GameObject Scalp_EquipObj;
    public GameObject PaperDollWindow;
    /// <summary>
    /// Start indexes this array with textureId 0 to 3, so it needs at least four entries. An
    /// unmatched tribe uses entry 0.
    /// </summary>
    public Texture2D[] tribeIcons;
    #endregion
  
     #region Private Fields
    CharacterStatsManager _characterStatsManager;
    /// <summary>
    /// Holds one entry per Equip object, at indices from GameGlobals.SubCategoryToSlotId, so the
    /// ten mapped ids must be distinct and within 0 to 9. Every entry must be set before the hide
    /// loop reads its transform. The whole array is passed to GetInstantEquipmentBonus.
    /// </summary>
    UIWardRobe[] _uiWardRobes = new UIWardRobe[10];
    UILabel _levelLabel;
    UILabel _playerNameLabel;
    UILabel _tribeLabel;
    UITexture _window;
    UIContainer _model3D;
    UIContainer _uiResistances;
    UIContainer _uiAttacks;
    /// <summary>
    /// Starts as the localization key, and Start overwrites it with the translated text.
    /// </summary>
    string _level = "LEVEL";
    Camera _sceneCamera;
    GameObject _paperMonkey;
    GameObject _monkey;
    Vector3 _paperdollDefaultEulerAngles;
    /// <summary>
    /// QuitMenu writes this value and the next one into the shared camera and model when the menu
    /// closes.
    /// </summary>
    readonly float _zoomOutFOV = 33.0f;
    readonly float _zoomOutY = 9999.24f;
    /// <summary>
    /// Degrees per second for each unit of drag input in MouseRotationX.
    /// </summary>
    readonly float _dragRotationSpeed = 30f;
    /// <summary>
    /// Start fills this with twelve keys. Dictionary.Add throws on a repeated key, so the filling
    /// can only happen once per instance.
    /// </summary>
    Dictionary<ItemEffectType, UILabel> _effectLabel = new Dictionary<ItemEffectType, UILabel>();
    #endregion

    #region Public Functions
    /// <summary>
    /// Customizes the InspectorInfos.
    /// You can add new keys or change their content for your own window. 
    /// </summary>
    /// <param name="inspectorInfos"> the infos that will be serialized.</param>
    void IInspectable.PreProcessInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
    {



		// Only names tagged <Stats> get the extra keys. The CharName tag embeds the current name
		// so that the post step can find and remove exactly this substring.
		if (inspectorInfos.InspectedName.Contains("<Stats>")) 
        {
            // the keys are defined in InspectorDefines
            inspectorInfos.InspectedName += "<WithoutProgression>";
            inspectorInfos.InspectedName += "<CharName:" + _characterStatsManager.CharacterName + ">";
        }

    }

    void IInspectable.UpdateInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
    {
        
    }
    /// <summary>
    /// Remove the changes made in PreProcessInspectorContent
    /// </summary>
    /// <param name="inspectorInfos">Inspector infos.</param>
    void IInspectable.PostProcessInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
    {

        
		// Undoes the pre step by string edits. Both fixed tags are stripped wherever they occur,
		// and then the first occurrence of the CharName tag is removed. The <Stats> tag itself is
		// also removed here, although the pre step only checked for it.
		if (inspectorInfos.InspectedName.Contains("<Stats>")) 
        {
            // the keys are defined in InspectorDefines
			inspectorInfos.InspectedName = inspectorInfos.InspectedName.Replace("<Stats>",string.Empty);
			inspectorInfos.InspectedName = inspectorInfos.InspectedName.Replace("<WithoutProgression>",string.Empty);
	        string key="<CharName:" + _characterStatsManager.CharacterName + ">";
	        int length=key.Length;
	        // IndexOf returns -1 when the key is absent, and Remove(-1, length) throws
	        // ArgumentOutOfRangeException. CharacterName must therefore be the same here as in the
	        // pre step.
	        inspectorInfos.InspectedName =inspectorInfos.InspectedName.Remove(inspectorInfos.InspectedName.IndexOf(key),length);

        }
    }

	/// <summary>
	/// All setup, including StartPaperDoll, happens only when the resistances child exists.
	/// Otherwise no labels, effect map or paper doll are prepared.
	/// </summary>
	private void Start()
    {
        if (transform.FindChild("4_PaperDollSide/3_PD_Resistances") != null)
        {
            _levelLabel = transform.FindChild("4_PaperDollSide/2_Level").GetComponent<UILabel>();
            _playerNameLabel = transform.FindChild("4_PaperDollSide/8_PlayerName").GetComponent<UILabel>();
            _tribeLabel = transform.FindChild("4_PaperDollSide/7_Tribe").GetComponent<UILabel>();
            _uiResistances = transform.FindChild("4_PaperDollSide/3_PD_Resistances").GetComponent<UIContainer>();
            _uiAttacks = transform.FindChild("4_PaperDollSide/4_PD_Attacks").GetComponent<UIContainer>();
            // For example, a YOKAI_WIZARD allegiance gives a two-line name and icon 2. A tribe
            // outside the four compared here keeps an empty name and icon 0.
            TribeType tribe = _characterStatsManager.GetCharacterLightData().Allegiance;
            string tribeName = string.Empty;
            int textureId = 0;
            if (tribe == TribeType.YOKAI_WIZARD) {
                tribeName = "Ootu Mystic\nWizard";
                textureId = 2;
            } else if (tribe == TribeType.OOTU_PIRATE) {
                tribeName = "Sea Dragon\nPirate";
                textureId = 3;
            } else if (tribe == TribeType.SAMURAI_NINJA) {
                tribeName = "Chim Foo\nNinja";
                textureId = 0;
            } else if (tribe == TribeType.VIKING_BOARDER) {
                tribeName = "Ice Raider\nViking";
                textureId = 1;
            }
            GameGlobals.LocalizationHandler.GetUIText(_level, out _level);
            // With GlobalLevel 12, the label shows the translated text, a space, then 12.
            _levelLabel.SetText(String.Format("{0} {1}", _level, _characterStatsManager.GetCharacterLightData().GlobalLevel));
            _playerNameLabel.SetText(_characterStatsManager.CharacterName);
            _tribeLabel.SetText(tribeName);
            _tribeLabel.Style.normal.background = tribeIcons[textureId];

            // These six resistance labels and the six attack labels below are the keys that
            // UpdateProperties loops over. Each effect's category decides which row its label is
            // placed in.
            _effectLabel.Add(ItemEffectType.LIFE_INCREASE, transform.FindChild("4_PaperDollSide/3_PD_Resistances/0_Health").GetComponent<UILabel>());

            _effectLabel.Add(ItemEffectType.PROTECTION_BLUNT, transform.FindChild("4_PaperDollSide/3_PD_Resistances/1_ResBlunt").GetComponent<UILabel>());
            _effectLabel.Add(ItemEffectType.PROTECTION_FIRE, transform.FindChild("4_PaperDollSide/3_PD_Resistances/2_ResFire").GetComponent<UILabel>());
            _effectLabel.Add(ItemEffectType.PROTECTION_POISON, transform.FindChild("4_PaperDollSide/3_PD_Resistances/3_ResPoison").GetComponent<UILabel>());
            _effectLabel.Add(ItemEffectType.PROTECTION_STUNIMMUNITY, transform.FindChild("4_PaperDollSide/3_PD_Resistances/6_ResAir").GetComponent<UILabel>());
            _effectLabel.Add(ItemEffectType.PROTECTION_STUNSNARE, transform.FindChild("4_PaperDollSide/3_PD_Resistances/5_ResIce").GetComponent<UILabel>());

            _effectLabel.Add(ItemEffectType.HEALINGEFFECT, transform.FindChild("4_PaperDollSide/4_PD_Attacks/0_Healing").GetComponent<UILabel>());
            _effectLabel.Add(ItemEffectType.DAMAGE_BLUNT, transform.FindChild("4_PaperDollSide/4_PD_Attacks/1_AttackBlunt").GetComponent<UILabel>());
            _effectLabel.Add(ItemEffectType.DAMAGE_FIRE, transform.FindChild("4_PaperDollSide/4_PD_Attacks/2_AttackFire").GetComponent<UILabel>());
            _effectLabel.Add(ItemEffectType.DAMAGE_POISON, transform.FindChild("4_PaperDollSide/4_PD_Attacks/3_AttackPoison").GetComponent<UILabel>());
            _effectLabel.Add(ItemEffectType.DAMAGE_STUN, transform.FindChild("4_PaperDollSide/4_PD_Attacks/6_AttackAir").GetComponent<UILabel>());
            _effectLabel.Add(ItemEffectType.SNAREEFFECT, transform.FindChild("4_PaperDollSide/4_PD_Attacks/5_AttackIce").GetComponent<UILabel>());
		    StartPaperDoll();
        }
    }
    /// <summary>
    /// Shows the render texture and binds the ten slots, fills them from the inspected equipment,
    /// then starts the asynchronous customization of the shared model.
    /// </summary>
    void StartPaperDoll()
    {
        _window = PaperDollWindow.GetComponent<UITexture>();
        _window.SetDisplay(true);
        _window.Texture = GameFlow.HUDWindow.PaperDollTexture;
        GameObject model3DObj = transform.FindChild("5_Model3d").gameObject;
        _model3D = model3DObj.GetComponent<UIContainer>();
        _uiWardRobes[GameGlobals.SubCategoryToSlotId[ItemSubCategory.HELMET]] = Head_EquipObj.GetComponent<UIWardRobe>();
        _uiWardRobes[GameGlobals.SubCategoryToSlotId[ItemSubCategory.PANTS]] = Legs_EquipObj.GetComponent<UIWardRobe>();
        _uiWardRobes[GameGlobals.SubCategoryToSlotId[ItemSubCategory.TORSO]] = Torso_EquipObj.GetComponent<UIWardRobe>();
        _uiWardRobes[GameGlobals.SubCategoryToSlotId[ItemSubCategory.FACE_TOP]] = UpperFace_EquipObj.GetComponent<UIWardRobe>();
        _uiWardRobes[GameGlobals.SubCategoryToSlotId[ItemSubCategory.FACE_BOTTOM]] = LowerFace_EquipObj.GetComponent<UIWardRobe>();
        _uiWardRobes[GameGlobals.SubCategoryToSlotId[ItemSubCategory.EAR]] = Ears_EquipObj.GetComponent<UIWardRobe>();
        _uiWardRobes[GameGlobals.SubCategoryToSlotId[ItemSubCategory.WRIST]] = Wrist_EquipObj.GetComponent<UIWardRobe>();
        _uiWardRobes[GameGlobals.SubCategoryToSlotId[ItemSubCategory.BACKPACK]] = Backpack_EquipObj.GetComponent<UIWardRobe>();
        _uiWardRobes[GameGlobals.SubCategoryToSlotId[ItemSubCategory.TAIL]] = Tail_EquipObj.GetComponent<UIWardRobe>();
        _uiWardRobes[GameGlobals.SubCategoryToSlotId[ItemSubCategory.SCALP]] = Scalp_EquipObj.GetComponent<UIWardRobe>();
        // Hides the button of every slot. A slot left null by the id mapping would throw here.
        foreach (UIWardRobe itemIt in _uiWardRobes)
        {
            itemIt.transform.GetComponent<UIButton>().SetDisplay(false);
        }
        // Only equipped items are filled, and a null value is skipped so its slot stays empty. The
        // slot comes from the item's own SubCategoryId, not from the dictionary key.
        foreach (KeyValuePair<ItemSubCategory, ItemDescription> slotIt in _characterStatsManager.GetCharacterLightData().Equipment.EquipedItems)
        {
            ItemDescription gameItem = slotIt.Value;
            if (gameItem == null)
                continue;
            _uiWardRobes[GameGlobals.SubCategoryToSlotId[gameItem.SubCategoryId]].SetGameItem(gameItem);
            _uiWardRobes[GameGlobals.SubCategoryToSlotId[gameItem.SubCategoryId]].SetObjectInSlot(gameItem.PrefabName);
        }

        // Both fields point at the same shared model, so QuitMenu's move and rotation act on one
        // object.
        _monkey = GameFlow.PaperDollMonkey;
        _paperMonkey = GameFlow.PaperDollMonkey;
		CustomAvatarController avatarController = _paperMonkey.GetComponent<CustomAvatarController>();
		avatarController.SetCustomizationWithCB(_characterStatsManager.GetCharacterLightData(), false, gameObject);
        // The rotation captured here is the one QuitMenu restores, so drag rotations do not carry
        // over to the next opening.
        _paperdollDefaultEulerAngles = _monkey.transform.rotation.eulerAngles;
        
    }

    /// <summary>
    /// Turns around Y only, scaled by frame time. Input 2 at speed 30 over a 0.02 s frame turns the
    /// model 1.2 degrees.
    /// </summary>
    public void MouseRotationX(float rotateAngle)
    {
        if (_monkey != null)
        {
            Vector3 currentAngle = _monkey.transform.rotation.eulerAngles;
            currentAngle.y += rotateAngle * _dragRotationSpeed * Time.deltaTime;
            _monkey.transform.rotation = Quaternion.Euler(currentAngle);
        }
        else
            GameFlow.LogError("PaperDoll monkey not found");
    }

     /// <summary>
     /// Keeps x and z, sets the model's height and the camera's field of view, hides the 3D
     /// container and resets the rotation. StartPaperDoll must have run first, or the model fields
     /// are null.
     /// </summary>
     public void QuitMenu(string menuName)
    {
        
        _paperMonkey.transform.position = new Vector3(_paperMonkey.transform.position.x,
                                                      _zoomOutY,
                                                      _paperMonkey.transform.position.z);
        _sceneCamera = GameFlow.PaperDollCam;
        _sceneCamera.fov = _zoomOutFOV;
        _model3D.SetDisplay(false);
        _monkey.transform.rotation = Quaternion.Euler(_paperdollDefaultEulerAngles); 
    }

    #endregion

    #region Callbacks
    /// <summary>
    /// Stat values are computed before the model and both panels become visible.
    /// </summary>
    private void OnCustomizationDone()
    {
        UpdateProperties();
        _model3D.SetDisplay(true);
        _window.SetDisplay(true);
        _uiResistances.SetDisplay(true);
        _uiAttacks.SetDisplay(true);

    }
    /// <summary>
    /// The inspected character must be present in RoomManager.Avatars under the user id found by
    /// name, because the bonuses come from that avatar's StatusEffectsManager.
    /// </summary>
    void UpdateProperties()
    {
		int userId= GameFlow.RoomManager.GetUserIDFromCharacterName(_characterStatsManager.CharacterName);
        AvatarController avatarController = GameFlow.RoomManager.Avatars[userId].GetComponent<AvatarController>();
        UIContainer defensePanel = transform.FindChild("4_PaperDollSide/3_PD_Resistances").GetComponent<UIContainer>();
        // Centres a 233-wide row in the panel. For a width of 333, the row starts at 50, and each
        // following label sits 47 further right.
        float resistancePanelX = (defensePanel.RenderWindow.WindowParams.width - 233f) / 2f;
        // Health and Healing take the first position of their rows, and each row cursor then moves
        // one 47 step on.
        _effectLabel[ItemEffectType.LIFE_INCREASE] .RenderWindow.WindowParams.x = resistancePanelX;
        resistancePanelX += 47f;
        float attackPanelX = (defensePanel.RenderWindow.WindowParams.width - 233f) / 2f;
        // The attack row's start is also derived from the resistances panel's width.
        _effectLabel[ItemEffectType.HEALINGEFFECT] .RenderWindow.WindowParams.x = attackPanelX;
        attackPanelX += 47f;

   
        // The window's own stats: the twelve effects it holds a label for.
        foreach (ItemEffectType effKey in _effectLabel.Keys)
        {
            // The value is computed from all ten wardrobe slots for this one effect.
            int totalValue = avatarController.StatusEffectsManager.GetInstantEquipmentBonus(_uiWardRobes, effKey);
            _effectLabel[effKey].SetText(totalValue.ToString());
            // An effect in neither category keeps its text updated but its position unchanged.
            if (StatusEffects.GetEffectInfos(effKey).ItemEffectCategory == ItemEffectCategory.RESISTANCE )
            {
                //defensif
                _effectLabel[effKey].RenderWindow.WindowParams.x = resistancePanelX;
                // Each resistance label takes the next 47 step, in the order the dictionary yields
                // its keys.
                resistancePanelX += 47f;
            }
            if (StatusEffects.GetEffectInfos(effKey).ItemEffectCategory == ItemEffectCategory.DMG)
            {
                //offensif
                _effectLabel[effKey].RenderWindow.WindowParams.x = attackPanelX;
                // Damage-category labels advance the attack row cursor the same way.
                attackPanelX += 47f;
            }
        }
    }
   
    /// <summary>
    /// Closes this window through HUDWindow rather than by hiding its own components.
    /// </summary>
    public void ProceedToNextMenu()
    {
        GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.InspectMenu);


    }
    /// <summary>
    /// Must be called before Start. Each call replaces the manager, which every later name and
    /// stats lookup uses.
    /// </summary>
    public void SetInspectPlayer(string characterName)
    {
        _characterStatsManager = new CharacterStatsManager(characterName);


    }
    #endregion

}
