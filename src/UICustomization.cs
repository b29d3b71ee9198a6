/*
 * Runs the avatar creation screen. It spawns a customizable monkey avatar from a prefab and keeps
 * the player's picks as six indices in _indexArrow: gender, head, skin, fur, hair style and hair
 * color. It copies those picks into a CharacterLightData that ShowNameSelection later passes to
 * the parent. Handlers such as SetFace, SetFur, SetGender and RandomizeCustomization write the
 * indices and call UpdateAvatarAppearance, which turns them into colors and values on that data,
 * refreshes the grids and buttons, and sets a dirty flag that Update consumes by pushing the data
 * to the avatar's CustomAvatarController. Init must run before any of this because it fetches
 * child components, builds the sound table and fills the color grids; a flag lets Start and
 * StartCustomization both call it.
 */
using System.Collections.Generic;
using A2m.Server;
using UnityEngine;

public class UICustomization : MonoBehaviour
{
	/// <summary>
	/// Slot positions in _indexArrow. The methods below read the array with the literal numbers 0
	/// to 5 rather than these names.
	/// </summary>
	public const int INDEX_GENDER = 0;
	public const int INDEX_HEAD = 1;
	public const int INDEX_SKIN = 2;
	public const int INDEX_FUR = 3;
	public const int INDEX_HAIR_STYLE = 4;
	public const int INDEX_HAIR_COLOR = 5;
	private const int DEFAULT_SELECTION = 0;
	private const int DEFAULT_MALE_FUR_COLOR = 5;
	private const int DEFAULT_FEMALE_FUR_COLOR = 7;
	private const int DEFAULT_MALE_HAIR_COLOR = 5;
	private const int DEFAULT_FEMALE_HAIR_COLOR = 7;
	public const int MALE = 0;
	public const int FEMALE = 1;
	
	/// <summary>
	/// Default selections, with row 0 for male and row 1 for female. ResetAvatar copies a row into
	/// _indexArrow in slot order. Each value indexes an inspector-filled option array, so it must
	/// stay below that array's length.
	/// </summary>
	private static readonly int[][] DEFAULT_CUSTOMIZATIONS = new int[][]
	{
		new int[]{ 0, 1, 1, 1, 1, DEFAULT_MALE_HAIR_COLOR },
		new int[]{ 1, 3,7,7, 0, 0}
		
	};


    /// <summary>
    /// Prefab cloned by InstantiateAvatar. It needs a CustomAvatarController and an animation
    /// component, because both are used on the clone.
    /// </summary>
    public GameObject VisualMonkey;
	public Texture2D FlashColor;

    /// <summary>
    /// Each clip is registered on the avatar under a fixed state name in AddAnimations. A clip left
    /// unset is skipped there, so playing that state name would find nothing.
    /// </summary>
    public AnimationClip MonkeyNormalAnim ;

    public AnimationClip MonkeyLookAnim ;

    public AnimationClip GenderFemaleINAnim ;

    public AnimationClip GenderFemaleLOOPAnim ;

    public AnimationClip GenderFemaleOUTAnim ;

    public AnimationClip GenderMaleOUTAnim ;

    public AnimationClip FaceINAnim ;

    public AnimationClip FaceLOOPAnim ;


    public AnimationClip FaceOUTAnim ;

    public AnimationClip SkinLOOPAnim ;

    public AnimationClip HairStyleINAnim ;

    public AnimationClip HairStyleLOOPAnim ;

    public AnimationClip HairStyleOUTAnim ;

    public AnimationClip HairColorINAnim ;

    public AnimationClip HairColorLOOPAnim ;

    public AnimationClip HairColorOUTAnim ;

    public GameObject GenderChangeFX ;

    /// <summary>
    /// Each sound prefab is cloned once in Init under a string key. The clone's SoundScript is what
    /// PlayAnimSound and the description methods activate and deactivate.
    /// </summary>
    public GameObject FaceINSound ;

    public GameObject FaceLOOPSound ;

    public GameObject FaceOUTSound ;

    public GameObject GenderINSound ;

    public GameObject GenderLOOPSound ;
    public GameObject GenderMaleOutSound ;
    public GameObject GenderFemaleOutSound ;

    public GameObject HairStyleINSound ;

    public GameObject HairStyleLOOPSound ;

    public GameObject HairStyleOUTSound ;

    public GameObject HairColorINSound ;

    public GameObject HairColorLOOPSound ;

    public GameObject HairColorOUTSound ;

    public GameObject SkinLoopSound ;

    /// <summary>
    /// These are registered under the keys Shadow, Wild, Outlaw and Bone plus "DescriptionSound".
    /// TribeHover and SetTribe build a key from the tribe name, and any key not in the table is
    /// ignored.
    /// </summary>
    public GameObject NinjaDescriptionSound ;

    public GameObject VikingDescriptionSound ;

    public GameObject WizardDescriptionSound ;

    public GameObject PirateDescriptionSound ;

    public Texture2D[] Title;

    /// <summary>
    /// InitTribeInfo maps these by their tribe field. If two entries share a tribe, the later one
    /// replaces the earlier.
    /// </summary>
    public TribeInfo[] TribeInfo;
	
	/// <summary>
	/// Each popup container holds a UISelectionGrid that Init finds among its children. Init hides
	/// every container at start.
	/// </summary>
	public UIContainer faceSelectionContainer;
	public UIButton faceSelectionButton;
	public GUIContent[] maleFaceSelectionOptions;
	public GUIContent[] femaleFaceSelectionOptions;
	
	public UIContainer hairSelectionContainer;	
	public UIButton hairSelectionButton;
	public UIContainer furSelectionContainer;	
	public UIButton furSelectionButton;
	public UIContainer hairColorSelectionContainer;
	public UIButton hairColorSelectionButton;
	
	
	public GUIContent[] maleHairSelectionOptions;
	public GUIContent[] femaleHairSelectionOptions;
	public UIButton maleGenderButton;
	public UIButton femaleGenderButton;
	
	public UIButton randomButton;

	/// <summary>
	/// Position, rotation (Euler degrees) and scale given to the freshly cloned avatar.
	/// </summary>
	public Vector3 defaultAvatarPosition;
	public Vector3 defaultAvatarRotation;
	public Vector3 defaultAvatarScale;

