/*
 * Runs the name step of character creation: the player builds a three-part name from per-gender
 * syllable lists, the server reserves it, and the character is then created and an analytics event
 * sent. StartNameGenerator wires the UI once, subscribes to the CharacterHandler events and asks
 * for a random name, whose reply sets the syllable indexes. NameChosen asks the server to reserve
 * the name. On success the flow either opens the tribe popup or goes through AdoptMonkey and
 * ConfirmationAccepted to CreateCharacter, whose OnCharacterData reply hands off to
 * CustomizationGUI. On failure the server's suggestions fill the choice buttons, and
 * AlternativeChoice creates the character from one of them.
 */
using UnityEngine;
using A2m.Analytics;
using System;
using System.Collections.Generic;
using System.Globalization;
using A2m.Server;

/// <summary>
/// The current name lives in two places that must agree: _indexSyllable holds the list index of
/// each part and the text of each _syllable button holds the word shown. The popup grids show an
/// eight-entry window of each list, starting at SyllableMenuStarts.
/// </summary>
public class UINameGenerator : MonoBehaviour {
	/// <summary>
	/// This is the size of the window each popup grid shows. Every syllable list read by
	/// UpdateSyllableMenuContents must hold at least this many entries, or the grid fill reads past
	/// the end of the list.
	/// </summary>
	public const int SYLLABLE_COUNT = 8;
	public const int NUM_SYLLABLE_MENUS = 3;
	
	/// <summary>
	/// These are the positions of the first, middle and last parts in the three-element name
	/// arrays, and the menu indexes used by the syllable methods.
	/// </summary>
	public const int NAME_INDEX_FIRST = 0;
	public const int NAME_INDEX_MIDDLE = 1;
	public const int NAME_INDEX_LAST = 2;
	
	public GameObject VisualMonkey;
	
	public AnimationClip MonkeyNormalAnim;
    public AnimationClip Impatient01Anim;
    public AnimationClip Impatient01INAnim;
	public AnimationClip Impatient02Anim;
	public AnimationClip ImpatientOUTAnim; 
    public GameObject Impatient01Sound;
    public GameObject Impatient02Sound;
    public GameObject Impatient02OUTSound;

    public UIButton PirateTribeButton;
    public UIButton VikingTribeButton;
    public UIButton NinjaTribeButton;
    public UIButton WizardTribeButton;
    public UIButton OkTribeButton;
	
	/// <summary>
	/// StartNameGenerator clears these static fields. ConfirmationAccepted sets them to the three
	/// parts and the new character just before CreateCharacter is sent.
	/// </summary>
	public static string SELECTED_FIRST_NAME = string.Empty;
	public static string SELECTED_MIDDLE_NAME = string.Empty;
	public static string SELECTED_LAST_NAME = string.Empty;
	public static CharacterLightData SELECTED_CHARACTER = null;
	
	/// <summary>
	/// Three syllable buttons, one per name part, whose text is the chosen word. The four choice
	/// buttons show server suggestions after a reservation fails.
	/// </summary>
	private UIButton[] _syllable = new UIButton[3];
	private UIButton[] _choices = new UIButton[4];
    
    private CustomizationGUI _customizationGUI;
	
	private UIContainer _exitGameConfirmationContainer;
	private UIButton _exitGameYesButton;
	private UIButton _exitGameNoButton;
	
	/// <summary>
	/// This holds, for each name part, the index into its list from
	/// NamegenSyllablesXML.GetSyllables for the current gender.
	/// </summary>
	private int[] _indexSyllable = new int[3];
    
    private UIContainer _mainContainer;
    private UIContainer _tribeSelectionContainer;
    
	private UILabel _nameLabel;

	private UIContainer _unavailableContainer;
    private UILabel _information;
	/// <summary>
	/// This starts as a localization key and is overwritten with the localized text on the first
	/// StartNameGenerator call.
	/// </summary>
	private string _informationUnavailable = "TAKENNAMEGENERATOR";
	private string _textConfirmation = "CONFIRMATIONNAMEGENERATOR";
    
    private UIContainer _loadingTimer;
	
	private UIButton _randomButton;
	
	private bool _init = false;
    /// <summary>
    /// A nonzero value means a random name arrived and the random button is still blocked. Update
    /// clears it on a later frame.
    /// </summary>
    private float _timeRoll = 0.0f;
    /// <summary>
    /// This pairs with _nextSound: a sound waiting to be played once Time.time passes this value.
    /// </summary>
    private float _soundTime = 0.0f;
    private BodyPart _bodyPart;

	private bool _animationBankLoaded;

    private string _nextSound = string.Empty;
    private string _lastSound = string.Empty;
    /// <summary>
    /// This holds sound objects keyed by tag. PlayAnimSound only acts on tags found here, and
    /// _lastSound names the one currently active.
    /// </summary>
    private Dictionary<string, SoundScript> _animSounds = new Dictionary<string, SoundScript>();
	
