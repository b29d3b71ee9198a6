/*
 * Drives the character equipment screen: it binds ten equipment slot widgets and twelve stat
 * labels, shows a rotatable, zoomable 3D model or a downloaded pet model, and keeps stat numbers
 * in step with what is equipped. Start wires up the widgets and ends in OpenPaperDoll, which asks
 * the avatar customization to run and leaves slot filling to OnCustomizationDone. Equip,
 * EquipOnDragObject, OnUnequip and hotbar updates all funnel into StatsInternUpdate, which feeds
 * UpdateStat and RepositionStats. Update runs the zoom blend and the stat colour and blink effects
 * each frame. OnQuitMenu restores the camera and model and sends the equipment only if something
 * changed.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIPaperDoll : TutorialElement
{
    /// <summary>
    /// Indices 0 to 5 are the resistance row and 6 to 11 the attack row, matching _uiButtonStats,
    /// _deblockedStats and _oldStats index for index.
    /// </summary>
    UILabel[] _uiStats = new UILabel[12];
    UIButton[] _uiButtonStats = new UIButton[12];
	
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
    public UIButton[] StatsButtons;

    /// <summary>
    /// Indexed by GameGlobals.SubCategoryToSlotId, so every mapped slot id must fall in 0 to 9;
    /// entries with no mapping stay null and are skipped by every loop below.
    /// </summary>
    UIWardRobe[] _uiWardRobes = new UIWardRobe[10];
	private UITexture	_window;
	private UIContainer _model3D;
	private UILabel _levelLabel;
	
	private UIContainer _uiResistances;
	private UILabel _monkeyLabel;
	private UILabel _monkeyBackground;
	
	private bool		_zoomedIn = false;
	private float 		_zoomInFOV = 20.0f;
	private float 		_zoomInY = 9999.24f;
	private float 		_zoomOutFOV = 33.0f;
	private float		_backGroundPosZ = -1;
	private float 		_zoomOutY = 9999.24f;
	private float 		_petZoomFOV = 17.0f;
	private float 		_petZoomY = 9999.7f;
	private float 		_petZoomZ = -2.5f;
	private float		_petBackGroundPosZ = -6;
	private float 		_petInitialRotation = 290;
	private float 		_zoomTime = 0.5f;
	/// <summary>
	/// Current blend between zoomed out (0) and zoomed in (1); Update steps it toward
	/// _aimedZoomRatio and clamps it to that range.
	/// </summary>
	private float		_zoomRatio;
	private float 		_aimedZoomRatio;
	
	private float		_dragRotationSpeed = 30;
	
	private bool		_initialized = false;
	private Camera		_sceneCamera;
	private GameObject	_paperPet = null;
	
	// To know if we need to change the customization when we quit the menu
	private bool     		_customizationInitialized = false;	
	/// <summary>
	/// Set by any successful equip or unequip and cleared only in OnQuitMenu, where it decides
	/// whether the equipment is sent and the in-world avatar re-customized.
	/// </summary>
	private bool     		_equipmentHasChanged = false;
	
	private InventoryManager  _inventory;
	private GameObject 		_monkey;
	private Vector3 		_paperdollDefaultEulerAngles;
	
	/// <summary>
	/// Time after which labels start fading to white; 0 means no fade is running.
	/// </summary>
	private float _timerColorStats = 0;
	private float _blinkBlingTimer = 0f;
	/// <summary>
	/// Blink step for the first queued stat: 0 shows the highlight, 1 waits then bounces, 2 waits
	/// then turns the label green and dequeues it.
	/// </summary>
	private int _stateBlinkBling = 0;
	/// <summary>
	/// Queue of stat indices that went up; only the head is animated, one after another.
	/// </summary>
	private List<int> _blinkBlingIndex = new List<int>();
	/// <summary>
	/// Stats whose flag is false are never shown, whatever their value.
	/// </summary>
	private bool[] _deblockedStats = new bool[12];
	private int[] _oldStats = new int[12];

    private A2m.Server.CharacterData _characterInfos = null;
	
	void Start()
	{
        // SetPlayer called before Start wins here; otherwise the local player's character is
        // shown.
        if (_characterInfos == null)
        {
            _characterInfos = GameGlobals.CharacterInfos.PlayerInfos.Character;
        }
		// Pairs with RemoveDelegateListener in OnDisable and OnApplicationQuit; Start runs once
		// per component, so this is the only subscription.
		AddDelegateListener();
				
		_inventory = GameFlow.InventoryManager;
		
		_window = PaperDollWindow.GetComponent<UITexture>();
        _window.SetDisplay(true);
        _window.Texture = GameFlow.HUDWindow.PaperDollTexture;
		
		GameObject model3dObject = GameObject.Find("5_Model3d");
		_model3D = model3dObject.GetComponent<UIContainer>();
		
		// Each pair stores the widget under the slot id of its subcategory and stamps that
		// subcategory on it, which OnUnequip later uses to map a widget back to its slot.
		_uiWardRobes[GameGlobals.SubCategoryToSlotId[A2m.Server.ItemSubCategory.Head]] = Head_EquipObj.GetComponent<UIWardRobe>();
        _uiWardRobes[GameGlobals.SubCategoryToSlotId[A2m.Server.ItemSubCategory.Head]].BodyPartType = A2m.Server.ItemSubCategory.Head;
		_uiWardRobes[GameGlobals.SubCategoryToSlotId[A2m.Server.ItemSubCategory.LowerBody]] = Legs_EquipObj.GetComponent<UIWardRobe>();
        _uiWardRobes[GameGlobals.SubCategoryToSlotId[A2m.Server.ItemSubCategory.LowerBody]].BodyPartType = A2m.Server.ItemSubCategory.LowerBody;
        _uiWardRobes[GameGlobals.SubCategoryToSlotId[A2m.Server.ItemSubCategory.UpperBody]] = Torso_EquipObj.GetComponent<UIWardRobe>();
        _uiWardRobes[GameGlobals.SubCategoryToSlotId[A2m.Server.ItemSubCategory.UpperBody]].BodyPartType = A2m.Server.ItemSubCategory.UpperBody;
        _uiWardRobes[GameGlobals.SubCategoryToSlotId[A2m.Server.ItemSubCategory.UpperFace]] = UpperFace_EquipObj.GetComponent<UIWardRobe>();
        _uiWardRobes[GameGlobals.SubCategoryToSlotId[A2m.Server.ItemSubCategory.UpperFace]].BodyPartType = A2m.Server.ItemSubCategory.UpperFace;
        _uiWardRobes[GameGlobals.SubCategoryToSlotId[A2m.Server.ItemSubCategory.LowerFace]] = LowerFace_EquipObj.GetComponent<UIWardRobe>();
        _uiWardRobes[GameGlobals.SubCategoryToSlotId[A2m.Server.ItemSubCategory.LowerFace]].BodyPartType = A2m.Server.ItemSubCategory.LowerFace;
        _uiWardRobes[GameGlobals.SubCategoryToSlotId[A2m.Server.ItemSubCategory.Ears]] = Ears_EquipObj.GetComponent<UIWardRobe>();
        _uiWardRobes[GameGlobals.SubCategoryToSlotId[A2m.Server.ItemSubCategory.Ears]].BodyPartType = A2m.Server.ItemSubCategory.Ears;
        _uiWardRobes[GameGlobals.SubCategoryToSlotId[A2m.Server.ItemSubCategory.Wrist]] = Wrist_EquipObj.GetComponent<UIWardRobe>();
        _uiWardRobes[GameGlobals.SubCategoryToSlotId[A2m.Server.ItemSubCategory.Wrist]].BodyPartType = A2m.Server.ItemSubCategory.Wrist;
        _uiWardRobes[GameGlobals.SubCategoryToSlotId[A2m.Server.ItemSubCategory.Backpack]] = Backpack_EquipObj.GetComponent<UIWardRobe>();
        _uiWardRobes[GameGlobals.SubCategoryToSlotId[A2m.Server.ItemSubCategory.Backpack]].BodyPartType = A2m.Server.ItemSubCategory.Backpack;
        _uiWardRobes[GameGlobals.SubCategoryToSlotId[A2m.Server.ItemSubCategory.Tail]] = Tail_EquipObj.GetComponent<UIWardRobe>();
        _uiWardRobes[GameGlobals.SubCategoryToSlotId[A2m.Server.ItemSubCategory.Tail]].BodyPartType = A2m.Server.ItemSubCategory.Tail;
		_uiWardRobes[GameGlobals.SubCategoryToSlotId[A2m.Server.ItemSubCategory.Scalp]] = Scalp_EquipObj.GetComponent<UIWardRobe>();
        _uiWardRobes[GameGlobals.SubCategoryToSlotId[A2m.Server.ItemSubCategory.Scalp]].BodyPartType = A2m.Server.ItemSubCategory.Scalp;

		_monkeyLabel = transform.parent.FindChild("MonkeyBackground").GetComponent<UILabel>();
		_monkeyBackground = transform.parent.FindChild("MonkeyLabel").GetComponent<UILabel>();
		
        // All slot buttons start hidden; OnUnequip hides a slot again when it is emptied.
        foreach(UIWardRobe wardRobe in _uiWardRobes)
        {
            if (wardRobe != null)
            { 
                Transform _wardRobeTransform = wardRobe.transform;
                UIButton elementButton = _wardRobeTransform.GetComponent<UIButton>();
                elementButton.SetDisplay(false);
            }
        }

		_uiResistances = transform.FindChild("3_PD_Resistances").GetComponent<UIContainer>();
		
		_uiStats[0] = transform.FindChild("3_PD_Resistances/0_Health").GetComponent<UILabel>();
        _uiStats[1] = transform.FindChild("3_PD_Resistances/1_ResBlunt").GetComponent<UILabel>();
        _uiStats[2] = transform.FindChild("3_PD_Resistances/2_ResFire").GetComponent<UILabel>();
        _uiStats[3] = transform.FindChild("3_PD_Resistances/3_ResEarth").GetComponent<UILabel>();
        _uiStats[4] = transform.FindChild("3_PD_Resistances/4_ResAir").GetComponent<UILabel>();
        _uiStats[5] = transform.FindChild("3_PD_Resistances/5_ResIce").GetComponent<UILabel>();
		
        _uiStats[6] = transform.FindChild("4_PD_Attacks/0_Healing").GetComponent<UILabel>();
        _uiStats[7] = transform.FindChild("4_PD_Attacks/1_AttackBlunt").GetComponent<UILabel>();
        _uiStats[8] = transform.FindChild("4_PD_Attacks/2_AttackFire").GetComponent<UILabel>();
        _uiStats[9] = transform.FindChild("4_PD_Attacks/3_AttackEarth").GetComponent<UILabel>();
        _uiStats[10] = transform.FindChild("4_PD_Attacks/4_AttackAir").GetComponent<UILabel>();
        _uiStats[11] = transform.FindChild("4_PD_Attacks/5_AttackIce").GetComponent<UILabel>();
		
		_uiButtonStats[0] = transform.FindChild("3_PD_Resistances/0_HealthButton").GetComponent<UIButton>();
        _uiButtonStats[1] = transform.FindChild("3_PD_Resistances/1_ResBluntButton").GetComponent<UIButton>();
        _uiButtonStats[2] = transform.FindChild("3_PD_Resistances/2_ResFireButton").GetComponent<UIButton>();
        _uiButtonStats[3] = transform.FindChild("3_PD_Resistances/3_ResEarthButton").GetComponent<UIButton>();
        _uiButtonStats[4] = transform.FindChild("3_PD_Resistances/4_ResAirButton").GetComponent<UIButton>();
        _uiButtonStats[5] = transform.FindChild("3_PD_Resistances/5_ResIceButton").GetComponent<UIButton>();
		
        _uiButtonStats[6] = transform.FindChild("4_PD_Attacks/0_HealingButton").GetComponent<UIButton>();
        _uiButtonStats[7] = transform.FindChild("4_PD_Attacks/1_AttackBluntButton").GetComponent<UIButton>();
        _uiButtonStats[8] = transform.FindChild("4_PD_Attacks/2_AttackFireButton").GetComponent<UIButton>();
        _uiButtonStats[9] = transform.FindChild("4_PD_Attacks/3_AttackEarthButton").GetComponent<UIButton>();
        _uiButtonStats[10] = transform.FindChild("4_PD_Attacks/4_AttackAirButton").GetComponent<UIButton>();
        _uiButtonStats[11] = transform.FindChild("4_PD_Attacks/5_AttackIceButton").GetComponent<UIButton>();

		// Read here, so the level label reflects the character at Start and is not refreshed
		// later.
		int level = _characterInfos.GlobalLevel;
		_levelLabel = transform.FindChild("2_LevelLbl").GetComponent<UILabel>();
		_levelLabel.SetText("Level " + level);
		_monkey = GameFlow.PaperDollMonkey;
		
		// Stat 0 not yet discovered triggers discovery of every stat index from 0 to 11 except 6.
		if (!_characterInfos.DiscoveredStats.Contains(0)) {
		  for (int i = 0; i < 12; i ++) {
		  	if (i != 6 ) {
		              GameGlobals.CharacterHandler.DiscoverStat(i);
		  	}
		  }
		}
		
		// Index 6, the label under 4_PD_Attacks/0_Healing, is the one stat kept hidden;
		// RepositionStats skips it in layout and display.
		for (int i = 0; i < 12; i ++) {
		  _deblockedStats[i] = (i == 6 ? false : true);
		}
		
		OpenPaperDoll();
	}
	
	/// <summary>
	/// Pet mode hides the body slot panel and both stat rows; passing false shows them again.
	/// </summary>
	public void SetPetMode(bool PetMode)
	{
		UIContainer model3D = transform.FindChild("0_PD_BodySlots").GetComponent<UIContainer>();
		model3D.SetDisplay(!PetMode);
		
    	UIContainer uiResistances = transform.FindChild("3_PD_Resistances").GetComponent<UIContainer>();
		uiResistances.SetDisplay(!PetMode);
		
	    UIContainer uiAttacks = transform.FindChild("4_PD_Attacks").GetComponent<UIContainer>();
		uiAttacks.SetDisplay(!PetMode);
	}
	
	/// <summary>
	/// Runs from Start and can be called again to reshow the screen; the customization request and
	/// camera reset happen only until OnCustomizationDone has set _customizationInitialized.
	/// </summary>
	public void OpenPaperDoll()
	{
		// Init the monkey
		if (!_customizationInitialized)
		{		
			CustomAvatarController customization = GameFlow.PaperDollMonkey.GetComponent<CustomAvatarController>();
			// This game object is passed as the callback target; slots are not filled here but in
			// OnCustomizationDone.
			customization.SetCustomizationWithCB(_characterInfos, false, this.gameObject);
			
			// Saved so OnQuitMenu can undo any drag rotation done with MouseRotationX.
			_paperdollDefaultEulerAngles = _monkey.transform.rotation.eulerAngles;
			DisplayPaperDollPet.GetInstance().DestoryPet();
			
			Vector3 pos = GameFlow.PaperDollCam.transform.position;
			pos.y = 9999.95f;
			GameFlow.PaperDollCam.transform.position = pos;
			// Inventory items must be set by OnCustomizationDone
		}
		
		// Initialization mode writes the numbers and stores them as the baseline without colour or
		// blink effects.
		StatsInternUpdate(true);
		
	  _model3D.SetDisplay(true);
	  _window.SetDisplay(true);
	  
	}
	
	/// <summary>
	/// With pet true any existing pet is removed first, and a new one is built only for a non-empty
	/// prefab name; with pet false only an existing pet is removed and the monkey restored.
	/// </summary>
	public void SetPetPaperDoll(bool pet, string prefabName)
	{
	  if(pet)
	  {
	      DisplayPaperDollPet.GetInstance().DestoryPet();
	      if(_paperPet != null)
	          Object.DestroyImmediate(_paperPet);
	      
	      if(!(string.IsNullOrEmpty(prefabName)))
	      {
	          // An empty holder object is created at once so the later download callback and
	          // PetBuilder have a target, and so OnPetLoaded can tell whether pet display was
	          // cancelled meanwhile.
	          _paperPet = new GameObject("PaperDollPet");
	          Vector3 v = _paperPet.transform.rotation.eulerAngles;
	          v.y = _petInitialRotation;
	          _paperPet.transform.rotation = Quaternion.Euler(v);
	          
	          GameFlow.PaperDollMonkey.GetComponentInChildren<Renderer>().enabled = false;
	          
	          if(_monkeyLabel != null)
	          {
	              _monkeyLabel.SetDisplay(true);
	              _monkeyBackground.SetDisplay(true);
	          }
	      
	          // The prefab name is passed both as bundle name and as callback data, which
	          // OnPetLoaded compares to reject callbacks for another download.
	          GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnPetLoaded, prefabName, prefabName, false);
	          
	          Vector3 pos = GameFlow.PaperDollCam.transform.position;
	          pos.y = 9999.95f;
	          GameFlow.PaperDollCam.transform.position = pos;      	     
	      }
	  }
	  else if(_paperPet != null)
	  {
	      Object.DestroyImmediate(_paperPet);
	      GameFlow.PaperDollMonkey.GetComponentInChildren<Renderer>().enabled = true;
	      
          if(_monkeyLabel != null)
          {
              _monkeyLabel.SetDisplay(false);
              _monkeyBackground.SetDisplay(false);
          }
          Vector3 pos = GameFlow.PaperDollCam.transform.position;
          pos.y = 9999.95f;
          GameFlow.PaperDollCam.transform.position = pos;      	          
	  }
	}
	
	/// <summary>
	/// Builds the pet only if the callback data matches the name and the holder still exists;
	/// otherwise, such as after SetPetPaperDoll(false) or OnQuitMenu destroyed it, it just hides
	/// the labels shown while loading.
	/// </summary>
	public void OnPetLoaded(string prefabName, object data)
	{
	    if(prefabName == (string)data && _paperPet != null)
	    {
	        GameObject go = (GameObject)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(prefabName);
	        new PetBuilder(_paperPet, go.GetComponent<PetInformation>(), PetReadyCB);
	    }
	    else
	    {
            if(_monkeyLabel != null)
            {
                _monkeyLabel.SetDisplay(false);
                _monkeyBackground.SetDisplay(false);
            }	        
	    }
	}
	
	/// <summary>
	/// The success flag is not read; the stand animation is looped and the pet is framed with the
	/// pet camera settings.
	/// </summary>
	public void PetReadyCB(bool success, Dictionary<PetAnimInfo.AnimType, List<PetAnimInfo>> dict)
	{
		if (_monkeyLabel != null)
        {
     		_monkeyLabel.SetDisplay(false);
       		_monkeyBackground.SetDisplay(false);
        }
		
		// Keeps the skinned pet mesh updating even when its bounds are judged off screen.
		_paperPet.GetComponentInChildren<SkinnedMeshRenderer>().updateWhenOffscreen = true;
		
		string standAnim = PetAnimInfo.AnimType.Stand.ToString();
		AnimationController controller = _paperPet.GetComponent<AnimationController>();
		controller.SetWrapMode(standAnim, WrapMode.Loop);
		controller.Play(standAnim);

        // The pet takes the monkey's x but fixed y and z, and the zoom state is zeroed so Update's
        // blend does not overwrite the pet field of view.
        _paperPet.transform.position = new Vector3(GameFlow.PaperDollMonkey.transform.position.x, _petZoomY, _petZoomZ);
        GameFlow.PaperDollCam.fov = _petZoomFOV;
        GameFlow.PaperdollCloner.PaperDollBackground.transform.position = new Vector3(GameFlow.PaperdollCloner.PaperDollBackground.transform.position.x,GameFlow.PaperdollCloner.PaperDollBackground.transform.position.y, _petBackGroundPosZ);
        
         _zoomedIn = false;
         _zoomRatio = 0.0f;
         _aimedZoomRatio = 0.0f;
	}
	
	/// <summary>
	/// Fills every bound slot by calling Equip with a null prefab name and no second flag, then
	/// computes stats with initialization true only on the first pass.
	/// </summary>
	private void OnCustomizationDone()
	{
	  // When we open the paperdoll for the first time, we go in this function
      // We then need to display the inventory items.
	  
	  foreach (UIWardRobe wardRobe in _uiWardRobes)
	  {
	      if (wardRobe != null)
	      { 
          	  wardRobe.Equip(null, false);
          }
      }
	  
	  StatsInternUpdate(!_customizationInitialized);
	  _customizationInitialized = true;  
	  
      _model3D.SetDisplay(true);
      // The monkey stays hidden if a pet was shown before customization finished.
      GameFlow.PaperDollMonkey.GetComponentInChildren<Renderer>().enabled = _paperPet == null;
      // Gates Equip: before this is set, every equip attempt plays the error sound.
      _customizationDone = true;
	}
	
	bool	_customizationDone = false;
	
	/// <summary>
	/// Until both the paper doll camera and monkey exist, only the model height is set once; after
	/// that the frame handles forced zoom out, the zoom blend and the stat effects.
	/// </summary>
	void Update()
	{
		if (_initialized == false)
		{
			if (GameFlow.PaperDollCam != null && GameFlow.PaperDollMonkey != null)
			{
				_sceneCamera = GameFlow.PaperDollCam;
				GameFlow.PaperDollMonkey.transform.position = new Vector3 (
				                GameFlow.PaperDollMonkey.transform.position.x,
				                _zoomOutY,
				                GameFlow.PaperDollMonkey.transform.position.z
			                 );
				_initialized = true;
			}	
			
		}
		else
		{
			// While no pet is shown and the inventory menu object exists, this forces the
			// zoomed-out state every frame, including resetting both ratios.
			if (_paperPet == null && GameFlow.HUDWindow.Inventory.Menu != null)
			{
				_zoomedIn = false;
				GameFlow.PaperDollMonkey.transform.position = new Vector3 (
				                GameFlow.PaperDollMonkey.transform.position.x,
				                _zoomOutY,
				                GameFlow.PaperDollMonkey.transform.position.z
			                 );
                GameFlow.PaperdollCloner.PaperDollBackground.transform.position = new Vector3(GameFlow.PaperdollCloner.PaperDollBackground.transform.position.x,GameFlow.PaperdollCloner.PaperDollBackground.transform.position.y, _backGroundPosZ);
				_sceneCamera.fov = _zoomOutFOV;	
				_zoomRatio = 0.0f;
				_aimedZoomRatio = 0.0f;
			}
		
			// FOV and height are blended linearly from the current ratio before stepping it; for
			// example a ratio of 0.5 gives 20 * 0.5 + 33 * 0.5 = 26.5 for the FOV, and with equal
			// in and out heights the model does not move vertically.
			if (_zoomRatio != _aimedZoomRatio)
			{
				float aimedFOV = (_zoomInFOV * _zoomRatio) + (_zoomOutFOV * (1.0f - _zoomRatio));
				float aimedY = (_zoomInY * _zoomRatio) + (_zoomOutY * (1.0f - _zoomRatio));
				_sceneCamera.fov = aimedFOV;
				GameFlow.PaperDollMonkey.transform.position = new Vector3 (
					                                                       GameFlow.PaperDollMonkey.transform.position.x,
				                                                           aimedY,
				                                                           GameFlow.PaperDollMonkey.transform.position.z);	
			
				// Each step is deltaTime / 0.5, so at 0.02 seconds per frame the ratio moves 0.04
				// per frame and a full zoom takes 25 frames.
				if (_zoomedIn)
					_zoomRatio += (Time.deltaTime / _zoomTime);
				else
					_zoomRatio -= (Time.deltaTime / _zoomTime);
				
				_zoomRatio = Mathf.Clamp(_zoomRatio, 0.0f, 1.0f);
			}
		}
		
		FadeStatToWhite();
		BlinkBlingStat();
	}
	
	/// <summary>
	/// Once the timer has passed, each frame raises every label colour channel by 0.02 up to 1; a
	/// red label (1, 0, 0) needs 50 frames to reach white, after which the timer is cleared.
	/// </summary>
	private void FadeStatToWhite()
	{
		if (_timerColorStats > 0 && _timerColorStats < Time.time)
		{
			bool allWhite = true;
			foreach (UILabel _stat in _uiStats)
			{
				float r = Mathf.Clamp01(_stat.Style.normal.textColor.r + 0.02f);
				float g = Mathf.Clamp01(_stat.Style.normal.textColor.g + 0.02f);
				float b = Mathf.Clamp01(_stat.Style.normal.textColor.b + 0.02f);
				
				if (g != 1 || r != 1 || b != 1) {
					allWhite = false;
				}
			    _stat.Style.normal.textColor = new Color(r, g, b, 1);
			    _stat.Style.hover.textColor = new Color(r, g, b, 1);
			}
			if (allWhite) _timerColorStats = 0;
		}
	}
	
	/// <summary>
	/// Animates only the head of the queue: highlight immediately, after 0.17 seconds from
	/// _blinkBlingTimer clear the highlight and bounce the label 10 pixels, after 0.25 seconds turn
	/// it green, dequeue it and restart the timer for the next one.
	/// </summary>
	private void BlinkBlingStat()
	{
		if (_blinkBlingIndex.Count != 0)
		{
			if (_stateBlinkBling == 0)
			{
				_uiButtonStats[_blinkBlingIndex[0]].Style.normal.background = _uiButtonStats[_blinkBlingIndex[0]].SelectionFX;
				_uiButtonStats[_blinkBlingIndex[0]].ChangeNormalBackground(_uiButtonStats[_blinkBlingIndex[0]].SelectionFX);
				_stateBlinkBling = 1;
			}
			else if (_stateBlinkBling == 1 && _blinkBlingTimer + 0.17f < Time.time)
			{
				_uiButtonStats[_blinkBlingIndex[0]].Style.normal.background = null;
				_uiButtonStats[_blinkBlingIndex[0]].ChangeNormalBackground(null);
				_uiStats[_blinkBlingIndex[0]].GetComponent<UIAnimation>().AnimationPixelBounce = true;
				_uiStats[_blinkBlingIndex[0]].GetComponent<UIAnimation>().Pixel = 10;
				_uiStats[_blinkBlingIndex[0]].GetComponent<UIAnimation>().PlayAnimation(true);
				_stateBlinkBling = 2;
			}
			else if (_stateBlinkBling == 2 && _blinkBlingTimer + 0.25f < Time.time)
			{
				_uiStats[_blinkBlingIndex[0]].Style.normal.textColor = Color.green;
				_uiStats[_blinkBlingIndex[0]].Style.hover.textColor = Color.green;
				_blinkBlingIndex.RemoveAt(0);
				// Starts a fresh two-second wait before FadeStatToWhite brings the green back to
				// white.
				_timerColorStats = Time.time + 2f;
				_blinkBlingTimer = Time.time;
				_stateBlinkBling = 0;
			}
		}
	}
	
	public UIWardRobe[] GetUIWardrobe()
	{
	  return _uiWardRobes;
	}
	
	/// <summary>
	/// Items whose subcategory has no slot mapping are ignored.
	/// </summary>
	public void HighlightSlot(A2m.Server.ItemDescription item)
	{
        if (GameGlobals.SubCategoryToSlotId.ContainsKey(item.SubCategoryId))
        {
            int slotId = GameGlobals.SubCategoryToSlotId[item.SubCategoryId];
            UIButton elementButton = _uiWardRobes[slotId].transform.GetComponent<UIButton>();
            elementButton.ButtonSelection(true);
        }
	}
	
	/// <summary>
	/// Returns null when the subcategory id has no slot mapping; otherwise whatever that slot's
	/// widget reports.
	/// </summary>
	public A2m.Server.ItemDescription GetEquipedSlotItem(int subCategoryId)
	{
		A2m.Server.ItemDescription item = null;
		
        if (GameGlobals.SubCategoryToSlotId.ContainsKey((A2m.Server.ItemSubCategory)subCategoryId))
		{
			item = _uiWardRobes[GameGlobals.SubCategoryToSlotId[(A2m.Server.ItemSubCategory)subCategoryId]].GetGameItem();
		}
		
		return item;
	}
	
	/// <summary>
	/// Only the exact strings "- Zoom" and "Zoom +" do anything.
	/// </summary>
	public void ItemClicked(string itemName)
	{
		switch (itemName)
		{
		case "- Zoom":
			ZoomIn(false);
			break;
		case "Zoom +":
			ZoomIn(true);
			break;
		}
	}
	
	/// <summary>
	/// Only changes the target; Update performs the blend, and repeated calls with the current
	/// state change nothing.
	/// </summary>
	public void ZoomIn(bool zoomIn)
	{
		if (zoomIn != _zoomedIn)
		{
			_zoomedIn = zoomIn;
			_aimedZoomRatio = _zoomedIn ? 1.0f : 0.0f;
		}
	}
	
	/// <summary>
	/// Rotates the pet when one exists, otherwise the monkey; the yaw change is angle * 30 *
	/// deltaTime, so an angle of 2 at 0.02 seconds per frame turns 1.2 degrees.
	/// </summary>
	public void MouseRotationX(float rotateAngle)
	{
		Transform objToRotate = null;
		
		if(_paperPet != null)
		{
			objToRotate = _paperPet.transform;
		}
		else if (GameFlow.PaperDollMonkey != null)
		{
			objToRotate = GameFlow.PaperDollMonkey.transform;
		}
		
		if (objToRotate != null)
		{
			Vector3 rotation = objToRotate.rotation.eulerAngles;
    	    rotation.y += rotateAngle * _dragRotationSpeed * Time.deltaTime;
    	    objToRotate.rotation = Quaternion.Euler(rotation);
		}
        else
        {
            GameFlow.LogError("PaperDoll monkey not found");
        }
	}
	
	
	/// <summary>
	/// Does nothing before Update has found the camera and monkey; otherwise it restores the
	/// background, height, FOV and rotation and removes any pet.
	/// </summary>
	public void OnQuitMenu()
	{
		if (_initialized)
		{
            GameFlow.PaperdollCloner.PaperDollBackground.transform.position = new Vector3(GameFlow.PaperdollCloner.PaperDollBackground.transform.position.x,GameFlow.PaperdollCloner.PaperDollBackground.transform.position.y, _backGroundPosZ);
			GameFlow.PaperDollMonkey.transform.position = new Vector3 (
			                                                           GameFlow.PaperDollMonkey.transform.position.x,
			                                                           _zoomOutY,
			                                                           GameFlow.PaperDollMonkey.transform.position.z);
			
			if (_sceneCamera != null)
				_sceneCamera.fov = _zoomOutFOV;
			
	        // The equipment is sent and the in-world avatar re-customized only when at least one
	        // equip or unequip succeeded since the last quit.
	        if (_equipmentHasChanged)
	        {
				_equipmentHasChanged = false;
				
				GameGlobals.InventoryHandlerInfo.SendEquipedItem(_characterInfos.Equipment);
				GameObject slaveController = GameFlow.SlaveController.GetVisual();
				CustomAvatarController customization = slaveController.GetComponent<CustomAvatarController>();
				customization.SetCustomization(_characterInfos, true);
			}

			_model3D.SetDisplay(false);
			_monkey.transform.rotation = Quaternion.Euler(_paperdollDefaultEulerAngles);
			
		    if(_paperPet != null)
		    {
		        Object.DestroyImmediate(_paperPet);
		        GameFlow.PaperDollMonkey.GetComponentInChildren<Renderer>().enabled = true;
		        if(_monkeyLabel != null)
		        {
		            _monkeyLabel.SetDisplay(false);
		            _monkeyBackground.SetDisplay(false);
		        }
		    }
		}
	}

	/// <summary>
	/// Allowed only after customization is done and for an inventory item of category Expandable
	/// whose level requirement is met; anything else plays the error sound.
	/// </summary>
	public void Equip(string prefabName)
	{
        A2m.Server.ItemDescription item = _inventory.GetItemInfoFromInventory(prefabName);

		bool itemCanBeEquiped = item != null && GameGlobals.CharacterInfos.HasLevelNeeded(item) && item.CategoryId == A2m.Server.ItemCategory.Expandable;


		// If the item is a fullface, it remove the upper mask
		if (_customizationDone && itemCanBeEquiped)
		{
			string newItemName = prefabName.ToLower();

			string headEquipedPrefabName =	
				_uiWardRobes[GameGlobals.SubCategoryToSlotId[A2m.Server.ItemSubCategory.Head]].GetEquipedItemPrefabName();

			if (headEquipedPrefabName != null)
				headEquipedPrefabName = headEquipedPrefabName.ToLower();

			// A head item whose prefab name contains "_fullface" clears the lower face, upper
			// face, ears and scalp slots first.
			if (item.SubCategoryId == A2m.Server.ItemSubCategory.Head && newItemName.Contains("_fullface"))
			{
				_uiWardRobes[GameGlobals.SubCategoryToSlotId[A2m.Server.ItemSubCategory.LowerFace]].Unequip(false);
				_uiWardRobes[GameGlobals.SubCategoryToSlotId[A2m.Server.ItemSubCategory.UpperFace]].Unequip(false);
				_uiWardRobes[GameGlobals.SubCategoryToSlotId[A2m.Server.ItemSubCategory.Ears]].Unequip(false);
				_uiWardRobes[GameGlobals.SubCategoryToSlotId[A2m.Server.ItemSubCategory.Scalp]].Unequip(false);
			}

			// Equipping a lower face, upper face or ears item removes a full-face head item,
			// keeping the two kinds mutually exclusive.
			if (item.SubCategoryId == A2m.Server.ItemSubCategory.LowerFace
			    || item.SubCategoryId == A2m.Server.ItemSubCategory.UpperFace
			    || item.SubCategoryId == A2m.Server.ItemSubCategory.Ears)
			{
				if (_uiWardRobes[GameGlobals.SubCategoryToSlotId[A2m.Server.ItemSubCategory.Head]].IsEquipped()
					&& headEquipedPrefabName.Contains("_fullface"))
				{
					_uiWardRobes[GameGlobals.SubCategoryToSlotId[A2m.Server.ItemSubCategory.Head]].Unequip(false);
				}
			}

		  	// The first slot widget that accepts the prefab takes it; the rest are not tried.
		  	foreach (UIWardRobe wardRobe in _uiWardRobes)
			{
	            if (wardRobe != null)
	            { 
	                if (wardRobe.Equip(prefabName, true) == true)
	                {
	                    _equipmentHasChanged = true;
	                    break;
	                }
	            }
			}
		  
		  // Because the flag is only cleared in OnQuitMenu, once any change has happened this runs
		  // on every later accepted Equip call, even if no slot took the item.
		  if (_equipmentHasChanged == true)
		  {
		  	StatsInternUpdate(false);

			TutorialContextChange("EquipedItem");
		  }

			GameFlow.HUDWindow.PlayUISound("OnSelect");
		}
		else
		{
			GameFlow.HUDWindow.PlayUISound("OnBuyError");
		}
	}
	
	/**
	 * The message received contains info taht must be truncated to get the message
	 * of the inventory object name
	 */
	public void EquipOnDragObject(string msg)
	{
		// Drops the last three characters, so a 10-character message gives its first 7 characters;
		// a message shorter than three characters makes Remove throw.
		string name = msg.Remove(msg.Length - 3, 3);
		
        A2m.Server.ItemDescription item = _inventory.GetItemInfoFromInventory(name);
		
		// Unknown or non-Expandable items are handed to the inventory with the original
		// untruncated message.
		if (item != null && item.CategoryId == A2m.Server.ItemCategory.Expandable)
		  Equip(name);
		else
		{
			// Send the message to the inventory
			UIInventory inventory = GameFlow.HUDWindow.Inventory.Menu.GetComponent<UIInventory>();
			if (inventory != null)
				inventory.UseInventoryItem(msg);
		}
	}

	/// <summary>
	/// Finds the equipped slot whose prefab name equals the message and clears it; stats are
	/// recomputed even when nothing matched.
	/// </summary>
	public void OnUnequip(string msg)
	{
	  int slotId = -1;
	  foreach (UIWardRobe wardRobe in _uiWardRobes)
	  {
	      if (wardRobe != null && wardRobe.IsEquipped() && wardRobe.GetEquipedItemPrefabName() == msg)
	      {
	          slotId = GameGlobals.SubCategoryToSlotId[wardRobe.BodyPartType];
	          break;
	      }
	  }
	  
	  if (slotId != -1 && _uiWardRobes[slotId] != null && _uiWardRobes[slotId].Unequip(true) == true)
	  {
	      UIButton elementButton = _uiWardRobes[slotId].transform.GetComponent<UIButton>();
	      elementButton.SetDisplay(false);
	      
		  _equipmentHasChanged = true;
		  GameFlow.HUDWindow.PlayUISound("OnSelect");
	  }

	  StatsInternUpdate(false);
	}

	/// <summary>
	/// Sums effects from what the slot widgets hold; plain stats take their total, while defense
	/// and attack base stats also count the highest hotkey boost item and are shown net of a base.
	/// </summary>
	private void StatsInternUpdate(bool initialization)
	{
		AvatarController _avatarController = GameFlow.Slave.GetComponent<AvatarController>();
		// PaperDollStats must have exactly 12 entries: UpdateStat writes into 12-element arrays
		// and RepositionStats reads indices 0 to 11.
		int[] stats = new int[PaperDollProperties.PaperDollStats.Length];

        List<A2m.Server.ItemDescription> items = _avatarController.StatusEffectsManager.GetEquipementFromWardRobe(_uiWardRobes);

		// The defense base is the HealAp total minus the elemental defence gain from the slots and
		// the buff boost; the attack base is the BaseAttack total.
		int healingBase = _avatarController.StatusEffectsManager.ComputeTotalEffectValue(A2m.Server.ItemEffectType.HealAp, null, items) 
            - _avatarController.StatusEffectsManager.ComputeElementalDefenceGain(_uiWardRobes) - _avatarController.StatusEffectsManager.ComputeElementalDefenceBuffBoost();

        int attackBase = _avatarController.StatusEffectsManager.ComputeTotalEffectValue(A2m.Server.ItemEffectType.BaseAttack, null, items);

		for (int i = 0 ; i < PaperDollProperties.PaperDollStats.Length ; i++)
		{
			EffectDefines.EffectInfos infos = StatusEffects.GetEffectInfos(PaperDollProperties.PaperDollStats[i]);
			
            if (infos.ItemEffectCategory != A2m.Server.ItemEffectCategory.DefenseBase && infos.ItemEffectCategory != A2m.Server.ItemEffectCategory.AttackBase)
            {
				stats[i] = _avatarController.StatusEffectsManager.ComputeTotalEffectValue(PaperDollProperties.PaperDollStats[i], null, items);
			}
			else
			{
				int curStatValueFromItems = _avatarController.StatusEffectsManager.ComputeTotalEffectValue(PaperDollProperties.PaperDollStats[i], _avatarController.StatusEffectsManager.GetHotkeyAbilityHighestBoostItem(PaperDollProperties.PaperDollStats[i]), items);
                int statBase = infos.ItemEffectCategory == A2m.Server.ItemEffectCategory.DefenseBase ? healingBase : attackBase;

                if (PaperDollProperties.PaperDollStats[i] == A2m.Server.ItemEffectType.HealAp || PaperDollProperties.PaperDollStats[i] == A2m.Server.ItemEffectType.BaseAttack)
                {
                    stats[i] = curStatValueFromItems;
                }
                else
                {
				    // Other base-category stats show only the part above the base, floored at 0;
				    // for example a total of 12 over a base of 8 shows 4, and 5 over 8 shows 0.
				    stats[i] = (curStatValueFromItems > statBase) ? Mathf.Max(0, curStatValueFromItems - statBase) : 0;
                }
			}
		}
		
		UpdateStat(stats, initialization);
	}

	/// <summary>
	/// Clearing the queue first drops any blinks still pending from the previous update.
	/// </summary>
	private void UpdateStat(int[] stats, bool initialization)
	{
		RepositionStats(stats);
		_blinkBlingIndex.Clear();
		
		for (int i = 0; i < stats.Length; i++)
		{
			string text = stats[i].ToString();
			_uiStats[i].SetText(text);
			// Increases queue a blink, decreases turn red, unchanged values turn white, and any of
			// these arms the two-second fade back to white.
			if (!initialization)
			{
				if (_oldStats[i] < stats[i] && !initialization)
				{
					_blinkBlingIndex.Add(i);
					_stateBlinkBling = 0;
					_blinkBlingTimer = Time.time;
				}
				else if (_oldStats[i] > stats[i])
				{
					_uiStats[i].Style.normal.textColor = Color.red;
					_uiStats[i].Style.hover.textColor = Color.red;
				}
				else if (_oldStats[i] == stats[i])
				{
					_uiStats[i].Style.normal.textColor = Color.white;
					_uiStats[i].Style.hover.textColor = Color.white;
				}
				_timerColorStats = Time.time + 2f;
			}

			// Always stored, so the next update compares against these values even after an
			// initialization pass.
			_oldStats[i] = stats[i];
		}		
	}
	
	/// <summary>
	/// Only unlocked, non-zero stats are laid out, each row centred on the resistance panel width;
	/// four visible stats span 4 * 45 + 3 * 2 = 186, so the first starts 93 left of centre and each
	/// button sits 3 to the right of its label.
	/// </summary>
	private void RepositionStats(int[] stats)
	{	
		List<int> stats1To6 = new List<int>();
		List<int> stats7To12 = new List<int>();
	
		for (int i = 0; i < 6; i++)
		{
			if (_deblockedStats[i] && stats[i] != 0)
			{
				stats1To6.Add(i);
			}
		}
		
		for (int i = 6; i < 12; i++)
		{
			if (_deblockedStats[i] && stats[i] != 0)
			{
				stats7To12.Add(i);
			}
		}
		float buttonSizeX = 45;
		float spaceX = 2;
		
		float newResistanceX = _uiResistances.RenderWindow.WindowParams.width / 2 - (stats1To6.Count * buttonSizeX + (stats1To6.Count - 1) * spaceX) / 2;
		foreach (int s in stats1To6)
		{
			_uiStats[s].RenderWindow.WindowParams.x = newResistanceX;
			_uiButtonStats[s].RenderWindow.WindowParams.x = newResistanceX + 3;
			newResistanceX += buttonSizeX + spaceX;
		}
		
		// The attack row is centred on the resistance panel's width too, so both rows share the
		// same centre line.
		float newStatX = _uiResistances.RenderWindow.WindowParams.width / 2 - (stats7To12.Count * buttonSizeX + (stats7To12.Count - 1) * spaceX) / 2;
		foreach (int s in stats7To12)
		{
			_uiStats[s].RenderWindow.WindowParams.x = newStatX;
			_uiButtonStats[s].RenderWindow.WindowParams.x = newStatX + 3;
			newStatX += buttonSizeX + spaceX;
		}
		
		// Hidden labels keep their last x position; only visibility changes.
		for (int i = 0; i < _uiStats.Length; i++)
		{
			_uiStats[i].SetDisplay(_deblockedStats[i] && stats[i] != 0);
			_uiButtonStats[i].SetDisplay(_deblockedStats[i] && stats[i] != 0);
		}
	}
	
	public void ResetHightlights()
	{
	  foreach (UIWardRobe wardRobe in _uiWardRobes)
	  {
	      if (wardRobe != null)
	      {
	          UIButton elementButton = wardRobe.transform.GetComponent<UIButton>();
	          elementButton.ButtonSelection(false);
	      }
	  }
	}
	
	
	
	/// <summary>
	/// Always returns an empty string.
	/// </summary>
	public string GetStatusEffectsText()
	{
		string text = string.Empty;
		return text;
	}
	
	/// <summary>
	/// Replaces the character shown; before Start this also skips the default to the local player.
	/// </summary>
	public void SetPlayer(A2m.Server.CharacterData playerInfos)
	{
		_characterInfos = playerInfos;
	}
	
	/// <summary>
	/// Any hotbar change recomputes stats, since hotkey boost items affect the defense and attack
	/// base values.
	/// </summary>
	private void OnHotbarUpdate(A2m.Server.HotbarController hotbar) {
	    StatsInternUpdate(false);
	}
	
	void OnDisable() {
	    RemoveDelegateListener();
	}
	
	void OnApplicationQuit() {
	    RemoveDelegateListener();
	}
	
	void AddDelegateListener() {
	    GameGlobals.HotbarHandler.OnHotbarUpdate += OnHotbarUpdate;
	}
	
	void RemoveDelegateListener() {
	    GameGlobals.HotbarHandler.OnHotbarUpdate -= OnHotbarUpdate;
	}
	
}