	/// <summary>
	/// Each entry supplies a grid texture, a furColor and a hairColor. UpdateAvatarAppearance reads
	/// slots 2, 3 and 5 of _indexArrow out of this one array.
	/// </summary>
	public CustomizationColorInfo[] furColorOptions;
	/// <summary>
	/// Only the textures are used, as the thumbnails of the hair color grid.
	/// </summary>
	public CustomizationColorInfo[] hairColorOptions;

	/// <summary>
	/// GUIContent arrays built from the option textures in InitFurColorInfo and assigned as grid
	/// content.
	/// </summary>
	private GUIContent[] furGridOptions;
	private GUIContent[] hairColorGridOptions;
	
	private UISelectionGrid faceSelectionGrid;
	private UISelectionGrid hairSelectionGrid;
	private UISelectionGrid furSelectionGrid;
	private UISelectionGrid hairColorSelectionGrid;

	/// <summary>
	/// Open flags written only by SetCustomizationPopupState. The *Clicked methods use them to
	/// choose between opening and closing.
	/// </summary>
	private bool faceSelectionOpen;
	private bool hairSelectionOpen;
	private bool furSelectionOpen;
	private bool hairColorSelectionOpen;

	private GameObject backgrounds;
	
	public float AvatarSizeMultiplier = 2.0f;
	/// <summary>
	/// Current selection per slot, in the order of the INDEX_ constants. Every handler edits this
	/// array before refreshing the avatar.
	/// </summary>
	public int[] _indexArrow = new int[6];
	
	private CustomizationGUI _customizationGUI;
	private GameObject _fx;
	
	//containers
	private UILabel _blackBackground;
	private UILabel _information;
	private UIContainer _confirmationContainer;
	
	private UIContainer _exitGameConfirmationContainer;
	private UIButton _exitGameYesButton;
	private UIButton _exitGameNoButton;
	
	
	private UIButton _backButton;
	private UILabel _flashingLabel;
	
	private CharacterLightData _charac;
	private CustomAvatarController _customizationController;

	/// <summary>
	/// Key of the sound currently playing through PlayAnimSound; string.Empty means none.
	/// </summary>
	private string _lastSound = string.Empty;
	/// <summary>
	/// Animation state that Update starts once Time.time passes _animTime; string.Empty means
	/// nothing is pending.
	/// </summary>
	private string _nextAnim = string.Empty;
	private string _nextSound = string.Empty;
	/// <summary>
	/// Starts as a localization key. Init overwrites it with the localized text through the out
	/// parameter.
	/// </summary>
	private string _quitAvatarCreation = "QUITAVATARCREATION";
	
	/// <summary>
	/// All timers hold absolute Time.time values, not durations.
	/// </summary>
	private float _animTime = 0f;
	/// <summary>
	/// When non-zero, Update reapplies the customization once Time.time passes this value, then
	/// clears it.
	/// </summary>
	private float _customizationLaps = 0f;
	private float _flashTime = 0f;
	private float _soundTime = 0f;
	private bool _fxStopped = true;
	private bool _init = false;
	
	/// <summary>
	/// Set by UpdateAvatarAppearance. Several changes within one frame are therefore applied to the
	/// avatar only once, in the next Update.
	/// </summary>
	private bool customizationDirty = false;
	
	/// <summary>
	/// Sound instances keyed by tag. Animation tags match the state names used in AddAnimations, so
	/// Update can pass an animation name straight to PlayAnimSound.
	/// </summary>
	private Dictionary<string, SoundScript> _animSounds = new Dictionary<string, SoundScript>();
	
	
	
	private Dictionary<TribeType, TribeInfo> tribeInfoMapping = new Dictionary<TribeType, TribeInfo>();
	
	public TribeType tribeSelection;
	
	/// <summary>
	/// Which selection popup is open. None means all are closed and every button is shown.
	/// </summary>
	private enum CustomPopupOpenState
	{
		None,
		Face,
		Hair,
		HairColor,
		Fur,
	}
	
	/// <summary>
	/// Gives every camera named cameraName depth -1 and every other camera depth -2. Higher depth
	/// renders later, so the named camera draws over the rest. Several cameras with the same name
	/// would all get -1.
	/// </summary>
	private void setMainCamera(string cameraName)
	{
		Camera[] cameras = (Camera[])UnityEngine.Object.FindObjectsOfType(typeof(Camera));
		foreach(Camera cam in cameras)
		{
			if(cam.name == cameraName)
			{
				cam.depth = -1;
			}
			else
			{
				cam.depth = -2;
			}
		}
	}
	