	/// <summary>
	/// These are the last suggestions from a failed reservation, each an array of name parts.
	/// AlternativeChoice reads them by the same index as the choice buttons.
	/// </summary>
	private List<string[]> _suggestions = null;
	
	public UIContainer SyllableMenu1;
	public UIContainer SyllableMenu2;
	public UIContainer SyllableMenu3;
	
	/// <summary>
	/// For each menu this holds the list index shown in the first grid row, so a grid row r means
	/// list index start + r.
	/// </summary>
	private int[] SyllableMenuStarts = new int[NUM_SYLLABLE_MENUS];
	private bool[] SyllableIgnoreNextIndexChange = new bool[NUM_SYLLABLE_MENUS];
	/// <summary>
	/// This tracks which popups are open, so that calling ToggleSyllableMenu twice with the same
	/// index opens and then closes it.
	/// </summary>
	private bool[] SyllableMenuOpen = new bool[NUM_SYLLABLE_MENUS];

	private UISelectionGrid SyllableGrid1;
	private UISelectionGrid SyllableGrid2;
	private UISelectionGrid SyllableGrid3;

    private int oldDepth;
    private UIContainer parentContainer;

    /// <summary>
    /// Wiring runs only on the first call; every call subscribes to the server replies, reshows the
    /// screen, asks the server for a random name and clears the static selection left by an earlier creation.
    /// </summary>
    public void StartNameGenerator()
	{
		// The child lookups and the localization run once. The subscriptions, display, randomizing
		// and reset below happen on every call.
		if(_init == false)
		{
			_init = true;
			
			_mainContainer = GetComponent<UIContainer>();
			
			_customizationGUI = transform.parent.GetComponent<CustomizationGUI>();
			
			for(int i = 0; i < _syllable.Length; i++)
			{
				// For i = 0 the path is "Name/Syllable1/SyllableButton1"; the scene hierarchy must
				// contain all three such paths.
				_syllable[i] = transform.FindChild("Name/Syllable" + (i + 1).ToString() + "/SyllableButton" + (i + 1).ToString()).GetComponent<UIButton>();
			}
			
			for(int i = 0; i < _choices.Length; i++)
			{
				_choices[i] = transform.FindChild("UnavailableContainer/" + "Choice" + i.ToString()).GetComponent<UIButton>();
			}
			
			_unavailableContainer = transform.FindChild("UnavailableContainer").GetComponent<UIContainer>();
			_information = transform.FindChild("UnavailableContainer/Information").GetComponent<UILabel>();
            _tribeSelectionContainer = transform.FindChild("TribeSelectionPopupContainer").GetComponent<UIContainer>();
			
			_randomButton = transform.FindChild("Name/RandomButton").GetComponent<UIButton>();
			
            _loadingTimer = transform.FindChild("LoadingTimer").GetComponent<UIContainer>();
			
			SyllableGrid1 = SyllableMenu1.GetComponentInChildren<UISelectionGrid>();
			// The popups start hidden, which matches the all-false SyllableMenuOpen array.
			SyllableMenu1.SetDisplay(false);
			
			SyllableGrid2 = SyllableMenu2.GetComponentInChildren<UISelectionGrid>();
			SyllableMenu2.SetDisplay(false);
			
			SyllableGrid3 = SyllableMenu3.GetComponentInChildren<UISelectionGrid>();
			SyllableMenu3.SetDisplay(false);
			
			
            // The downloaded BodyPart supplies the hair and head-shape names used by
            // SendGoogleAnalytics, which needs this download to have finished.
            GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(BodyPartDownloaded, null, "BodyPart", false);
			
			// The out parameter replaces each key with its localized text, so this must run only
			// once.
			GameGlobals.LocalizationHandler.GetUIText(_informationUnavailable, out _informationUnavailable);
			GameGlobals.LocalizationHandler.GetUIText(_textConfirmation, out _textConfirmation);
			
            parentContainer = transform.parent.GetComponent<UIContainer>();            
        }
		
        // Removing before adding keeps one subscription per handler even when this method runs
        // again. OnDisable removes them too.
        GameGlobals.CharacterHandler.OnRandomCharacterNameReceived -= OnRandomCharacterNameReceived;
        GameGlobals.CharacterHandler.OnCharacterNameReserved -= OnCharacterNameReserved;
        GameGlobals.CharacterHandler.OnNameReservationFailed -= OnNameReservationFailed;
        GameGlobals.CharacterHandler.OnRandomCharacterNameReceived += OnRandomCharacterNameReceived;
        GameGlobals.CharacterHandler.OnCharacterNameReserved += OnCharacterNameReserved;
        GameGlobals.CharacterHandler.OnNameReservationFailed += OnNameReservationFailed;
		
        _mainContainer.SetDisplay(true);
        // Randomize reads the gender from CustomizationGUI.NewCharacter, so that character must
        // already exist.
        Randomize();
		
        SELECTED_FIRST_NAME = string.Empty;
        SELECTED_MIDDLE_NAME = string.Empty;
        SELECTED_LAST_NAME = string.Empty;

		SELECTED_CHARACTER = null;
	}
	
