/*
 * Drives the character-selection screen. It builds three slots of 3D monkey models from a
 * server-supplied character list and shows per-slot create, select, play and delete controls.
 * Player choices go to a parent through SendMessageUpwards. Init caches the UI children and runs
 * before DisplayPlayers builds the models, which then calls SelectionPlayer to set
 * _selectedCharacter; Play, Delete, DeleteAvatar, CharacterDeleted and the tribe methods all index
 * by that field. Play may divert through tribe selection and defers PlayGame until two animation
 * banks load, which Update polls. System mails received at start lock the buttons until their
 * sequence ends.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using A2m.Server;

//******************************************************************************
// Player selection UI handler
//******************************************************************************
public class UISelectionPlayer : MonoBehaviour
{
    /// <summary>
    /// Text the player must type exactly, compared with == and so case-sensitive, in the delete
    /// confirmation field before DeleteAvatar sends the delete request.
    /// </summary>
    private const string  DELETE_WORD = "delete";
    /// <summary>
    /// Sizes every per-slot array below and bounds the slot loops in Init, DisplayPlayers,
    /// CharacterDeleted and SetButtonsEnabled.
    /// </summary>
    private const int    CHARACTER_SLOTS = 3;
    /// <summary>
    /// Uniform scale given to each instantiated slot model, both real characters and placeholders.
    /// </summary>
    private const float CHARACTER_MODEL_SCALE = 3.0f;

	/// <summary>
	/// Clips are added to each model by AddAnimClip under fixed names; selected and unselected go
	/// only on slots holding a real character, and SelectionPlayer checks for the "selected" clip
	/// to tell real characters from placeholders.
	/// </summary>
	public AnimationClip     MonkeySelectedAnim;     //!< Aniamtion for confirming selection of a monkey
	public AnimationClip     MonkeyUnselectedAnim;   //!< Aniamtion for confirming unselection of a monkey
	public AnimationClip     MonkeyNormalAnim;       //!< Animation for a non interacting monkey
	public AnimationClip     PickMeAnim;             //!< Animation for a non interacting monkey
	public AnimationClip     LookAnim;
    /// <summary>
    /// Instantiated once per slot in DisplayPlayers, and again in CharacterDeleted to fill a slot
    /// that was just emptied.
    /// </summary>
    public GameObject        VisualMonkey;           //!< Monkey to display and select
    /// <summary>
    /// Effect spawned over each empty slot; its instances go into _fx so StartCustomization can
    /// destroy them.
    /// </summary>
    public GameObject        FxCreation;
    /// <summary>
    /// Assigned to every material slot of an empty slot's model to make the dark placeholder.
    /// </summary>
    public Material          MaterialMonkeyNotCreated;
    /// <summary>
    /// Sound prefabs are instantiated under this object in Init and registered in _animSounds as
    /// "selected", "unselected" and "pickMe".
    /// </summary>
    public GameObject        CheerSound;
    public GameObject        CrySound;
    public GameObject        PickMeSound;
    public GameObject        PaperDollMonkey;
    /// <summary>
    /// Copied into _tribeInfoMapping in Init, keyed by tribe; a later entry for the same tribe
    /// replaces an earlier one.
    /// </summary>
    public TribeInfo[]       TribeInfo;
    public ParticleScript    SelectedVfx;
    
    /// <summary>
    /// ConfirmTribeSelection and TribeHover index this directly, so a tribe with no entry throws
    /// KeyNotFoundException.
    /// </summary>
    private Dictionary<TribeType, TribeInfo> _tribeInfoMapping = new Dictionary<TribeType, TribeInfo>();
    
    
    /// <summary>
    /// Lets both Start and DisplayPlayers call Init while the setup runs only once.
    /// </summary>
    bool                      _init = false;
    /// <summary>
    /// Slot models by slot index; a null entry means that slot has no model, as before
    /// DisplayPlayers or after StartCustomization.
    /// </summary>
    GameObject[]              _monkeys               = new GameObject[CHARACTER_SLOTS];
    /// <summary>
    /// Time.time after which Update plays an idle animation on a random slot.
    /// </summary>
    float                     _nextRandomAnimTime   = 0.0f;
    /// <summary>
    /// -1 until SelectionPlayer first runs; many methods index the slot arrays and _characters with
    /// it without checking.
    /// </summary>
    int                       _selectedCharacter    = -1;
    
    //******************************
    //External components
    //******************************
    List<CharacterLightData>  _characters;                  //!< Character from server
    /// <summary>
    /// Set from the list size in DisplayPlayers and decremented on each successful delete;
    /// CanCreate and HasCharacters read it.
    /// </summary>
    int                       _characterCount;
    /// <summary>
    /// Defaults to TribeType.NONE until SetTribe; Play only passes it on to GameFlow when it is not
    /// NONE.
    /// </summary>
    TribeType                 _tribe;

    //GUI related
    UIButton[]             _createButton         = new UIButton[CHARACTER_SLOTS];
    UIButton[]             _playButton           = new UIButton[CHARACTER_SLOTS];
    UIButton[]             _deleteButton         = new UIButton[CHARACTER_SLOTS];
    UIButton[]             _selectionButton      = new UIButton[CHARACTER_SLOTS];
    
    UIButton               _deleteAvatarButton;
    UIContainer            _deleteConfirmationWindow;
    UILabel                _monkeyName;
    UITextField            _textField;

    GameObject             _paperMonkey;
    GameObject             _viewPortCamera;
    GameObject             _paperDollCamera;

	UIContainer[]		   _playerContainer      = new UIContainer[CHARACTER_SLOTS];
	
    UILabel[]              _selectedLabel        = new UILabel[CHARACTER_SLOTS];
    UILabel[]              _nameLabel            = new UILabel[CHARACTER_SLOTS];
    UILabel[]              _levelLabel           = new UILabel[CHARACTER_SLOTS];
    UILabel[]              _membershipLockLabel  = new UILabel[CHARACTER_SLOTS];
    
    UIContainer            _errorMessageContainer;
    UIButton               _errorMessageYesButton;
    UIText                 _errorMessageText;
    
    UIContainer            _exitGameConfirmationContainer;
    UIButton               _exitGameYesButton;
    UIButton               _exitGameNoButton;
    
    /// <summary>
    /// Name held when Play ran before the animation banks loaded; Update sends PlayGame for it once
    /// both load and then clears it. Empty means nothing is pending.
    /// </summary>
    string                 _monkeyNameStarted  = string.Empty;
    
    List<GameObject>       _fx                   = new List<GameObject>();
    
    UIContainer            _popupMessageContainer;
    UIPopupMessage         _popupMessage;
    /// <summary>
    /// CharacterDeleted appends to this list and hands the whole list to _popupMessage.
    /// </summary>
    List<UIPopupMessage.MessageInformation>  _popupListInfo;
    
    /// <summary>
    /// Captured from the delete window's name label once its localisation completes.
    /// </summary>
    string                 _originalInstruction = string.Empty;
    
    UIContainer            _tribeSelection;
    UIButton               _tribeSelectionConfirmationButton;
    UIContainer            _tribeSelectionConfirmation;
    
    /// <summary>
    /// Keyed by the tag strings that PlayAnimSound receives.
    /// </summary>
    Dictionary<string, SoundScript> _animSounds = new Dictionary<string, SoundScript>();
    
    bool                   _enableDeleteButton = true;
    
    GameObject             _contextualPopup;
    
    /// <summary>
    /// Whether the selection particles actually started; if not, OnVfxLoaded plays them once the
    /// effect finishes loading.
    /// </summary>
    bool                   _hasPlayedFirstParticles;

    //******************************
    public static string ANALYTICS_LABEL_1 = "MonkeySelection";
    
    //******************************
    // Initialisation of the GUI
    //******************************
    void Start()
    {
		// Running Init here ensures the cached references exist even if DisplayPlayers is never
		// called.
		Init();
	
		// Later errors are tagged as happening during character select.
		GameGlobals.Notifier.When = GameError.TNNWCode.When.CharSelect;

		// Reports the screen start to analytics with the account's sign-on fields and the login
		// host.
		Omniture.LogOmniture ("MQStats.avatarSelectStart",
			GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.EmailAddress],
			GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.PlayerName],
			GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.A2MName],
			GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.UserName],
			Configuration.LoginHost
		);
	}

	void Init()
	{
		if (_init == true)
		{
			return;
		}

        _enableDeleteButton = Configuration.IsOnDebugServer();
		
		for (int currentButton = 0; currentButton < CHARACTER_SLOTS; ++currentButton)
		{
            // Each slot is a child named Player1 to Player3; a missing child or component throws
            // here, which leaves _init false.
            Transform playerTransform = transform.FindChild("Player" + (currentButton + 1));

			_playerContainer[currentButton]      = playerTransform.GetComponent<UIContainer>();
            _createButton[currentButton]         = playerTransform.FindChild("CreateButton").GetComponent<UIButton>();
            _nameLabel[currentButton]            = playerTransform.FindChild("Name").GetComponent<UILabel>();
            _playButton[currentButton]           = playerTransform.FindChild("PlayButton").GetComponent<UIButton>();
            _deleteButton[currentButton]         = playerTransform.FindChild("DeleteButton").GetComponent<UIButton>();
            _levelLabel[currentButton]           = playerTransform.FindChild("Level").GetComponent<UILabel>();
            _membershipLockLabel[currentButton]  = playerTransform.FindChild("MembershipLock").GetComponent<UILabel>();
            _selectionButton[currentButton]      = playerTransform.FindChild("SelectButton").GetComponent<UIButton>();
            _selectedLabel[currentButton]        = playerTransform.FindChild("SelectedLabel").GetComponent<UILabel>();
			
			// Delete buttons start visible; DisplayPlayers hides them again on empty slots.
			_deleteButton[currentButton].SetDisplay(true);
		}

        _deleteConfirmationWindow   = transform.FindChild("DeleteConfirmation").GetComponent<UIContainer>();
        _monkeyName                 = transform.FindChild("DeleteConfirmation/MonkeyName").GetComponent<UILabel>();
        _textField                  = transform.FindChild("DeleteConfirmation/TextField").GetComponent<UITextField>();
        _deleteAvatarButton         = transform.FindChild("DeleteConfirmation/OkButton").GetComponent<UIButton>();
        _errorMessageContainer      = transform.FindChild("ErrorMsg").GetComponent<UIContainer>();
        _errorMessageYesButton      = transform.FindChild("ErrorMsg/Yes").GetComponent<UIButton>();
        _errorMessageText           = transform.FindChild("ErrorMsg/Title").GetComponent<UIText>();
        _errorMessageContainer.SetDisplay(false);
        _exitGameConfirmationContainer   = transform.FindChild("ExitGameConfirmation").GetComponent<UIContainer>();
        _exitGameYesButton               = transform.FindChild("ExitGameConfirmation/Yes").GetComponent<UIButton>();
        _exitGameNoButton                = transform.FindChild("ExitGameConfirmation/No").GetComponent<UIButton>();
        _exitGameConfirmationContainer.SetDisplay(false);
        
        _popupMessageContainer = transform.FindChild("PopupMsg").GetComponent<UIContainer>();
        _popupMessage          = transform.FindChild("PopupMsg/0_Title").GetComponent<UIPopupMessage>();
        _popupListInfo         = new List<UIPopupMessage.MessageInformation>();
        
        // SetInstructionText unsubscribes itself, so the instruction text is captured on the first
        // localisation only.
        _monkeyName.LocalisationDone += SetInstructionText;
        
        // Each sound object is parented here so it moves and is destroyed along with this screen.
        GameObject cheerSound = Instantiate(CheerSound) as GameObject;
        cheerSound.transform.parent = transform;
        _animSounds.Add("selected", cheerSound.GetComponent<SoundScript>());
        
        GameObject cryingSound = Instantiate(CrySound) as GameObject;
        cryingSound.transform.parent = transform;
        _animSounds.Add("unselected", cryingSound.GetComponent<SoundScript>());
        
        GameObject pickMeSound = Instantiate(PickMeSound) as GameObject;
        pickMeSound.transform.parent = transform;
        _animSounds.Add("pickMe", pickMeSound.GetComponent<SoundScript>());

		// A failure while requesting system mails is logged and swallowed, so the rest of the
		// setup still runs.
		try
		{
			_specialGifting = GetComponentInChildren<UISpecialGifting>() as UISpecialGifting;
			// The reply arrives in OnSystemMailListDelegate, which may disable the buttons until
			// the mail sequence ends.
			GameGlobals.SupergiveHandler.RequestSystemMails(OnSystemMailListDelegate);
		}
		catch (Exception exception)
		{
			Debug.LogError("Caught exception while trying to get System Mails (SupergiveHandler.RequestSystemMails): " + exception);
		}

        _paperMonkey      = Instantiate(PaperDollMonkey, Vector3.zero, Quaternion.Euler(Vector3.zero)) as GameObject;
        // The kept reference comes from a scene search by the name PaperDollMonkey; Delete repeats
        // the same search before using it.
        _paperMonkey      = GameObject.Find("PaperDollMonkey");
        _viewPortCamera   = GameObject.Find("ViewPortCam");
        _paperDollCamera  = GameObject.Find("PaperDollCam");
        // Puts the viewport camera at the paper-doll camera's position and rotation.
        _viewPortCamera.transform.position  = _paperDollCamera.transform.position;
        _viewPortCamera.transform.rotation  = _paperDollCamera.transform.rotation;

        _contextualPopup = transform.FindChild("ContextualPopupMenu").gameObject;
        
        _tribeSelection                     = transform.FindChild("TribeSelection").GetComponent<UIContainer>();
        _tribeSelectionConfirmationButton   = transform.FindChild("TribeSelection/ConfirmationButton").GetComponent<UIButton>();
        _tribeSelectionConfirmation         = transform.FindChild("TribeSelectionConfirmation").GetComponent<UIContainer>();

        for (int i = 0; i < TribeInfo.Length; i++)
        {
            TribeInfo tribeInfo = TribeInfo[i];
            _tribeInfoMapping[tribeInfo.tribe] = tribeInfo;
            
            // Info boxes start hidden and appear only while a tribe button is hovered.
            if (tribeInfo.box != null)
            {
                tribeInfo.box.SetDisplay(false);
            }
        }

		// Set last, so an exception earlier in the method leaves Init to run again on its next
		// call.
		_init = true;
	}
    
    /// <summary>
    /// Unknown tags are ignored rather than throwing.
    /// </summary>
    public void PlayAnimSound(string soundTag)
    {
        if (_animSounds.ContainsKey(soundTag))
        {
            _animSounds[soundTag].Activate();
        }
    }
    
    void SetInstructionText()
    {
        _monkeyName.LocalisationDone -= SetInstructionText;
        
        _originalInstruction = _monkeyName.Content.text;
    }

	/// <summary>
	/// A null clip is skipped, so the model has no clip by that name and later lookups of that name
	/// find nothing.
	/// </summary>
	void AddAnimClip(GameObject visual, AnimationClip animationClip, string animName, WrapMode wrapMode)
	{
		if (animationClip != null)
		{
			visual.animation.AddClip(animationClip, animName);
            visual.animation[animName].wrapMode = wrapMode;
		}
	}

	//******************************
	//Display monkeys and GUI
	//******************************
	public void DisplayPlayers(List<CharacterLightData> characters)
	{
        // Init returns at once if it has already run.
        Init();
        
        UIContainer container = GetComponent<UIContainer>() as UIContainer;
        container.SetDisplay(true);

        // A new list is built from the argument, so later changes to the caller's list don't reach
        // _characters, which is indexed by slot.
        _characters = new List<CharacterLightData>(characters);
        _characterCount = _characters.Count;
        
		// Slots are laid out left to right from x 10.9, stepping 4.9 each, giving 10.9, 15.8 and
		// 20.7.
		float positionX = 10.9f;

		for (int currentButton = 0; currentButton < CHARACTER_SLOTS; ++currentButton)
		{
            // Characters fill slots in list order; with two characters, slots 0 and 1 are real and
            // slot 2 is a placeholder. Characters past the third are not shown.
            bool hasCharacter = currentButton < characters.Count;

			GameObject monkey = Instantiate(VisualMonkey, Vector3.zero, Quaternion.Euler(new Vector3(0, 90, 0))) as GameObject;

			if (hasCharacter == true)
			{
                // Only real slots get a ParticlesController with the selection effect; OnVfxLoaded
                // is the effect's load callback.
                monkey.AddComponent<ParticlesController>();
                monkey.GetComponent<ParticlesController>().AddInterpretedFx("Selected", SelectedVfx.name, OnVfxLoaded);
                
				// The model takes the character's name; buttons carry it as click data, and
				// SelectionPlayer, Play and Delete match on it.
				monkey.name = characters[currentButton].Name;

                monkey.GetComponent<CustomAvatarController>().SetCustomization(characters[currentButton], true);
			}
			else
			{
				// Placeholder names include the slot index, so no two are alike.
				monkey.name = "BlackMonkey" + currentButton.ToString();
				
                _deleteButton[currentButton].SetDisplay(false);
			}

			monkey.transform.localScale = new Vector3(CHARACTER_MODEL_SCALE, CHARACTER_MODEL_SCALE, CHARACTER_MODEL_SCALE);
			monkey.transform.position = new Vector3(positionX, 96.4f, 0);

			_monkeys[currentButton] = monkey;
			
			if (hasCharacter == false)
			{
				// Show the fx if the character does not exist yet
                GameObject availableCharacterFx = Instantiate(FxCreation, Vector3.zero, Quaternion.Euler(new Vector3(0, 90, 0))) as GameObject;
				_fx.Add(availableCharacterFx);
				availableCharacterFx.transform.position = new Vector3(positionX, 96.6f, 0);

				// Show the black monkey
                SkinnedMeshRenderer sharedMeshRenderer = monkey.GetComponentInChildren<SkinnedMeshRenderer>();
                // Builds a new array of the same length so that every submesh gets the placeholder
                // material; assigning it back through materials applies it.
                Material[] materials = new Material[sharedMeshRenderer.materials.Length];
                for (int i = 0; i < materials.Length; ++i)
                {
                    materials[i] = MaterialMonkeyNotCreated;
                }
				sharedMeshRenderer.materials = materials;
			}

            AddAnimClip(monkey, MonkeyNormalAnim, "standLoop", WrapMode.Loop);
            AddAnimClip(monkey, PickMeAnim, "pickMe", WrapMode.Once);
            AddAnimClip(monkey, LookAnim, "look", WrapMode.Once);
            // Only real characters get the selected and unselected clips, which is how
            // SelectionPlayer tells them apart.
            if (hasCharacter)
            {
                AddAnimClip(monkey, MonkeySelectedAnim, "selected", WrapMode.Once);
                AddAnimClip(monkey, MonkeyUnselectedAnim, "unselected", WrapMode.Once);
            }
			monkey.animation.Play("standLoop");
			// Starts the idle loop at a random point so the three models don't move in step.
			monkey.animation["standLoop"].time = UnityEngine.Random.value * monkey.animation["standLoop"].length;
			// Keeps the models animating even when their renderers are off-screen.
			monkey.animation.cullingType = AnimationCullingType.AlwaysAnimate;

            _createButton[currentButton].SetDisplay(!hasCharacter);
            _selectionButton[currentButton].SetDisplay(hasCharacter);
            _levelLabel[currentButton].SetDisplay(hasCharacter);
            _nameLabel[currentButton].SetDisplay(hasCharacter);
            // The lock shows only on an empty slot when creation is not allowed, that is for a
            // non-subscriber who still has a character.
            _membershipLockLabel[currentButton].SetDisplay(!hasCharacter && !CanCreate());
            // The play button and the selected label stay hidden until SelectionPlayer picks this
            // slot.
            _playButton[currentButton].SetDisplay(false);
            _selectedLabel[currentButton].SetDisplay(false);
            
            if (hasCharacter)
            {
                _levelLabel[currentButton].Content.text = "LEVEL " + characters[currentButton].GlobalLevel;
                _nameLabel[currentButton].SetText(characters[currentButton].Name);
            }
			
            // Click handlers receive the model name, not the slot index.
            _selectionButton[currentButton].MessageDataOnClick = monkey.name;
            _playButton[currentButton].MessageDataOnClick = monkey.name;
            _deleteButton[currentButton].MessageDataOnClick = monkey.name;

			positionX += 4.9f;
		}

        // Re-selects the character chosen last time; an unknown or empty name falls back to slot
        // 0.
        SelectionPlayer(GameFlow.Manager.LastCharactereSelected);
        // A non-negative configured index starts that character at once; it indexes the server
        // list, so it has to be below the character count.
        if (Configuration.AutoCharacterSelect() >= 0)
        {
            Play(characters[Configuration.AutoCharacterSelect()].Name);
        }
        
        Analytics.Kontagent.TrackCustomEvent("monkeySelectVisit", 
                                             ANALYTICS_LABEL_1);
	}

	//******************************
	//Create a monkey
	//******************************
	void Create(string indexString)
	{
		// A non-subscriber who already owns a character gets the membership popup instead of a
		// create request.
		if (CanCreate() == false)
		{
			GameFlow.ContextualPopup.OpenAvatar(_contextualPopup);
			return;
		}
	
		// Sends the slot string upward as given; no receiver is required, so nothing happens if no
		// parent handles it.
		SendMessageUpwards("PlaySound", "OnCreate", SendMessageOptions.DontRequireReceiver);
		SendMessageUpwards("CreateAvatar", indexString, SendMessageOptions.DontRequireReceiver);
        Analytics.Kontagent.TrackCustomEvent(_monkeys.Length.ToString(), 
                                             ANALYTICS_LABEL_1,
                                             "createAttempt", 
                                             Analytics.SubscriptionStatus);
	}
	
	//******************************
	//Display character client Start
	//******************************
	void SelectionPlayer(string monkeyName)
	{
		int monkeyIndex = -1;
		
		// The loop doesn't stop at a match, so if two models shared a name the later slot would be
		// chosen.
		for (int index = 0; index < _monkeys.Length; ++index)
		{
			if (_monkeys[index] != null && _monkeys[index].name == monkeyName)
			{
				monkeyIndex = index;
			}
		}

		// No match leaves slot 0 selected; its play button is shown only when slot 0 holds a
		// real character.
		if (monkeyIndex == -1)
		{
			//Case if there are no characters on this account
			if (_monkeys[0] == null || _monkeys[0].animation.GetClip("selected") == null)
			{
				_selectedCharacter = 0;
			}
			else
			{
				_selectedCharacter = 0;
                _playButton[_selectedCharacter].SetDisplay(true);
                _selectionButton[_selectedCharacter].SetDisplay(false);
			}
			// Returning here skips the select sound and the analytics event.
			return;
		}
		else
		{
			// The old slot is animated out only if it is a real character. Re-selecting the
			// current slot plays unselected and then selected on the same model.
			if (_selectedCharacter != -1 && MonkeyUnselectedAnim != null && _monkeys[_selectedCharacter].animation.GetClip("unselected") != null)
			{
                _playButton[_selectedCharacter].SetDisplay(false);
                _selectedLabel[_selectedCharacter].SetDisplay(false);
                _selectionButton[_selectedCharacter].SetDisplay(true);

			    _monkeys[_selectedCharacter].GetComponent<ParticlesController>().StopAllParticles();
			    _monkeys[_selectedCharacter].animation.Play("unselected");
                PlayAnimSound("unselected");
			    // PlayQueued returns the model to the idle loop after the one-shot clip ends.
			    _monkeys[_selectedCharacter].animation.PlayQueued("standLoop");
			}
			
			_selectedCharacter = monkeyIndex;
			
			if (MonkeySelectedAnim != null && _monkeys[_selectedCharacter].animation.GetClip("selected") != null)
			{
				_playButton[_selectedCharacter].SetDisplay(true);
				_selectedLabel[_selectedCharacter].SetDisplay(true);
				_selectionButton[_selectedCharacter].SetDisplay(false);

                // Records whether the effect started; if it was still loading, OnVfxLoaded plays
                // it when it arrives.
                _hasPlayedFirstParticles = _monkeys[_selectedCharacter].GetComponent<ParticlesController>().PlayAllParticles();
				_monkeys[_selectedCharacter].animation.Play("selected");
                PlayAnimSound("selected");
			    _monkeys[_selectedCharacter].animation.PlayQueued("standLoop");
			}
		}
		
		SendMessageUpwards("PlaySound", "OnSelect", SendMessageOptions.DontRequireReceiver);

        // Logs the chosen slot, for example "slot1" for the middle slot.
        Analytics.Kontagent.TrackCustomEvent("playStart", 
                                             ANALYTICS_LABEL_1,
                                             "play", 
                                             "slot" + monkeyIndex);
	}

	//******************************
	//Play game send
	//******************************
	void Play(string monkeyName)
	{
        // A character the server flags for tribe choice goes to the tribe picker first; after
        // SetTribe sets _tribe this check passes, and DismissTribeSelectionConfirmation calls Play
        // again.
        if (IsTribeSelectionRequired())
        {
            ShowTribeSelection(monkeyName);
            return;
        }

		if (_tribe != TribeType.NONE)
		{
			if (Debug.isDebugBuild)
			{
				Debug.Log(string.Format(
					"Select character {0} with tribe type {1}", monkeyName, _tribe));
			}

			GameFlow.Manager.TribeSelection = _tribe;
		}

        // Disables the selected play button and every create and select button so that no second
        // request can start while loading.
        _playButton[_selectedCharacter].SetEnableUI(false);

        foreach (var button in _createButton)
        {
            if (button != null) button.SetEnableUI(false);
        }
        foreach (var button in _selectionButton)
        {
            if (button != null) button.SetEnableUI(false);
        }
        
        (transform.FindChild("LoadingTimer").GetComponent<UIContainer>() as UIContainer).SetDisplay(true);
        (transform.FindChild("LoadingTimer/Background").GetComponent<UILabel>() as UILabel).SetAlpha(0.66f);

		SendMessageUpwards("PlaySound", "OnPlay", SendMessageOptions.DontRequireReceiver);
		// PlayGame is sent now only if both animation banks are loaded; otherwise the name waits
		// in _monkeyNameStarted and Update sends it later.
		if (GameFlow.AnimationBankManager.IsBankLoaded("AnimationBank_Main") &&
			GameFlow.AnimationBankManager.IsBankLoaded("AnimationBank_Use"))
        {
            SendMessageUpwards("PlayGame", monkeyName, SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            _monkeyNameStarted = monkeyName;
        }

        if (GameFlow.LoadingScreen != null)
        {
            GameFlow.LoadingScreen.CharacterSelectedFlow = true;
        }

        // this will allow fullscreen mode before loading into gameplay
        GameFlow.Manager.ProcessFullscreenFromQueryString();

		Omniture.LogOmniture ("MQStats.avatarSelected",
			GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.EmailAddress],
			GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.PlayerName],
			GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.A2MName],
			GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.UserName],
			Configuration.LoginHost
		);
	}
	
	//******************************
	//Delete avatar UI prepare
	//******************************
	void Delete(string monkeyName)
	{
		// Acts only when the name matches the selected slot's model, ignoring case; delete clicks
		// that name another slot do nothing.
		if (string.Compare(monkeyName, _monkeys[_selectedCharacter].name, true) == 0)
		{
            SendMessageUpwards("PlaySound", "OnOpenWindow", SendMessageOptions.DontRequireReceiver);

			_deleteConfirmationWindow.SetDisplay(true);
			_errorMessageContainer.SetDisplay(false);
			_textField.Text = string.Empty;
			
			// Dresses the paper-doll preview as the selected character, so the confirmation window
			// shows who is about to be deleted.
			_paperMonkey = GameObject.Find("PaperDollMonkey");
			_paperMonkey.GetComponent<CustomAvatarController>().SetCustomization(_monkeys[_selectedCharacter].GetComponent<CustomAvatarController>().CharacterData, true);
			
            _monkeyName.SetText(monkeyName);

            // The slot panels stay hidden while the window is open; CancelAvatarDelete and a
            // successful CharacterDeleted show them again.
            SetCharactersDisplay(false);

			_deleteAvatarButton.SetEnableUI(true);
			
            // The level is narrowed to ushort for the analytics call.
            ushort level = (ushort)_characters[_selectedCharacter].GlobalLevel;
            
            Analytics.Kontagent.TrackCustomEvent(_monkeys.Length.ToString(), 
                                                 ANALYTICS_LABEL_1,
                                                 "deleteAttempt", 
                                                 Analytics.SubscriptionStatus,
                                                 level);
		}
	} //End of DeleteAvatar
	
	void Update()
	{
        // Sends the deferred PlayGame once both banks are loaded, then clears the name so it goes
        // out only once.
        if (_monkeyNameStarted != string.Empty &&
            GameFlow.AnimationBankManager.IsBankLoaded("AnimationBank_Main") &&
			GameFlow.AnimationBankManager.IsBankLoaded("AnimationBank_Use"))
        {
            SendMessageUpwards("PlayGame", _monkeyNameStarted, SendMessageOptions.DontRequireReceiver);
            _monkeyNameStarted = string.Empty;
        }
        
		if (_deleteConfirmationWindow.GetDisplay() == true)
		{
			// Enter submits the confirmation window; newline characters (code 10) typed into the
			// field are stripped first so the comparison with the delete word can match.
			if (Input.GetKeyDown(KeyCode.Return) == true || Input.GetKeyDown(KeyCode.KeypadEnter) == true)
			{
                _textField.Text = _textField.Text.Replace(Char.ConvertFromUtf32(10), string.Empty);
				DeleteAvatar();
			}
		}

		// Animation
		if (_nextRandomAnimTime < Time.time)
		{
			// Picks a slot by scaling a random value by the slot count.
			int currentMonkey = (int)(UnityEngine.Random.value * _monkeys.Length);
			// The next idle animation comes 5 to 15 seconds from now; a random value of 0.3 gives
			// 5 + 3 = 8 seconds.
			_nextRandomAnimTime = Time.time + 5.0f + 10.0f * UnityEngine.Random.value;
			
			// Even odds between the pick-me clip, which has a sound, and the silent look clip.
			if (UnityEngine.Random.value * 2 < 1)
			{
				// Skips a model in the middle of its selected or unselected reaction so that
				// reaction is not cut off.
				if (_monkeys[currentMonkey] != null && _monkeys[currentMonkey].animation.IsPlaying("selected") == false && _monkeys[currentMonkey].animation.IsPlaying("unselected") == false)
				{
					_monkeys[currentMonkey].animation.Play("pickMe");
                    PlayAnimSound("pickMe");
					_monkeys[currentMonkey].animation.PlayQueued("standLoop");
				}
			}
			else
			{
                if (_monkeys[currentMonkey] != null && _monkeys[currentMonkey].animation.IsPlaying("selected") == false && _monkeys[currentMonkey].animation.IsPlaying("unselected") == false)
				{
					_monkeys[currentMonkey].animation.Play("look");
					_monkeys[currentMonkey].animation.PlayQueued("standLoop");
				}
			}
		}

        // Turns the paper-doll camera back on whenever it is found disabled.
        if (_paperDollCamera != null && _paperDollCamera.GetComponent<Camera>() != null && _paperDollCamera.GetComponent<Camera>().enabled == false)
        {
            _paperDollCamera.GetComponent<Camera>().enabled = true;
        }

        // The popup is shown only while its message list has entries.
        if (_popupMessageContainer != null)
        {
            if (_popupMessage.GetPopupList() == null || _popupMessage.GetPopupList().Count == 0)
            {
                _popupMessageContainer.SetDisplay(false);
            }
            else
            {
                _popupMessageContainer.SetDisplay(true);
            }
        }
        
        // Escape opens the exit confirmation; a second Escape while it is open calls
        // OnQuitGameButtonPressed with an empty string, which closes it rather than quitting.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (_exitGameConfirmationContainer.GetDisplay())
            {
                OnQuitGameButtonPressed(string.Empty);
            }
            else
            {
                OpenExitGameConfirmation();
            }
        }
	} //End of Update

    void OpenExitGameConfirmation()
    {
        _exitGameConfirmationContainer.SetDisplay(true);
        _exitGameYesButton.enabled = true;
        _exitGameNoButton.enabled = true;
    }

    /// <summary>
    /// Only the exact string "true" logs out and quits; any other value, empty included, closes the
    /// confirmation and disables its buttons.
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

    void DeleteAvatar()
    {
        if (_textField.Text == DELETE_WORD)
        {
            SendMessageUpwards("PlaySound", "OnAccept", SendMessageOptions.DontRequireReceiver);

            // The server's answer comes back through CharacterDeleted; until then the window and
            // the error box stay disabled.
            SendMessageUpwards("DeleteAvatarConfirmed", _monkeys[_selectedCharacter].name, SendMessageOptions.DontRequireReceiver);
            
            _deleteConfirmationWindow.SetEnableUI(false);
            _errorMessageContainer.SetEnableUI(false);

            ushort level = (ushort)_characters[_selectedCharacter].GlobalLevel;
            
            Analytics.Kontagent.TrackCustomEvent(_monkeys.Length.ToString(), 
                                                 ANALYTICS_LABEL_1,
                                                 "deleteSuccess", 
                                                 Analytics.SubscriptionStatus,
                                                 level);
        }
        else
        {
            // A wrong word shows the error box, which Confirmation hides again.
            _errorMessageContainer.SetDisplay(true);
            _errorMessageYesButton.enabled = true;
        }
    }

    void Confirmation(string answer)
    {
        _errorMessageContainer.SetDisplay(false);
    }

    /// <summary>
    /// Receives the outcome of the delete request. On failure the window is re-enabled and the
    /// field cleared so the player can try again.
    /// </summary>
    void CharacterDeleted(bool success)
    {
        if (!success)
        {
            _deleteConfirmationWindow.SetEnableUI(true);
            SendMessageUpwards("PlaySound", "OnError", SendMessageOptions.DontRequireReceiver);
            _textField.Text = string.Empty;
            return;
        }
        
        _characterCount--;
        
        _deleteConfirmationWindow.SetEnableUI(true);
        _deleteConfirmationWindow.SetDisplay(false);
        SetCharactersDisplay(true);
        _deleteAvatarButton.SetEnableUI(true);
		_textField.Text = string.Empty;
		
        // The emptied slot now shows only the create button, plus the lock when creation is not
        // allowed.
        _createButton[_selectedCharacter].SetDisplay(true);
        _membershipLockLabel[_selectedCharacter].SetDisplay(!CanCreate());
        _playButton[_selectedCharacter].SetDisplay(false);
        _deleteButton[_selectedCharacter].SetDisplay(false);
        _selectedLabel[_selectedCharacter].SetDisplay(false);
        _levelLabel[_selectedCharacter].SetDisplay(false);
        _nameLabel[_selectedCharacter].SetDisplay(false);
        _selectionButton[_selectedCharacter].SetDisplay(false);
        
        // With no characters left, CanCreate is true, so every lock is hidden.
        if (!HasCharacters())
        {
            for (int i = 0; i < CHARACTER_SLOTS; ++i)
            {
                _membershipLockLabel[i].SetDisplay(false);
            }
        }

        // Finds the deleted character in the game flow's list by name, queues a removal popup and
        // informs the manager, stopping at the first match.
        for (int i = GameFlow.Manager.PlayersSelection.Count - 1; i >= 0; i--)
        {
            if (GameFlow.Manager.PlayersSelection[i].Name == _monkeys[_selectedCharacter].name)
            {
                _popupListInfo.Add(new UIPopupMessage.MessageInformation(GameFlow.Manager.PlayersSelection[i].Name + " has been removed", 3.0f, string.Empty));
                _popupMessage.SetMessage(_popupListInfo);
                
                GameFlow.Manager.OnDeleteCharactere(GameFlow.Manager.PlayersSelection[i]);
                break;
            }
        }

        // The effect and the replacement model are placed at the old model's x, read before that
        // model is destroyed below.
        GameObject availableCharacterFx = Instantiate(FxCreation, Vector3.zero, Quaternion.Euler(new Vector3(0, 90, 0))) as GameObject;
        _fx.Add(availableCharacterFx);
        availableCharacterFx.transform.position = new Vector3(_monkeys[_selectedCharacter].transform.position.x, 95.5f, 0);
        
		GameObject monkey = Instantiate(VisualMonkey, Vector3.zero, Quaternion.Euler(new Vector3(0, 100, 0))) as GameObject;
		monkey.transform.localScale = new Vector3(CHARACTER_MODEL_SCALE, CHARACTER_MODEL_SCALE, CHARACTER_MODEL_SCALE);
		// Uses the same placeholder name format as DisplayPlayers.
		monkey.name = "BlackMonkey" + _selectedCharacter.ToString();
		monkey.transform.position = new Vector3(_monkeys[_selectedCharacter].transform.position.x, 96.4f, 0);

		// Show the black monkey
		SkinnedMeshRenderer sharedMeshRendererObject = monkey.GetComponentInChildren<SkinnedMeshRenderer>();
        Material[] monkeyMaterials = new Material[sharedMeshRendererObject.materials.Length];
        for (int i = 0; i < monkeyMaterials.Length; ++i)
        {
            monkeyMaterials[i] = MaterialMonkeyNotCreated;
        }
        sharedMeshRendererObject.materials = monkeyMaterials;

        // Like the placeholders built in DisplayPlayers, this model gets no selected or unselected
        // clips.
        AddAnimClip(monkey, MonkeyNormalAnim, "standLoop", WrapMode.Loop);
        AddAnimClip(monkey, PickMeAnim, "pickMe", WrapMode.Once);
        AddAnimClip(monkey, LookAnim, "look", WrapMode.Once);
        monkey.animation.Play("standLoop");
        monkey.animation["standLoop"].time = UnityEngine.Random.value * monkey.animation["standLoop"].length;
        monkey.animation.cullingType = AnimationCullingType.AlwaysAnimate;

		// The slot is set to null before DestroyImmediate and refilled afterwards, so the array
		// never holds the destroyed object.
		GameObject currentMonkeyObject = _monkeys[_selectedCharacter];
		_monkeys[_selectedCharacter] = null;
		DestroyImmediate(currentMonkeyObject);
		_monkeys[_selectedCharacter] = monkey;

        // Selects the first slot that holds a model, by its name, and returns.
        for (int i = 0; i < _monkeys.Length; ++i)
        {
            if (_monkeys[i] != null)
            {
                SelectionPlayer(_monkeys[i].name);
                return;
            }
        }
        
        SelectionPlayer(string.Empty);
        Analytics.Kontagent.TrackCustomEvent(_monkeys.Length.ToString(), 
                                             ANALYTICS_LABEL_1,
                                             "deleteSuccess", 
                                             Analytics.SubscriptionStatus);
	} //End of CharacterDeleted
	
	void CancelAvatarDelete()
	{
        _deleteConfirmationWindow.SetDisplay(false);
        SetCharactersDisplay(true);
	} //End of CancelAvatarDelete

    void ShowSelectionUI()
    {
        UIContainer container = GetComponent<UIContainer>() as UIContainer;
        container.SetDisplay(true);
    }

    /// <summary>
    /// Hides this screen and destroys every slot model and creation effect, leaving _monkeys all
    /// null and _fx empty.
    /// </summary>
    public void StartCustomization(bool forceCustomization)
    {
        UIContainer container = GetComponent<UIContainer>() as UIContainer;
        container.SetDisplay(false);

        for (int currentButton = 0; currentButton < _monkeys.Length; ++currentButton)
        {
            if (_monkeys[currentButton] != null)
            {
                DestroyImmediate(_monkeys[currentButton]);
                _monkeys[currentButton] = null;
            }
        }

        // Walks backwards so that removing from _fx does not shift entries still to be visited.
        for (int currentFx = _fx.Count -1; currentFx >= 0; --currentFx)
        {
            GameObject fx = _fx[currentFx];
            _fx.Remove(fx);
            DestroyImmediate(fx);
        }
    }
    
    /// <summary>
    /// Locks the screen while system mails are shown and unlocks it when their sequence ends.
    /// </summary>
    public void SetButtonsEnabled(bool enable)
    {
        _deleteAvatarButton.SetEnableUI(enable);
        for (int i = 0; i < CHARACTER_SLOTS; i++)
        {
            _createButton[i].SetEnableUI(enable);
            _playButton[i].SetEnableUI(enable);
            _selectionButton[i].SetEnableUI(enable);
        }
    }

	/// <summary>
	/// Found among the children in Init; shows one system mail at a time.
	/// </summary>
	UISpecialGifting _specialGifting;
	/// <summary>
	/// Mails still to show, keyed by id; null when no sequence is running.
	/// </summary>
	Dictionary<int, SystemMail> _specialGiftingItems;

	/// <summary>
	/// Receives the accepted mail as a boxed key/value pair. It removes that mail, then shows the
	/// next remaining one or ends the sequence when none are left.
	/// </summary>
	public void AcceptGiftConfirmation(object item)
	{
		KeyValuePair<int, SystemMail> mail = (KeyValuePair<int, SystemMail>)item;
		_specialGiftingItems.Remove(mail.Key);

		// The next mail shown is the first in the dictionary's enumeration order.
		var specialGiftingItems = new List<KeyValuePair<int, SystemMail>>(_specialGiftingItems);
		if (specialGiftingItems.Count > 0)
		{
			_specialGifting.SetItem(specialGiftingItems[0]);
		}
		else
		{
			EndSystemMailSequence(null);
		}
	}

	/// <summary>
	/// Re-enables the buttons, hides the gifting panel and drops the pending mails.
	/// </summary>
	public void EndSystemMailSequence(object item)
	{
		SetButtonsEnabled(true);
		_specialGifting.GetComponent<UIContainer>().SetDisplay(false);
		_specialGiftingItems = null;
	}

	/// <summary>
	/// Reply to the request made in Init. An empty list, a null first mail or a first mail that
	/// SetItem rejects leaves the screen unchanged and keeps no list.
	/// </summary>
	public void OnSystemMailListDelegate(Dictionary<int, SystemMail> items)
	{
		if (items.Count == 0)
		{
			return;
		}

		var specialGiftingItems = new List<KeyValuePair<int, SystemMail>>(items);
		if (specialGiftingItems[0].Value == null || !_specialGifting.SetItem(specialGiftingItems[0]))
		{
			return;
		}

		_specialGifting.GetComponent<UIContainer>().SetDisplay(true);
		// The caller's dictionary is kept itself, and AcceptGiftConfirmation removes entries from
		// it.
		_specialGiftingItems = items;
		SetButtonsEnabled(false);
	}
    
    #region Tribes
    /// <summary>
    /// Hides the slots and opens the tribe panel. The character name is stored on the confirm
    /// button, which stays hidden until SetTribe picks a tribe.
    /// </summary>
    private void ShowTribeSelection(string monkeyName)
    {
        SetCharactersDisplay(false);

        _tribeSelectionConfirmationButton.MessageDataOnClick = monkeyName;
        _tribeSelectionConfirmationButton.SetDisplay(false);
        
        _tribeSelection.SetDisplay(true);
    }
    
    /// <summary>
    /// Shows the confirmation panel with the chosen tribe's background; _tribe must have an entry
    /// in the mapping.
    /// </summary>
    private void ConfirmTribeSelection()
    {
        _tribeSelection.SetDisplay(false);
        _tribeSelectionConfirmation.SetDisplay(true);
        
        _tribeInfoMapping[_tribe].background.SetDisplay(true);
    }
    
    /// <summary>
    /// Closing the confirmation resumes Play for the selected character; _tribe is now set, so Play
    /// skips the tribe check.
    /// </summary>
    private void DismissTribeSelectionConfirmation()
    {
        _tribeSelectionConfirmation.SetDisplay(false);
        Play(_characters[_selectedCharacter].Name);
    }

	/// <summary>
	/// The string must name a TribeType member exactly, case included, or Enum.Parse throws.
	/// </summary>
	public void SetTribe(string strTribe)
	{
		this._tribe = (TribeType)Enum.Parse(typeof(TribeType), strTribe);
        _tribeSelectionConfirmationButton.SetDisplay(true);
        
        // Update the rest of the buttons
        foreach (KeyValuePair<TribeType, TribeInfo> kvpEntry in _tribeInfoMapping)
        {
            // Marks only the chosen tribe's button as selected and hides every info box.
            kvpEntry.Value.button.ButtonSelection(kvpEntry.Key == this._tribe);
            UIBaseComponent box = kvpEntry.Value.box;
            if (box != null)
            {
                box.SetDisplay(false);
            }
        }
	}
    
    /// <summary>
    /// The hover data string is parsed as a tribe name and looked up directly in the mapping.
    /// </summary>
    private void TribeHover(UIButton.MessageHoverChangedData data)
    {
        TribeType tribe = (TribeType)Enum.Parse(typeof(TribeType), data.InfosOnHover);
        TribeInfo tribeInfo = _tribeInfoMapping[tribe];
        
        UIBaseComponent box = tribeInfo.box;

        if (box == null)
        {
            Debug.LogWarning("No tribe info found for " + data.InfosOnHover + ", ignoring hover");
            return;
        }

        if (data.HoverOn)
        {
            // Need to set the right texture depending on gender
            box.Style.normal.background = IsSelectedCharacterMale() ? tribeInfo.maleTexture : tribeInfo.femaleTexture;
        }
        // The box shows while the pointer is over the button and hides when it leaves.
        box.SetDisplay(data.HoverOn);

    }
    #endregion
    
    #region Helpers
    void SetCharactersDisplay(bool display)
    {
		for (int i = 0; i < CHARACTER_SLOTS; ++i)
		{
			_playerContainer[i].SetDisplay(display);
		}
	}

	/// <summary>
	/// Creation is allowed for subscribers, or for anyone with no characters left.
	/// </summary>
	bool CanCreate()
	{
		return GameFlow.Subscribe || !HasCharacters();
	}

    bool HasCharacters()
    {
        return _characterCount > 0;
    }

    /// <summary>
    /// True only for a character the server has flagged while no tribe has been chosen yet.
    /// </summary>
    bool IsTribeSelectionRequired()
    {
        return _tribe == TribeType.NONE
            && _characters[_selectedCharacter].ForceTribeSelection;
    }
    
    bool IsSelectedCharacterMale()
    {
        // Compares the gender against the customization screen's male value.
        return _characters[_selectedCharacter].Gender == UICustomization.MALE;
    }

	#endregion
	
	/// <summary>
	/// Load callback for the selection effect. If a selection happened before the effect loaded, it
	/// plays now; the flag keeps it from starting twice.
	/// </summary>
	private void OnVfxLoaded(string prefabName, object data)
	{
        if (_selectedCharacter != -1 && !_hasPlayedFirstParticles)
        {
            _hasPlayedFirstParticles = _monkeys[_selectedCharacter].GetComponent<ParticlesController>().PlayAllParticles();
        }
    }
}