	/// <summary>
	/// Runs once. Repeating it would add the same keys to _animSounds again, and Dictionary.Add
	/// throws on a duplicate key.
	/// </summary>
	private void Init()
	{
		if(_init)
		{
			return;
		}
		
		_customizationGUI = transform.parent.GetComponent<CustomizationGUI>();
		GameGlobals.LocalizationHandler.GetUIText(_quitAvatarCreation,out _quitAvatarCreation);
		
		setMainCamera("Camera_CRS");
		
		// The child paths must exist. A missing child makes GetComponent run on a null Transform.
		_backButton = transform.FindChild("BackButton").GetComponent<UIButton>();
		_confirmationContainer = transform.FindChild("ConfirmationContainer").GetComponent<UIContainer>();
		_blackBackground = transform.FindChild("ConfirmationContainer/BlackBackground").GetComponent<UILabel>();
		_information = transform.FindChild("ConfirmationContainer/Information").GetComponent<UILabel>();

		_exitGameConfirmationContainer = transform.FindChild("ExitGameConfirmation").GetComponent<UIContainer>();
		_exitGameYesButton = transform.FindChild("ExitGameConfirmation/Yes").GetComponent<UIButton>();
		_exitGameNoButton = transform.FindChild("ExitGameConfirmation/No").GetComponent<UIButton>();
		// Hidden at start. CheckAndHandleQuitPrompt reads this display state to decide whether
		// Escape opens or closes the prompt.
		_exitGameConfirmationContainer.SetDisplay(false);

		
		_information.SetText(_quitAvatarCreation);
		_blackBackground.SetAlpha(0.66f);
		
		// Clears every slot. InstantiateAvatar later overwrites them with defaults through
		// ResetAvatar.
		for (int i = 0; i < _indexArrow.Length; ++i)
		{
			_indexArrow[i] = 0;	
		}
		AddSound(FaceINSound, "faceIn");
		AddSound(FaceLOOPSound, "faceLoop");
		AddSound(FaceOUTSound, "faceOut");
		
		AddSound(GenderINSound, "genderIn");
		AddSound(GenderLOOPSound, "genderLoop");
		AddSound(GenderFemaleOutSound, "genderFemaleOut");
		AddSound(GenderMaleOutSound, "genderMaleOut");
		
		AddSound(HairStyleINSound, "hairStyleIn");
		AddSound(HairStyleLOOPSound, "hairStyleLoop");
		AddSound(HairStyleOUTSound, "hairStyleOut");


		AddSound(HairColorINSound, "hairColorIn");
		AddSound(HairColorLOOPSound, "hairColorLoop");
		AddSound(HairColorOUTSound, "hairColorOut");

			
		AddSound(SkinLoopSound, "skinLoop");
		
		AddSound(NinjaDescriptionSound, "ShadowDescriptionSound");
		AddSound(VikingDescriptionSound, "WildDescriptionSound");
		AddSound(PirateDescriptionSound, "OutlawDescriptionSound");
		AddSound(WizardDescriptionSound, "BoneDescriptionSound");

		InitTribeInfo();

		faceSelectionContainer.SetDisplay(false);
		faceSelectionGrid = faceSelectionContainer.gameObject.GetComponentInChildren<UISelectionGrid>();

		hairSelectionContainer.SetDisplay(false);
		hairSelectionGrid = hairSelectionContainer.gameObject.GetComponentInChildren<UISelectionGrid>();

		furSelectionContainer.SetDisplay(false);
		furSelectionGrid = furSelectionContainer.gameObject.GetComponentInChildren<UISelectionGrid>();

		hairColorSelectionContainer.SetDisplay(false);
		hairColorSelectionGrid = hairColorSelectionContainer.gameObject.GetComponentInChildren<UISelectionGrid>();

		// Must follow the grid lookups above, because it assigns content to furSelectionGrid and
		// hairColorSelectionGrid.
		InitFurColorInfo();

		_init = true;
	}

	private void InitTribeInfo()
	{
		for(int i = 0; i < TribeInfo.Length; ++i)
		{
			TribeInfo info = TribeInfo[i];
			tribeInfoMapping[info.tribe] = info;
			if(info.box != null)
			{
				info.box.SetDisplay(false);
			}
		}
	}

	/// <summary>
	/// Wraps each option texture in a GUIContent and hands the arrays to the fur and hair color
	/// grids. Grid positions then line up with the option arrays.
	/// </summary>
	private void InitFurColorInfo()
	{
		furGridOptions = new GUIContent[furColorOptions.Length];
		hairColorGridOptions = new GUIContent[furColorOptions.Length];
		

		for (int i = 0; i < furColorOptions.Length; i++)
		{
			furGridOptions[i] = new GUIContent(furColorOptions[i].texture);
		}

		for (int i = 0; i < hairColorOptions.Length; i++)
		{
			hairColorGridOptions[i] = new GUIContent(hairColorOptions[i].texture);
		}
		furSelectionGrid.Content = furGridOptions;
		hairColorSelectionGrid.Content = hairColorGridOptions;
	}

    /// <summary>
    /// Clones the prefab and parents the clone under this screen, so the sound object moves and is
    /// destroyed with it. Add throws if soundName is already a key.
    /// </summary>
    private void AddSound(GameObject gameObject, string soundName)
    {
        GameObject createdObject = (GameObject)Object.Instantiate(gameObject);
        createdObject.transform.parent = transform;
        _animSounds.Add(soundName, createdObject.GetComponent<SoundScript>());
    }
	
	/// <summary>
	/// Keeps at most one tagged sound playing. A known tag stops the previous one and starts the
	/// new one; for example, "faceIn" then "faceLoop" leaves only faceLoop active. An unknown tag,
	/// including string.Empty, just stops the current sound.
	/// </summary>
	public void PlayAnimSound(string soundTag)
	{
		if(_animSounds.ContainsKey(soundTag))
		{
			if(_lastSound != string.Empty)
			{
				_animSounds[_lastSound].Deactivate();
			}

			_animSounds[soundTag].Activate();
			_lastSound = soundTag;
		}
		else if(_lastSound != string.Empty)
		{
			_animSounds[_lastSound].Deactivate();
			_lastSound = string.Empty;
		}
	}

	/// <summary>
	/// Starts the sound without touching _lastSound, so a description can overlap the current
	/// animation sound.
	/// </summary>
	public void PlayDescriptionSound(string soundTag)
	{
		if(!_animSounds.ContainsKey(soundTag))
		{
			return;
		}

 		_animSounds[soundTag].Activate();
	}

	public void StopDescriptionSound(string soundTag)
	{
		if(!_animSounds.ContainsKey(soundTag))
		{
			return;
		}

 		_animSounds[soundTag].Deactivate();
	}
	
	/// <summary>
	/// Schedules soundTag to start timeWaiting seconds from now. Update fires it through the
	/// one-argument overload. Unknown tags, including string.Empty, leave any existing schedule
	/// unchanged.
	/// </summary>
	public void PlayAnimSound(string soundTag, float timeWaiting)
	{
		if(_animSounds.ContainsKey(soundTag))
		{
			_nextSound = soundTag;
			_soundTime = timeWaiting + Time.time;
		}
	}
	