	/// <summary>
	/// Hide or Show the syllable buttons and the random button
	/// </summary>
	public void SetSyllableButtonsToggleTooltip(bool state)
	{
		foreach(UIButton button in _syllable)
		{
			button.TriggerTooltip = state;
			button.enabled = state;
			button.SetDisplay(state);
		}
		
		_randomButton.TriggerTooltip = state;
		_randomButton.enabled = state;
		_randomButton.SetDisplay(state);
	}
    
    private void Update()
    {
        if (_init)
        {
            // _timeRoll is set to the receipt time, so the check first passes on a later frame.
            // The random button is then unblocked and the create sound plays.
            if (_timeRoll != 0.0f && _timeRoll < Time.time)
            {
                _timeRoll = 0.0f;
                BlockPlayerActions(false);

                SendMessageUpwards("PlaySound", "OnCreate", SendMessageOptions.DontRequireReceiver);
            }

            // This plays the sound scheduled by PlayAnimSound(tag, wait) once its delay has
            // passed, then clears the pending entry.
            if (_nextSound != string.Empty && _soundTime < Time.time)
            {
                PlayAnimSound(_nextSound);
                _nextSound = string.Empty;
                _soundTime = 0.0f;
            }

			// Once both animation banks report loaded, the flag latches true and the bank checks
			// stop.
			if (!_animationBankLoaded &&
			    GameFlow.AnimationBankManager.IsBankLoaded("AnimationBank_Main") &&
				GameFlow.AnimationBankManager.IsBankLoaded("AnimationBank_Use"))
			{
				_animationBankLoaded = true;
			}
        }
    }

    public void SetTribe(string strTribe)
    {
        // Enum.Parse throws if the string is not a TribeType member name.
        TribeType eTribe = (TribeType)System.Enum.Parse(typeof(TribeType), strTribe);
        // Only the button of the chosen tribe is shown as selected.
        VikingTribeButton.ButtonSelection(eTribe == TribeType.VIKING);
        PirateTribeButton.ButtonSelection(eTribe == TribeType.PIRATE);
        NinjaTribeButton.ButtonSelection(eTribe == TribeType.NINJA);
        WizardTribeButton.ButtonSelection(eTribe == TribeType.WIZARD);
        _customizationGUI.customizationUI.SetTribe(strTribe);
        // The OK button hidden by ShowTribeSelectPopup appears only after a tribe has been picked.
        OkTribeButton.SetDisplay(true);
        OkTribeButton.enabled = true;
    }

	public void Randomize()
	{     
		// Gender 0 is male and 1 is female, the same mapping NameChosen uses.
		Randomize(IsMale() ? 0 : 1 );
	}
	
	public void Randomize(int gender)
	{
		// The reply arrives through OnRandomCharacterNameReceived. Until then the random button
		// stays disabled, so a second request can't be sent.
		GameGlobals.CharacterHandler.GetRandomCharacterName(gender);
		BlockPlayerActions(true);
	}
	
	private bool IsMale()
	{
		return _customizationGUI.NewCharacter.Gender == 0;
	}

	public void OnRandomCharacterNameReceived(string[] randomName)
	{
		// randomName must have at least three parts. A part not found in the local list gives
		// IndexOf -1, which SetSyllableIndex ignores, so that part keeps its old word.
		for(int i = 0; i < _syllable.Length; i++)
		{
			List<string> syllables = GameFlow.NamegenSyllablesXML.GetSyllables(i, IsMale());
			int indexForRandomlyGeneratedWord = syllables.IndexOf(randomName[i]);
			
			SetSyllableIndex(i, indexForRandomlyGeneratedWord, true);
		}
		
		// This timestamp lets Update unblock the random button on a later frame.
		_timeRoll = Time.time;
	}
	
	public void ToggleSyllableMenu(string strActivateIndex)
	{
		// int.Parse uses the current culture and throws on text that is not a number.
		ToggleSyllableMenu(int.Parse(strActivateIndex));
	}

	public void ToggleSyllableMenu(int activeSyllableIndex)
	{
		// Each menu opens only when it is the requested one and was closed. So a request toggles
		// its own menu and closes the others, and an index outside 0 to 2 closes them all.
		for (int menuIndex = 0; menuIndex < NUM_SYLLABLE_MENUS; ++menuIndex)
		{
			// A failure in one menu is logged and the loop moves on, so the other menus still
			// update.
			try
			{
				UIContainer syllablePopupConatiner = GetSyllablePopupConatiner(menuIndex);
				
				if (syllablePopupConatiner == null)
					continue;
				
				if (Debug.isDebugBuild) Debug.Log("Active is " + activeSyllableIndex + " syllable is " + menuIndex);
				bool activate = (activeSyllableIndex == menuIndex) && !SyllableMenuOpen[menuIndex];
				
				// While the middle or last popup is open, the hand buttons on that side are hidden
				// so they don't overlap it.
				if (menuIndex == 1 && activeSyllableIndex == 1)
					_customizationGUI.customizationUI.ToggleLeftHandButtons(!activate);
					
				if (menuIndex == 2 && activeSyllableIndex == 2)
					_customizationGUI.customizationUI.ToggleRightHandButtons(!activate);

				syllablePopupConatiner.SetDisplay(activate);
				UISelectionGrid selectionGrid = GetSyllablePopupGrid(menuIndex);
				UIBaseComponent[] childs = syllablePopupConatiner.GetComponentsInChildren<UIBaseComponent>();
				
				if (Debug.isDebugBuild) Debug.Log("menu is " + syllablePopupConatiner.name + " child count is " + childs.Length);
				// Each child is shown or hidden to match the container.
				foreach(UIBaseComponent child in childs)
				{
					if (Debug.isDebugBuild) Debug.Log ("Setting display on " + syllablePopupConatiner.name + "'s child to " + child.name);
					child.SetDisplay(activate);
				}
				
				
				SyllableMenuOpen[menuIndex] = activate;
			}
			catch(Exception e)
			{
				Debug.LogError(e.Message);
			}
		}
	}
	
	public void SelectSyllable1Name(int wordIndex)
	{
		SelectSyllableName(0, wordIndex);
	}
	
	public void SelectSyllable2Name(int wordIndex)
	{
		SelectSyllableName(1, wordIndex);
	}
	
	public void SelectSyllable3Name(int wordIndex)
	{
		SelectSyllableName(2, wordIndex);
	}
	
	private void SelectSyllableName(int syllableIndex, int wordIndex)
	{
		if (Debug.isDebugBuild) Debug.Log("Setting SelectSyllable" + syllableIndex + "Name " + wordIndex);
		// wordIndex is a grid row, so it is shifted by the window start. With start 5, clicking
		// row 2 selects list index 7.
		int indexInContent = SyllableMenuStarts[syllableIndex];
		// Passing false keeps the window where the player scrolled it.
		SetSyllableIndex(syllableIndex, indexInContent + wordIndex, false);
		UIContainer syllablePopupConatiner = GetSyllablePopupConatiner(syllableIndex);
		
		if (syllablePopupConatiner == null)
		{
			Debug.Log("Menu not found Setting SelectSyllable" + syllableIndex + "Name " + wordIndex);
			return;
		}
		
		// The menu was open for this selection, so the toggle closes it.
		ToggleSyllableMenu(syllableIndex);
		if (Debug.isDebugBuild) Debug.Log("Done Setting SelectSyllable" + syllableIndex + "Name " + wordIndex);
		
	}
	
	private void SetSyllableIndex(int syllableIndex, int wordIndex, bool updateMenuContents)
	{
		List<string> syllables = GameFlow.NamegenSyllablesXML.GetSyllables(syllableIndex, IsMale());
		
		// -1 comes from a failed IndexOf in OnRandomCharacterNameReceived and leaves the part
		// unchanged.
		if (wordIndex == -1)
		{
			if (Debug.isDebugBuild) Debug.Log ("syllable=" + syllableIndex+ " name=" + wordIndex + " not found");
			return;
		}
		
		_indexSyllable[syllableIndex] = wordIndex;
		if (Debug.isDebugBuild) Debug.Log ("syllable=" + syllableIndex+ " name=" + syllables[wordIndex] + " index=" + wordIndex);
		// The button text is kept in step with _indexSyllable, because other methods read the name
		// back from the button text.
		_syllable[syllableIndex].Content.text = syllables[wordIndex];
		if(updateMenuContents)
			UpdateSyllableMenuContents(syllableIndex, true);
	}
	
	public void UpdateSyllableMenu1Offset(string offset)
	{
		UpdateSyllableMenuOffset(0, int.Parse(offset));
	}
	
	public void UpdateSyllableMenu2Offset(string offset)
	{
		UpdateSyllableMenuOffset(1, int.Parse(offset));
	}
	
	public void UpdateSyllableMenu3Offset(string offset)
	{
		UpdateSyllableMenuOffset(2, int.Parse(offset));
	}
	