	/// <summary>
	/// Initializes the screen, then logs an analytics event carrying SSO values and the login host.
	/// </summary>
	void Start()
	{
		Init();
		Omniture.LogOmniture("MQStats.avatarCreationStart", new object[]
			                     {
				                     GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.PARTNERID], // kc_partner
				                     GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.PLAYERID], // kc_samp_id
				                     GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.SERVERTYPE], // kc_server_platform
				                     GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.DOMESTICLANGUAGE], // kc_language
				                     Configuration.LoginHost // domain of the game's server
			                     })
			       ;
	}
	
	/// <summary>
	/// Builds a new avatar for the parent's NewCharacter name and shows the screen. The back button
	/// is hidden when customization is forced.
	/// </summary>
	private void StartCustomization(bool forceCustomization)
	{	
		Init();
		_backButton.SetDisplay(!forceCustomization);
		_customizationGUI = transform.parent.GetComponent<CustomizationGUI>();

		// InstantiateAvatar resets the selections and fills _charac, so _charac holds male
		// defaults before the name selection below receives it.
		_customizationGUI.Avatar = InstantiateAvatar(_customizationGUI.NewCharacter.Name);
		_customizationController = _customizationGUI.Avatar.GetComponent<CustomAvatarController>();

		// Stops any leftover sound before DisplayCustomization starts the look loop.
		PlayAnimSound(string.Empty);
		DisplayCustomization();
		
		
		// Removes any effect object from an earlier session and clears a pending delayed sound, so
		// nothing from the previous run plays on the new avatar.
		Object.DestroyImmediate(_fx);
		_fx = null;
		_fxStopped = true;
		_nextSound = string.Empty;

		ShowNameSelection();
	}
	
	/// <summary>
	/// Shows this container and loops "lookLoop" on the avatar. "lookLoop" is not a sound key, so
	/// the PlayAnimSound call stops whatever sound is playing. Clearing _nextAnim cancels a queued
	/// animation.
	/// </summary>
	private void DisplayCustomization()
	{
		UIContainer container = GetComponent<UIContainer>();
		container.SetDisplay(true);
		
		_customizationGUI.Avatar.animation.Play("lookLoop");
		this.PlayAnimSound("lookLoop");
		_animTime = 0.0f;
		_nextAnim = string.Empty;		
	}
	
	/// <summary>
	/// Plays the select sound, destroys the avatar, then asks an ancestor to return to the
	/// selection window. Missing receivers are tolerated.
	/// </summary>
	private void HideCreationAvatar()
	{
		SendMessageUpwards("PlaySound", "OnSelect", SendMessageOptions.DontRequireReceiver);
		DestroyCustomizationAvatar();
		SendMessageUpwards("ReturnToSelectionWindow", null, SendMessageOptions.DontRequireReceiver);
	}
	
	/// <summary>
	/// Unity's Destroy takes effect at the end of the current frame, not immediately.
	/// </summary>
	public void DestroyCustomizationAvatar()
	{
		Destroy(_customizationGUI.Avatar);
	}
	
	/// <summary>
	/// Only opens the confirmation. The answer arrives through ConfirmationAccepted.
	/// </summary>
	private void BackButtonClick()
	{
		_confirmationContainer.SetDisplay(true);
		SendMessageUpwards("PlaySound", "OnOpenWindow", SendMessageOptions.DontRequireReceiver);
	}
	
	/// <summary>
	/// bool.Parse accepts "true" or "false" in any letter case and throws FormatException on
	/// anything else. Both answers hide the confirmation; only true tears down the avatar.
	/// </summary>
	private void ConfirmationAccepted(string answer)
	{
		bool response = bool.Parse(answer);
		if(response)
		{
			_confirmationContainer.SetDisplay(false);
			HideCreationAvatar();
		}
		else
		{
			_confirmationContainer.SetDisplay(false);
			SendMessageUpwards("PlaySound", "OnSelect", SendMessageOptions.DontRequireReceiver);
		}
	}
	
	/// <summary>
	/// _charac must be assigned before ResetAvatar, because UpdateAvatarAppearance writes the
	/// selections into it.
	/// </summary>
	private GameObject InstantiateAvatar(string avatarName)
	{
        CharacterLightData light = new CharacterLightData();
        light.Name = avatarName;
		_charac = light;
		
		ResetAvatar(true);
		
		// Clones the prefab at the default pose and names the clone after the character.
		GameObject monkey = (GameObject)Object.Instantiate(this.VisualMonkey, defaultAvatarPosition, Quaternion.Euler(defaultAvatarRotation));
		monkey.name = light.Name;

		// The clone first gets the character data directly. The final UpdateAvatarAppearance also
		// sets the dirty flag, so Update applies it again on the next frame.
		monkey.GetComponent<CustomAvatarController>().SetCustomization(light, true);
		monkey.transform.localScale = defaultAvatarScale;
		
		//Add Skeletal animations
		AddAnimations(monkey);
		
		// Hands the new avatar to an ancestor; no error if nothing handles SetAvatar.
		SendMessageUpwards("SetAvatar", monkey, SendMessageOptions.DontRequireReceiver);
		UpdateAvatarAppearance();
		return monkey;

	}
	
	/// <summary>
	/// Registers the clip under animName and sets that state's wrap mode. A null clip is skipped,
	/// so no state of that name exists.
	/// </summary>
	private void AddAnimClip(GameObject visual, AnimationClip animationClip, string animName, WrapMode wrapMode)
	{
		if (animationClip != null)
		{
			visual.animation.AddClip(animationClip, animName);
            visual.animation[animName].wrapMode = wrapMode;
		}
	}
	
	/// <summary>
	/// Loop states stay on their clip, while Once states stop at their end. Update queues "normal"
	/// after any non-normal state.
	/// </summary>
	private void AddAnimations(GameObject monkey)
    {
		AddAnimClip(monkey, MonkeyNormalAnim, "normal", WrapMode.Loop);
		AddAnimClip(monkey, SkinLOOPAnim, "skinLoop", WrapMode.Loop);
		AddAnimClip(monkey, MonkeyLookAnim, "lookLoop", WrapMode.Loop);
		AddAnimClip(monkey, GenderFemaleINAnim, "genderIn", WrapMode.Once);
		AddAnimClip(monkey, GenderFemaleLOOPAnim, "genderLoop", WrapMode.Loop);
		AddAnimClip(monkey, GenderFemaleOUTAnim, "genderFemaleOut", WrapMode.Once);
		AddAnimClip(monkey, GenderMaleOUTAnim, "genderMaleOut", WrapMode.Once);
		AddAnimClip(monkey, FaceINAnim, "faceIn", WrapMode.Once);
		AddAnimClip(monkey, FaceLOOPAnim, "faceLoop", WrapMode.Loop);
		AddAnimClip(monkey, FaceOUTAnim, "faceOut", WrapMode.Once);
		AddAnimClip(monkey, HairStyleINAnim, "hairStyleIn", WrapMode.Once);
		AddAnimClip(monkey, HairStyleLOOPAnim, "hairStyleLoop", WrapMode.Loop);
		AddAnimClip(monkey, HairStyleOUTAnim, "hairStyleOut", WrapMode.Once);
		AddAnimClip(monkey, HairColorINAnim, "hairColorIn", WrapMode.Once);
		AddAnimClip(monkey, HairColorLOOPAnim, "hairColorLoop", WrapMode.Loop);
		AddAnimClip(monkey, HairColorOUTAnim, "hairColorOut", WrapMode.Once);
		// With BasedOnRenderers, Unity stops animating the avatar while its renderers are off
		// screen.
		monkey.animation.cullingType = AnimationCullingType.BasedOnRenderers;
	}
	// Customization functions
	private bool AvatarIsMale()
	{
		return _indexArrow[0] == 0;
	}

	// Randomize all the values in the _indexArrow list.
	public void RandomizeCustomization()
	{
		SendMessageUpwards("PlaySound", "OnCreate", SendMessageOptions.DontRequireReceiver);
		bool avatarIsMale = AvatarIsMale();

		_indexArrow[0] = avatarIsMale ? 0 : 1;
		_indexArrow[1] = avatarIsMale ? Random.Range(0, maleFaceSelectionOptions.Length -1) : Random.Range(0, femaleFaceSelectionOptions.Length-1);
		
		
		_indexArrow[4] = avatarIsMale ? Random.Range(0, maleHairSelectionOptions.Length   -1) : Random.Range(0, femaleHairSelectionOptions.Length-1);
		
		
		int skinTone = Random.Range(0, furColorOptions.Length -1);
		
		
		_indexArrow[5] = Random.Range(0, furColorOptions.Length -1);
		_indexArrow[2] = skinTone;
		_indexArrow[3] = skinTone;
		UpdateAvatarAppearance();
	}

	/// <summary>
	/// Random.Range(2, 7) yields 2 to 6, and the clamp turns 2 into 3. Value 3 is therefore twice
	/// as likely as 4, 5 or 6 before the cast to TribeType.
	/// </summary>
	private static TribeType GetRandomTribe()
	{
		int index = Mathf.Clamp(Random.Range(2, 7), 3, 6);
		return (TribeType)index;
	}
	
	/// <summary>
	/// Exactly "male" selects male, and any other string selects female. Slot 0 is written before
	/// the name generator call because that call reads it. ResetAvatar then replaces every
	/// selection, including the tribe, with that gender's defaults.
	/// </summary>
	public void SetGender(string gender)
	{
		SendMessageUpwards("PlaySound", "OnSelect", SendMessageOptions.DontRequireReceiver);
		bool isMale = (gender == "male");
		_indexArrow[0] = isMale ? 0 : 1;
		Debug.Log("Setting gender to: " + gender);
		transform.parent.GetComponent<CustomizationGUI>().nameGenerationGameObject.GetComponent<UINameGenerator>().Randomize(_indexArrow[0]);
		ResetAvatar(isMale);
	}
	
	/// <summary>
	/// Closes every popup first. SetCustomizationPopupState(None) shows all buttons, so the
	/// SetDisplay calls must come after it to take effect.
	/// </summary>
	public void ToggleLeftHandButtons(bool enabled)
	{
		SetCustomizationPopupState(CustomPopupOpenState.None);
		faceSelectionButton.SetDisplay(enabled);
		furSelectionButton.SetDisplay(enabled);
	}
	
	public void ToggleRightHandButtons(bool enabled)
	{
		SetCustomizationPopupState(CustomPopupOpenState.None);
		hairSelectionButton.SetDisplay(enabled);
		hairColorSelectionButton.SetDisplay(enabled);
		randomButton.SetDisplay(enabled);
	}

	/// <summary>
	/// Enum.Parse matches case-sensitively and throws ArgumentException on a name that is not a
	/// TribeType. The chosen tribe's description sound is stopped, so hover narration ends on
	/// click.
	/// </summary>
	public void SetTribe(string strTribe)
	{
		SendMessageUpwards("PlaySound", "OnSelect", SendMessageOptions.DontRequireReceiver);
		tribeSelection = (TribeType)System.Enum.Parse(typeof(TribeType), strTribe);
		Debug.Log("Setting tribe to " + tribeSelection);
		SelectTribeButton(tribeSelection);
		UpdateTribeBackground(tribeSelection);
		StopDescriptionSound(tribeSelection + "DescriptionSound");
	}
	
	/// <summary>
	/// Marks only the button of the given tribe as selected, and hides every tribe's description
	/// box.
	/// </summary>
	private void SelectTribeButton(TribeType tribe)
	{
		foreach(KeyValuePair<TribeType, TribeInfo> entry in tribeInfoMapping)
		{
			bool selected = entry.Key == tribe;

			entry.Value.button.ButtonSelection(selected);

			UIBaseComponent box = (AvatarIsMale()) ? entry.Value.box : entry.Value.box;
			if(box != null)
			{
				box.SetDisplay(false);
			}
		}
	}
	
	/// <summary>
	/// The hovered button's InfosOnHover must name a tribe present in TribeInfo, or the dictionary
	/// lookup throws KeyNotFoundException. On hover the box gets the gender's texture and the
	/// description sound starts; on leave the sound stops. The box is shown or hidden to match
	/// HoverOn.
	/// </summary>
	public void TribeHover(UIButton.MessageHoverChangedData data)
	{
		TribeType type = (TribeType)System.Enum.Parse(typeof(TribeType), data.InfosOnHover);
		TribeInfo info = tribeInfoMapping[type];

		UIBaseComponent box = info.box;
		
		if(box == null)
		{
			return;
		}

		if(data.HoverOn)
		{
			
			box.Style.normal.background = (AvatarIsMale()) ? info.maleTexture : info.femaleTexture;
			PlayDescriptionSound(type + "DescriptionSound");
		}
		else
		{
			StopDescriptionSound(type + "DescriptionSound");
		}
		
		box.SetDisplay(data.HoverOn);
	}

	/// <summary>
	/// Moves the AllBackgrounds object under the avatar-creation scene to a local y set per tribe,
	/// keeping x and z. For example, Outlaw gives y = 49.1824. Any tribe not listed, including the
	/// default, gets -149.1824. A missing object makes back null.
	/// </summary>
	private void UpdateTribeBackground(TribeType tribe)
	{
		Debug.Log("Setting tribe background " + tribe);
		GameObject back = GameObject.Find(_customizationGUI._sceneAvatarCreation.gameObject.name + "/AllBackgrounds");
		Vector3 old = back.transform.localPosition;
		float y = 0;
		switch(tribe)
		{
		case TribeType.BoneCrusher:
			y = -49.1824f;
			break;
		case TribeType.Outlaw:
			y = 49.1824f;
			break;
		case TribeType.Shadow:
			y = 149.1824f;
			break;
		case TribeType.Wild:
			y = 249.1824f;
			break;
		default:
			y = -149.1824f;
			break;
		}
		Vector3 newPosition = new Vector3(old.x, y, old.z);
		Debug.Log("new position is " + newPosition);
		back.transform.localPosition = newPosition;
	}
	
	public void CloseAllCustomizationWindows()
	{
		SendMessageUpwards("PlaySound", "OnSelect", SendMessageOptions.DontRequireReceiver);
		SetCustomizationPopupState(CustomPopupOpenState.None);
	}

	/// <summary>
	/// The open flag decides the direction, so one button both opens and closes its popup. The
	/// other three *Clicked methods follow the same pattern.
	/// </summary>
	public void FaceSelectionClicked()
	{
		if(!faceSelectionOpen)
		{
			OpenFaceSelection();
		}
		else
		{
			CloseFaceSelection();
		}
	}
	
	public void OpenFaceSelection()
	{
		SendMessageUpwards("PlaySound", "OnSelect", SendMessageOptions.DontRequireReceiver);
		SetCustomizationPopupState(CustomPopupOpenState.Face);
	}
	
	public void CloseFaceSelection()
	{
		SendMessageUpwards("PlaySound", "OnSelect", SendMessageOptions.DontRequireReceiver);
		SetCustomizationPopupState(CustomPopupOpenState.None);
	}
	
	/// <summary>
	/// Refreshes the avatar before closing the popup, so the face button already shows the new
	/// image when it reappears.
	/// </summary>
	public void SetFace(int index)
	{
		Debug.Log("Set face called " + index);
		_indexArrow[1] = index;
		UpdateAvatarAppearance();
		CloseFaceSelection();
	}

	public void HairSelectionClicked()
	{
		if(!hairSelectionOpen)
		{
			OpenHairSelection();
		}
		else
		{
			CloseHairSelection();
		}
	}
	
	public void OpenHairSelection()
	{
		SendMessageUpwards("PlaySound", "OnSelect", SendMessageOptions.DontRequireReceiver);
		SetCustomizationPopupState(CustomPopupOpenState.Hair);
	}
	
	public void CloseHairSelection()
	{
		SendMessageUpwards("PlaySound", "OnSelect", SendMessageOptions.DontRequireReceiver);
		SetCustomizationPopupState(CustomPopupOpenState.None);
	}
	
	public void SetHair(int index)
	{
		Debug.Log("Set hair called " + index);
		_indexArrow[4] = index;
		UpdateAvatarAppearance();
		CloseHairSelection();
	}

	public void FurSelectionClicked()
	{
		if(!furSelectionOpen)
		{
			OpenFurSelection();
		}
		else
		{
			CloseFurSelection();
		}
	}
	
	public void OpenFurSelection()
	{
		SendMessageUpwards("PlaySound", "OnSelect", SendMessageOptions.DontRequireReceiver);
		SetCustomizationPopupState(CustomPopupOpenState.Fur);
	}
	
	public void CloseFurSelection()
	{
		SendMessageUpwards("PlaySound", "OnSelect", SendMessageOptions.DontRequireReceiver);
		SetCustomizationPopupState(CustomPopupOpenState.None);
	}
	
	/// <summary>
	/// One pick sets both slots. UpdateAvatarAppearance takes the fur color from slot 3 and the
	/// head skin color from slot 2, both read from furColorOptions.
	/// </summary>
	public void SetFur(int index)
	{
		Debug.Log("Set fur/skin color called " + index);
		// Sets skin and fur to be the same
		_indexArrow[3] = index;
		_indexArrow[2] = index;
		UpdateAvatarAppearance();
		CloseFurSelection();
	}
	public void HairColorSelectionClicked()
	{
		if(!hairColorSelectionOpen)
		{
			OpenHairColorSelection();
		}
		else
		{
			CloseHairColorSelection();
		}
	}
	
	public void OpenHairColorSelection()
	{
		SendMessageUpwards("PlaySound", "OnSelect", SendMessageOptions.DontRequireReceiver);
		SetCustomizationPopupState(CustomPopupOpenState.HairColor);
	}
	public void CloseHairColorSelection()
	{
		SendMessageUpwards("PlaySound", "OnSelect", SendMessageOptions.DontRequireReceiver);
		SetCustomizationPopupState(CustomPopupOpenState.None);
	}
	
	public void SetHairColor(int index)
	{
		Debug.Log("Set hair color called " + index);
		_indexArrow[5] = index;
		UpdateAvatarAppearance();
		CloseFurSelection();
	}
	
	/// <summary>
	/// Sets all four popups from one state, with buttons paired as Face/Fur and Hair/HairColor. For
	/// example, state Face opens only the face grid, keeps the face and fur buttons visible, and
	/// hides the hair, hair color and random buttons. State None closes every grid and shows every
	/// button.
	/// </summary>
	private void SetCustomizationPopupState(CustomPopupOpenState state)
	{
		hairSelectionOpen = SetButtonGridState(state,
			CustomPopupOpenState.Hair,
			CustomPopupOpenState.HairColor,
			hairSelectionButton,
			hairSelectionContainer);
		
		faceSelectionOpen = SetButtonGridState(state,
			CustomPopupOpenState.Face,
			CustomPopupOpenState.Fur,
			faceSelectionButton,
			faceSelectionContainer);
		
		furSelectionOpen = SetButtonGridState(state,
			CustomPopupOpenState.Fur,
			CustomPopupOpenState.Face,
			furSelectionButton,
			furSelectionContainer);
		
		hairColorSelectionOpen = SetButtonGridState(state,
			CustomPopupOpenState.HairColor,
			CustomPopupOpenState.Hair,
			hairColorSelectionButton,
			hairColorSelectionContainer);
		
		randomButton.InteractionBlocked = !(state == CustomPopupOpenState.None);
		randomButton.TriggerTooltip = !randomButton.InteractionBlocked;
		randomButton.SetDisplay(randomButton.TriggerTooltip);
		
		// Tells the parent GUI whether any popup is open.
		CustomizationGUI.ToggleActiveContainerDepth(this, state != CustomPopupOpenState.None);

		// Syllable button tooltips in the name generator stay on only while no popup is open.
		_customizationGUI.nameGenerationGameObject.GetComponent<UINameGenerator>().SetSyllableButtonsToggleTooltip(state == CustomPopupOpenState.None);
	}
	
	/// <summary>
	/// A button is visible when no popup is open, when its own popup is open, or when its partner's
	/// (showIf) popup is open. A hidden button is also blocked and shows no tooltip. Its container
	/// opens only for onIf, and that result is returned as the open flag.
	/// </summary>
	private bool SetButtonGridState(CustomPopupOpenState currentState, CustomPopupOpenState onIf, CustomPopupOpenState showIf,  UIButton button, UIContainer container)
	{
		bool visible = currentState == CustomPopupOpenState.None || currentState == onIf || currentState == showIf;
		bool open = currentState == onIf;
		
		button.InteractionBlocked = !visible;
		button.TriggerTooltip = visible;
		button.SetDisplay(visible);
		
		container.SetDisplay(open);
		container.GetComponentInChildren<UISelectionGrid>().CheckComponentEnabled();
		
		return open;
	}

	/// <summary>
	/// Copies the default row for the gender into every slot and points each grid at the copied
	/// index. It then resets the tribe to TribeType's default value through SetTribe, which also
	/// plays the select sound and moves the background. It needs Init's grids and a non-null
	/// _charac.
	/// </summary>
	private void ResetAvatar(bool isMale)
	{
		int[] defaults = DEFAULT_CUSTOMIZATIONS[isMale ? 0 : 1];
		_indexArrow[0] = defaults[0];
		_indexArrow[1] = defaults[1];
		_indexArrow[2] = defaults[2];
		_indexArrow[3] = defaults[3];
		_indexArrow[4] = defaults[4];
		_indexArrow[5] = defaults[5];
		
		// The hair grid may still hold the other gender's list here. UpdateAvatarAppearance swaps
		// the list and sets the index again.
		hairSelectionGrid.SetIndex(_indexArrow[4]);
		hairColorSelectionGrid.SetIndex(_indexArrow[5]);
		faceSelectionGrid.SetIndex(_indexArrow[1]);
		furSelectionGrid.SetIndex(_indexArrow[3]);
		SetTribe(default(TribeType).ToString());
		UpdateAvatarAppearance();
	}

	/// <summary>
	/// Copies the current slots into _charac and refreshes the grids and buttons. Every index used
	/// must be inside its array, or an IndexOutOfRangeException follows. For the male defaults
	/// {0,1,1,1,1,5}, it sets hair style 1, fur from entry 1's furColor, head skin and head color
	/// from entry 1's hairColor, hair color from entry 5's furColor, and head 1.
	/// </summary>
	private void UpdateAvatarAppearance () 
	{

		bool maleSelected = AvatarIsMale();

		_charac.Gender = maleSelected ? 0 : 1;
		
		_charac.Customization.addValue(CustomDataProperties.ATTRIB_HAIR, _indexArrow[4]);
		
		
		// Swaps in the gender's hair list before setting the index, so the index is looked up in
		// the list it belongs to. The button then copies that entry's image.
		hairSelectionGrid.Content = AvatarIsMale() ? maleHairSelectionOptions : femaleHairSelectionOptions;
		hairSelectionGrid.SetIndex(_indexArrow[4]);
		hairSelectionButton.Content.image = (Texture2D)hairSelectionGrid.Content[hairSelectionGrid.Index].image;
		
		
		//fur / skin / hair color
		
		int furColorIndex = _indexArrow[3];
		Color furColor = furColorOptions[furColorIndex].furColor;
		CharacterCustomData.Color furColorColored = new CharacterCustomData.Color(furColor.r, furColor.g, furColor.b);
		
		_charac.Customization.addColor(CustomDataProperties.ATTRIB_FUR, furColorColored);
		_charac.Customization.addValue(CustomDataProperties.ATTRIB_FUR, 0);
		
		//update current fur color in grid
		furSelectionGrid.SetIndex(furColorIndex);
		furSelectionButton.ChangeNormalBackground((Texture2D)furSelectionGrid.Content[furColorIndex].image);

		// Slot 2 is read with hairColor from furColorOptions. The result is stored as both the
		// ATTRIB_HEAD_SKIN color and the ATTRIB_HEAD color.
		int hairColorIndex = _indexArrow[2];
		Color hairColor = furColorOptions[hairColorIndex].hairColor;
		CharacterCustomData.Color hairColorColored = new CharacterCustomData.Color(hairColor.r, hairColor.g, hairColor.b);
		
		_charac.Customization.addColor(CustomDataProperties.ATTRIB_HEAD_SKIN, hairColorColored);
		_charac.Customization.addValue(CustomDataProperties.ATTRIB_HEAD_SKIN, 0);
		
		// Slot 5 picks a furColor from furColorOptions and stores it as the ATTRIB_HAIR color. The
		// same index selects the hair color grid cell and button image.
		int eyeColorIndex = _indexArrow[5];
		Color eyeColor = furColorOptions[eyeColorIndex].furColor;
		CharacterCustomData.Color eyeColorColored = new CharacterCustomData.Color(eyeColor.r, eyeColor.g, eyeColor.b);
		
		_charac.Customization.addColor(CustomDataProperties.ATTRIB_HAIR, eyeColorColored);
		
		hairColorSelectionGrid.SetIndex(eyeColorIndex);
		hairColorSelectionButton.ChangeNormalBackground((Texture2D)hairColorSelectionGrid.Content[eyeColorIndex].image);
		
		_charac.Customization.addValue(CustomDataProperties.ATTRIB_HEAD, _indexArrow[1]);
		_charac.Customization.addColor(CustomDataProperties.ATTRIB_HEAD, hairColorColored);
		
		// As with hair, the face list follows gender before its index is set.
		faceSelectionGrid.Content = AvatarIsMale() ? maleFaceSelectionOptions : femaleFaceSelectionOptions;
		faceSelectionGrid.SetIndex(_indexArrow[1]);
		faceSelectionButton.Content.image = (Texture2D)faceSelectionGrid.Content[faceSelectionGrid.Index].image;

		// Update gender buttons
		maleGenderButton.ButtonSelection(maleSelected);
		femaleGenderButton.ButtonSelection(!maleSelected);
		// Defers applying _charac to the avatar until the next Update.
		customizationDirty = true;
	}

	/// <summary>
	/// Sets the head slot and refreshes like SetFace, but without logging or closing a popup.
	/// </summary>
	public void UpdateHeadCustomization( int headStyle )
	{
		_indexArrow[1] = headStyle;
		UpdateAvatarAppearance();
	}
	
	/// <summary>
	/// Wraps the slot into range: a value at or above the length becomes 0, and a negative value
	/// becomes the last index. The three labels then show the previous, current and next images,
	/// wrapping at both ends. With 4 colors and a slot of 4, the slot becomes 0 and the labels show
	/// 3, 0 and 1. label needs at least three entries.
	/// </summary>
	private void UpdateUI(int index, Texture2D[] Colors, ref UILabel[] label)
	{

		if (_indexArrow[index] >= Colors.Length)
		{
			_indexArrow[index] = 0;
		}
		else if (_indexArrow[index] < 0)
		{
			_indexArrow[index] = Colors.Length - 1;
		}
		
		int index1 = _indexArrow[index] - 1;
		if (index1 < 0)
		{
			index1 = Colors.Length - 1;
		}
		
		label[0].Content.image = Colors[index1];
		label[1].Content.image = Colors[_indexArrow[index]];

		
		int index2 = _indexArrow[index] + 1;
		if (index2 >= Colors.Length)
		{
			index2 = 0;
		}
		
		label[2].Content.image = Colors[index2];
	}
	
	/// <summary>
	/// Same wrapping and three-label layout as the Texture2D overload, using each MonkeyColor's
	/// TextureColor.
	/// </summary>
	private void UpdateUI(int index, MonkeyColor[] Colors, ref UILabel[] label)
	{
		
		if (_indexArrow[index] >= Colors.Length)
		{
			_indexArrow[index] = 0;
		}
		else if (_indexArrow[index] < 0)
		{
			_indexArrow[index] = Colors.Length - 1;
		}
		
		int index1 = _indexArrow[index] - 1;
		if (index1 < 0)
		{
			index1 = Colors.Length - 1;
		}
		
		label[0].Content.image = Colors[index1].TextureColor;
		label[1].Content.image = Colors[_indexArrow[index]].TextureColor;

		
		int index2 = _indexArrow[index] + 1;
		if (index2 >= Colors.Length)
		{
			index2 = 0;
		}
		
		label[2].Content.image = Colors[index2].TextureColor;
	}
	
	void Update() 
	{
		// Clears a flashing label's background 0.1 seconds after _flashTime.
		if(_flashingLabel != null && _flashTime + 0.1f < Time.time)
		{
			_flashingLabel.Style.normal.background = null;
			_flashingLabel = null;
		}

		// Starts the pending state and its matching sound. A state other than "normal" is followed
		// by a queued "normal". Any running effect is then stopped once: emitters stop spawning
		// and mesh renderer objects are deactivated.
		if(_nextAnim != string.Empty && _animTime < Time.time)
		{
			_customizationGUI.Avatar.animation.Play(_nextAnim);
			this.PlayAnimSound(_nextAnim);
			if(_nextAnim != "normal")
			{
				_customizationGUI.Avatar.animation.PlayQueued("normal");
				this.PlayAnimSound(string.Empty, _customizationGUI.Avatar.animation[_nextAnim].length);
			}

			_nextAnim = string.Empty;
			
			if(!_fxStopped && _fx != null)
			{
				foreach(ParticleEmitter emitter in _fx.GetComponentsInChildren<ParticleEmitter>())
				{
					emitter.emit = false;
				}
				foreach(MeshRenderer renderer in _fx.GetComponentsInChildren<MeshRenderer>())
				{
					renderer.gameObject.active = false;
				}
				
				_fxStopped = true;
				
			}	
		}
		
		// Applies _charac to the avatar when it is dirty or when the _customizationLaps deadline
		// has passed, then clears both triggers.
		if(customizationDirty || (_customizationLaps != 0 && _customizationLaps < Time.time))
		{
			_customizationController.SetCustomization(_charac, false);
			_customizationLaps = 0;
			customizationDirty = false;
		}
		
		// Fires a sound scheduled by the two-argument PlayAnimSound once its time has passed.
		if(_nextSound != string.Empty && _soundTime < Time.time)
		{
			PlayAnimSound(_nextSound);
			_nextSound = string.Empty;
			_soundTime = 0;
		}
		
		CheckAndHandleQuitPrompt();
	}

	/// <summary>
	/// Only in standalone builds, Escape toggles the exit prompt. The first press opens it. A press
	/// while it is open passes string.Empty to OnQuitGameButtonPressed, which closes the prompt
	/// rather than quitting.
	/// </summary>
	private void CheckAndHandleQuitPrompt ()
	{
		if (Configuration.IsStandalone && Input.GetKeyDown(KeyCode.Escape))
		{
			if (_exitGameConfirmationContainer.GetDisplay())
			{
				OnQuitGameButtonPressed( string.Empty);
			}
			else
			{
				OpenExitGameConfirmation();
			}
		}
	}

	/// <summary>
	/// The Yes and No buttons are enabled only while the prompt is shown.
	/// </summary>
	private void OpenExitGameConfirmation()
	{
		_exitGameConfirmationContainer.SetDisplay ( true );
		_exitGameYesButton.enabled = true;
		_exitGameNoButton.enabled = true;
	}

	/// <summary>
	/// Only the exact, case-sensitive string "true" logs out and quits the application. Any other
	/// value hides the prompt and disables its buttons again.
	/// </summary>
	public void OnQuitGameButtonPressed(string confirmation)
	{
		if (confirmation == "true")
		{
			GameGlobals.ConnectionManager.Logout();
			
			Application.Quit();
		}
		else
		{
			_exitGameConfirmationContainer.SetDisplay(false);
			_exitGameYesButton.enabled = false;
			_exitGameNoButton.enabled = false;
		}
	}

	/// <summary>
	/// Hands the finished character data to the parent's StartNameSelection. No error is raised if
	/// nothing there handles it.
	/// </summary>
	private void ShowNameSelection()
	{
		transform.parent.SendMessage("StartNameSelection", _charac, SendMessageOptions.DontRequireReceiver);
    }
}