	private void UpdateSyllableMenuOffset(int syllableIndex, int offset)
	{
		// The flag is set for this menu on every scroll.
		SyllableIgnoreNextIndexChange[syllableIndex] = true;
		if (Debug.isDebugBuild) Debug.Log("Updating offset by " + offset);
		List<string> syllables = GameFlow.NamegenSyllablesXML.GetSyllables(syllableIndex, IsMale());
		// The start is clamped so the eight-row window stays inside the list. With 20 entries,
		// start 10 and offset +5, the start becomes 12, not 15.
		SyllableMenuStarts[syllableIndex] = Mathf.Clamp(SyllableMenuStarts[syllableIndex]+offset, 0, syllables.Count-SYLLABLE_COUNT);
		UpdateSyllableMenuContents(syllableIndex, false);
	}

	private void UpdateSyllableMenuContents(int syllableIndex, bool updateStartIndex)
	{
		if (Debug.isDebugBuild) Debug.Log("Updating syllable contents");
		UISelectionGrid selectionGrid = GetSyllablePopupGrid(syllableIndex);
		
		if(selectionGrid == null) return;
		
			
		List<string> syllables = GameFlow.NamegenSyllablesXML.GetSyllables(syllableIndex, IsMale());
		
		// The whole window is rebuilt on each call.
		GUIContent[] syllableContents = new GUIContent[SYLLABLE_COUNT];
			int wordIndex = _indexSyllable[syllableIndex];
			
			if (updateStartIndex)
				SyllableMenuStarts[syllableIndex] = Mathf.Clamp(wordIndex - (SYLLABLE_COUNT-1), 0, syllables.Count-1);
			
			int start = SyllableMenuStarts[syllableIndex];
			// After a scroll the selected word may lie outside the window. The highlight then sits
			// on the nearest edge row, for example index 3 with start 12 gives row 0.
			int selectedIndex = Mathf.Clamp(wordIndex - start, 0, SYLLABLE_COUNT-1);
			for (int i=0; i< SYLLABLE_COUNT; ++i)
			{
				syllableContents[i] = new GUIContent(syllables[start + i]);
			}
		if (Debug.isDebugBuild) Debug.Log("Doen updating syllable contents");
		selectionGrid.Content = syllableContents;
		selectionGrid.SetIndex(selectedIndex);
	}
	
	/// <summary>
	/// Indexes 0 to 2 map to the three popups. Any other index returns null, which the callers
	/// check.
	/// </summary>
	private UIContainer GetSyllablePopupConatiner(int index)
	{
		switch (index)
		{
			case 0:
				return SyllableMenu1;
				
			case 1:
				return SyllableMenu2;
							
			case 2:
				return SyllableMenu3;
		}
		
		return null;
	}
	
	private UISelectionGrid GetSyllablePopupGrid(int index)
	{
		switch (index)
		{
			case 0:
				return SyllableGrid1;
				
			case 1:
				return SyllableGrid2;
							
			case 2:
				return SyllableGrid3;
		}
		
		return null;
	} 
	
	private void NameChosen()
	{
		// This sends the three current parts and the gender. The reply comes back as
		// OnCharacterNameReserved or OnNameReservationFailed, and each of them hides the loading
		// timer.
		GameGlobals.CharacterHandler.ReserveCharacterName(IsMale() ? 0 : 1, GetCharacterName());
        _loadingTimer.SetDisplay(true);
	}

    private void OnCharacterNameReserved()
    {
        _loadingTimer.SetDisplay(false);

        // The tribe is read from the UICustomization under the parent, where the player set it.
        TribeType tribe = transform.parent.gameObject.GetComponentInChildren<UICustomization>().tribeSelection;

        // Without a valid tribe the character is not created yet and the tribe popup is shown
        // instead.
        if (!CustomizationGUI.IsValidTribe(tribe))
        {
            ShowTribeSelectPopup();
            return;
        }

        AdoptMonkey();
    }

    private void ShowTribeSelectPopup()
    {
        // Other customization windows are closed first so they don't stay open behind the tribe
        // popup.
        _customizationGUI.customizationUI.CloseAllCustomizationWindows();
        _tribeSelectionContainer.SetDisplay(true);

        VikingTribeButton.enabled = true;
        PirateTribeButton.enabled = true;
        NinjaTribeButton.enabled = true;
        WizardTribeButton.enabled = true;

        // The OK button stays hidden and disabled until SetTribe records a choice.
        OkTribeButton.SetDisplay(false);
        OkTribeButton.enabled = false;
    }

    public void DismissTribeSelection()
    {
        _tribeSelectionContainer.SetDisplay(false);

        VikingTribeButton.enabled = false;
        PirateTribeButton.enabled = false;
        NinjaTribeButton.enabled = false;
        WizardTribeButton.enabled = false;

		// The tribe buttons and OK are disabled along with the popup, so hidden buttons can't be
		// clicked.
		OkTribeButton.SetDisplay(false);
		OkTribeButton.enabled = false;
    }

    private void AdoptMonkey()
    {
		_loadingTimer.SetDisplay(true);
		// This runs the accepting branch directly, so creation starts right after a successful
		// reservation.
		ConfirmationAccepted("true");

        SendMessageUpwards("PlaySound", "OnOpenWindow", SendMessageOptions.DontRequireReceiver);
    }
	
	private void ConfirmationAccepted(string answer)
	{
		// bool.Parse accepts "true" or "false" in any case and throws on anything else.
		bool confirmation = bool.Parse(answer);

        if (confirmation)
        {
            _tribeSelectionContainer.SetDisplay(false);

            UICustomization customization = transform.parent.gameObject.GetComponentInChildren<UICustomization>();
            TribeType tribe = customization.tribeSelection;

            SendMessageUpwards("PlaySound", "OnPlay", SendMessageOptions.DontRequireReceiver);

            // This subscribes before the request so the reply is caught. OnCharacterData removes
            // it after one reply, and OnNameReservationFailed removes it too.
            GameGlobals.CharacterHandler.OnCharacterData += OnCharacterData;

            // The parts are joined with no separator; parts "Ab", "Cd" and "Ef" give "AbCdEf".
            _customizationGUI.NewCharacter.Name = _syllable[0].Content.text + _syllable[1].Content.text + _syllable[2].Content.text;

            SELECTED_FIRST_NAME = _syllable[0].Content.text;
            SELECTED_MIDDLE_NAME = _syllable[1].Content.text;
            SELECTED_LAST_NAME = _syllable[2].Content.text;

			SELECTED_CHARACTER = _customizationGUI.NewCharacter;

            if(Debug.isDebugBuild)
            {
                foreach(KeyValuePair<CustomDataProperties, int> prop in _customizationGUI.NewCharacter.Customization.Properties)
                {
                    Debug.Log("prop " + prop.Key + ": " + prop.Value);
                }

                foreach (KeyValuePair<CustomDataProperties, CharacterCustomData.Color> color in _customizationGUI.NewCharacter.Customization.Colors)
                {
                    Debug.Log("color " + color.Key + ": " + color.Value);
                }

                Debug.Log ("tribe is " + tribe + " " + (int)tribe);
            }


            GameGlobals.CharacterHandler.CreateCharacter(_syllable[0].Content.text, _syllable[1].Content.text, _syllable[2].Content.text, _customizationGUI.NewCharacter, tribe);

            _loadingTimer.SetDisplay(true);
			
            // Every AudioSource in the scene is stopped once creation has been requested.
            AudioSource[] sources = FindObjectsOfType(typeof(AudioSource)) as AudioSource[];
            foreach (AudioSource as0 in sources)
            {
                as0.Stop();
            }

            int[] indexArrow = customization._indexArrow; 
            // Analytics errors are only logged, so creation carries on even if the event fails.
            try
            {
                Analytics.CharacterCreation.CreateCharacter(_customizationGUI.NewCharacter.Gender, indexArrow, tribe);
            }
            catch (Exception e)
            {
                Debug.LogWarning("Error sending analytics event: " + e);
            }


            if (Debug.isDebugBuild)
            {
                Debug.Log("=================================== GameFlow.MusicOff : " + GameFlow.MusicOff);
            }
        }
        else
        {
            SendMessageUpwards("PlaySound", "OnSelect", SendMessageOptions.DontRequireReceiver);
        }

        UIContainer mainMenuContainer = GetComponent<UIContainer>();
        // This runs on both branches so the parent container refreshes its children.
        parentContainer.UpdateChilds();
    }
	
	private void OnNameReservationFailed(string reason, List<string[]> nameSuggestions)
	{
        _loadingTimer.SetDisplay(false);
		
        // The reply handler is removed so no creation reply is handled after this failure.
        GameGlobals.CharacterHandler.OnCharacterData -= OnCharacterData;
		
		_information.SetText(_informationUnavailable);
		
        _unavailableContainer.SetDisplay(true);
		
		_suggestions = nameSuggestions;
		// The four buttons are filled from the suggestions in order. Each suggestion's parts are
		// joined with no separator. Buttons beyond the suggestion count, or with an empty joined
		// name, are cleared and disabled.
		for (int i=0; i<_choices.Length; ++i)
		{
			string name = i < nameSuggestions.Count ? string.Join(string.Empty, nameSuggestions[i]) : string.Empty;
			_choices[i].SetEnableUI(!string.IsNullOrEmpty(name));
			_choices[i].Content.text = name;
		}
	}

    private void AlternativeChoice(string indexChoice)
    {
		// The index is parsed with the invariant culture.
		int choice = int.Parse(indexChoice, CultureInfo.InvariantCulture);
		// An index of 4 or more cancels with a select sound instead of creating a character. The
		// popup is hidden in both cases.
		if (choice < _choices.Length) {
			SendMessageUpwards ("PlaySound", "OnPlay", SendMessageOptions.DontRequireReceiver);
			_customizationGUI.NewCharacter.Name = _choices [choice].Content.text;
            
			UICustomization customization = transform.parent.gameObject.GetComponentInChildren<UICustomization> ();
			TribeType tribe = customization.tribeSelection;

			GameGlobals.CharacterHandler.OnCharacterData += OnCharacterData;

			// Each stored suggestion must have at least three parts; they are sent as the first,
			// middle and last names.
			GameGlobals.CharacterHandler.CreateCharacter (_suggestions [choice] [0], _suggestions [choice] [1], _suggestions [choice] [2], _customizationGUI.NewCharacter, tribe);

			_loadingTimer.SetDisplay (true);
		} else {
			SendMessageUpwards("PlaySound", "OnSelect", SendMessageOptions.DontRequireReceiver);
		}

        _unavailableContainer.SetDisplay(false);
    }

    private void OnCharacterData(int userId, SyncedPlayer player, CharacterLightData characterLightData, string levelName)
	{
		// The handler is removed first, so it runs once for each creation request.
		GameGlobals.CharacterHandler.OnCharacterData -= OnCharacterData;
		_customizationGUI.OnCharacterData(userId, player, characterLightData, levelName);

        SendGoogleAnalytics();
	}


	private string[] GetCharacterName()
	{
		// The parts come from the button texts in first, middle, last order.
		string[] name = new string[3];
		name[0] = _syllable[0].Content.text;
		name[1] = _syllable[1].Content.text;
		name[2] = _syllable[2].Content.text;
		
		return name;
	}


	private void SendGoogleAnalytics()
	{
		// Gender 0 is logged as "Male" and anything else as "Female".
		string gender = _customizationGUI.NewCharacter.Gender == 0 ? "Male" : "Female";
		
		UICustomization customization = transform.parent.GetComponentInChildren<UICustomization>();
		// The tribe entry in the event is always this empty string.
		string tribe = string.Empty;

        int hairIndex = _customizationGUI.NewCharacter.Customization.GetValue(CustomDataProperties.HAIRTYPE);
        string hair = "None";

        // The hair index selects a name from the array for the character's gender. An index past
        // the end leaves "None". _bodyPart must already be set by BodyPartDownloaded.
        if (_customizationGUI.NewCharacter.Gender == 0)
        {
            if (_bodyPart.HairMale.Length > hairIndex)
            {
                hair = _bodyPart.HairMale[hairIndex];
            }
        }
        else
        {
            if (_bodyPart.HairFemale.Length > hairIndex)
            {
                hair = _bodyPart.HairFemale[hairIndex];
            }
        }

        // The head-shape index is looked up the same way, and its name is sent in the hairShape
        // slot.
        int hairShapeIndex = _customizationGUI.NewCharacter.Customization.GetValue(CustomDataProperties.HEADTYPE);
        string hairShape = "None";


        if (_customizationGUI.NewCharacter.Gender == 0)
        {
            if (_bodyPart.HeadShapeMale.Length > hairShapeIndex)
            {
                hairShape = _bodyPart.HeadShapeMale[hairShapeIndex];
            }
        }
        else
        {
            if (_bodyPart.HeadShapeFemale.Length > hairShapeIndex)
            {
                hairShape = _bodyPart.HeadShapeFemale[hairShapeIndex];
            }
        }
        
		// The event carries four values from the login info, then gender, tribe, hair and head
		// shape, in that order.
		Omniture.LogOmniture("MQStats.avatarCreated", new object[] { GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.UID],
																	GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.LOCALE],
																	GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.NETWORK],
																	GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.IGA],
																	gender, tribe, hair, hairShape });
	}
    
    private void UpClick(string indexString)
    {
        // indexString must parse to 0, 1 or 2, or the array access throws.
        int index = int.Parse(indexString, CultureInfo.InvariantCulture);
        _indexSyllable[index]--;
        
        // Stepping back from 0 wraps to the last entry. The second branch resets an index that is
        // past the end of the current list to 0.
        if (_indexSyllable[index] < 0)
        {
            _indexSyllable[index] = GameFlow.NamegenSyllablesXML.GetSyllables(index, IsMale()).Count - 1;
        }
        else if (_indexSyllable[index] >= GameFlow.NamegenSyllablesXML.GetSyllables(index, IsMale()).Count)
        {
            _indexSyllable[index] = 0;
        }

        _syllable[index].Content.text = GameFlow.NamegenSyllablesXML.GetSyllables(index, IsMale())[_indexSyllable[index]];
        
        SendMessageUpwards("PlaySound", "OnSelect", SendMessageOptions.DontRequireReceiver);

        // The impatience animation starts only when neither of its clips is playing, so repeated
        // clicks don't restart it. Its sound is scheduled to start after the intro clip ends.
        if (!_customizationGUI.Avatar.animation.IsPlaying("impatient01") && !_customizationGUI.Avatar.animation.IsPlaying("impatientIn"))
        {
            _customizationGUI.Avatar.animation.Play("impatientIn");
            _customizationGUI.Avatar.animation.PlayQueued("impatient01");

            PlayAnimSound("impatient01", _customizationGUI.Avatar.animation["impatientIn"].length);
        }
    }

    private void DownClick(string indexString)
    {
        int index = int.Parse(indexString, CultureInfo.InvariantCulture);

        // Stepping forward from the last entry, index Count-1, reaches Count and wraps to 0.
        _indexSyllable[index]++;
        if (_indexSyllable[index] < 0)
        {
            _indexSyllable[index] = GameFlow.NamegenSyllablesXML.GetSyllables(index, IsMale()).Count - 1;
        }
        else if (_indexSyllable[index] >= GameFlow.NamegenSyllablesXML.GetSyllables(index, IsMale()).Count)
        {
            _indexSyllable[index] = 0;
        }

        _syllable[index].Content.text = GameFlow.NamegenSyllablesXML.GetSyllables(index, IsMale())[_indexSyllable[index]];

        SendMessageUpwards("PlaySound", "OnSelect", SendMessageOptions.DontRequireReceiver);

        // The same impatience animation and delayed sound are triggered as in UpClick.
        if (!_customizationGUI.Avatar.animation.IsPlaying("impatient01") && !_customizationGUI.Avatar.animation.IsPlaying("impatientIn"))
        {
            _customizationGUI.Avatar.animation.Play("impatientIn");
            _customizationGUI.Avatar.animation.PlayQueued("impatient01");

            PlayAnimSound("impatient01", _customizationGUI.Avatar.animation["impatientIn"].length);
        }
    }

    private void BlockPlayerActions(bool blockActions)
    {
        // Only the random button is blocked. The syllable buttons stay usable while a random name
        // is pending.
        _randomButton.SetEnableUI(!blockActions);
    }

    private void BodyPartDownloaded(string prefabName, object data)
    {
        // The bundle is looked up by the name given to the download, "BodyPart".
        AssetBundleDownload download = GameFlow.SceneData.AssetBundleObjects[prefabName];
        GameObject go = (GameObject)download.GetMainAsset();
        _bodyPart = go.GetComponent<BodyPart>();
    }

    public void PlayAnimSound(string soundTag)
    {
        // The sound that was active is deactivated before the new one starts, so only one plays at
        // a time. Repeating the same tag restarts it.
        if (_animSounds.ContainsKey(soundTag))
        {
            if (_lastSound != string.Empty)
                _animSounds[_lastSound].Deactivate();

            _animSounds[soundTag].Activate();
            _lastSound = soundTag;
        }
        else
        {
            // An unknown tag stops the active sound and plays nothing.
            if (_lastSound != string.Empty)
            {
                _animSounds[_lastSound].Deactivate();
                _lastSound = string.Empty;
            }
        }
    }

    public void PlayAnimSound(string soundTag, float timeWaiting)
    {
        // Only one sound can be pending, so a later call replaces an earlier one. Unknown tags are
        // ignored.
        if (_animSounds.ContainsKey(soundTag))
        {
            _nextSound = soundTag;
            _soundTime = timeWaiting + Time.time;
        }
    }
    
	private void OnApplicationQuit()
	{
		// The same three handlers are removed as in OnDisable.
		GameGlobals.CharacterHandler.OnRandomCharacterNameReceived -= OnRandomCharacterNameReceived;
        GameGlobals.CharacterHandler.OnCharacterNameReserved -= OnCharacterNameReserved;
		GameGlobals.CharacterHandler.OnNameReservationFailed -= OnNameReservationFailed;
	}
	
	/// <summary>
	/// Handlers come off when the screen is disabled, and are added again on each
	/// StartNameGenerator call, so a reshown screen receives server replies.
	/// </summary>
	private void OnDisable()
	{
		GameGlobals.CharacterHandler.OnRandomCharacterNameReceived -= OnRandomCharacterNameReceived;
        GameGlobals.CharacterHandler.OnCharacterNameReserved -= OnCharacterNameReserved;
		GameGlobals.CharacterHandler.OnNameReservationFailed -= OnNameReservationFailed;
	}
}
