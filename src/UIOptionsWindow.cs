/*
 * Runs an options window with four cycling settings (graphics quality, music, sound effects,
 * voice) and stores them per account in PlayerPrefs. The current choices live in static fields, so
 * the static ApplySettings can reload and apply them without an open window. Start loads them,
 * snapshots them and fills labels and tooltip texts through InitOption. Clicks go through
 * UpdateAfterClick, which wraps the index and relabels. AcceptChanges saves only what differs from
 * the snapshot, then ApplySettings pushes the values into GameFlow.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

[AddComponentMenu("UI/HUD/Windows/Others/UIOptionsWindow")]
public class UIOptionsWindow : MonoBehaviour, IInspectable
{
	public enum DraraRexQualitySettingsLow
	{		
		Low = 0,
		Count
	}
	
	/// <summary>
	/// The order Low, Medium, High, Auto matches the four-entry quality lists built in Start, so a
	/// stored index is also a value of this enum; Auto is 3 and is the stored default.
	/// </summary>
	public enum DraraRexQualitySettingsFull
	{			
		Low = 0,
		Medium,
		High,
		Auto,
		Count
	}


	#region Quality
	private static string[] _qualitySettings;
	private static int _currentQualityLevel = 0;
	/// <summary>
	/// Read once at class initialisation, where int.Parse throws if the property is not an integer.
	/// A non-negative value overrides the stored quality until AcceptChanges sets it to -1.
	/// </summary>
	private static int _presetQuality = int.Parse(Configuration.GetProperty("setting.quality"));
	private static string[] uiNameOfQualitySettings;
	private static string[] namesFromUiNameOfQualitySettings;
	private static string[] descriptionFromUiNameOfQualitySettings;
	/// <summary>
	/// {0} is filled by GetPlayerPrefsAccountTag, giving for example
	/// "game.account.settings.quality" before character info exists.
	/// </summary>
	private static string _playerPrefVisualQuality = "game.{0}.settings.quality";
	
	/// <summary>
	/// Snapshot taken in Start; AcceptChanges compares against it to decide whether to save.
	/// </summary>
	private int _initialeQualitySettings;
	private Dictionary<string, string> _localizedQualitySymbols;
	private UILabel _qualitySettingsLabel;
	#endregion

	// Additional settings.
	#region Music
	
	private enum MusicSettings
	{
		On = 0,
		Off = 1,
		Count
	}
	
	private static int _currentMusic = 0;
	private static string[] _musicSettings = new string[]{"OptionsMenuMusicOn", "OptionsMenuMusicOff"};
	private static string[] uiNameOfMusicSettings =
	    new string[] {"INSP_Music_On", "INSP_Music_Off"};
	/// <summary>
	/// Filled by InitOption with the localised tooltip name and description for each entry of
	/// uiNameOfMusicSettings.
	/// </summary>
	private static string[] namesFromUiNameOfMusicSettings = new string[uiNameOfMusicSettings.Length];
	private static string[] descriptionFromUiNameOfMusicSettings = new string[uiNameOfMusicSettings.Length];
	private static string _playerPrefMusicSound = "game.{0}.settings.volume";
	
	
	private int _initialeMusicSettings;
	private Dictionary<string, string> _localizedMusicSymbols;
	private UILabel _musicSettingsLabel;
	
	
	#endregion
	
	#region SFX
	
	private enum SFXSettings
	{
		On = 0,
		Off = 1,
		Count
	}
	
	private static int _currentSFX = 0;
	private static string[] _SFXSettings = new string[]{"OptionsMenuSFXOn", "OptionsMenuSFXOff"};
		
	private static string[] uiNameOfSFXSettings =
	    new string[] {"INSP_SFX_On", "INSP_SFX_Off"};
	private static string[] namesFromUiNameOfSFXSettings = new string[uiNameOfSFXSettings.Length];
	private static string[] descriptionFromUiNameOfSFXSettings = new string[uiNameOfSFXSettings.Length];
	private static string _playerPrefSFXSound = "game.{0}.settings.SFX";
	
	
	private int _initialeSFXSettings;
	private Dictionary<string, string> _localizedSFXSymbols;
	private UILabel _SFXSettingsLabel;
	#endregion
	
	#region VO
	
	private enum VOSettings
	{
		On = 0,
		Off = 1,
		Count
	}
	
	private static int _currentVO = 0;
	private static string[] _VOSettings = new string[]{"OptionsMenuVOOn", "OptionsMenuVOOff"};
		
	private static string[] uiNameOfVOSettings =
	    new string[] {"INSP_VO_On", "INSP_VO_Off"};
	private static string[] namesFromUiNameOfVOSettings = new string[uiNameOfVOSettings.Length];
	private static string[] descriptionFromUiNameOfVOSettings = new string[uiNameOfVOSettings.Length];
	private static string _playerPrefVOSound = "game.{0}.settings.VO";
	
	
	private int _initialeVOSettings;
	private Dictionary<string, string> _localizedVOSymbols;
	private UILabel _VOSettingsLabel;

	#endregion
		
	void IInspectable.PreProcessInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
	{
	}
	
	void IInspectable.UpdateInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
	{
	}
	
	// Use this for initialization
	private void Start() {
		//Init Quality settings stuff
		if (Configuration.GetQualitySettingsMaximum() == 0)
		{
			// Maxima 0 and 1 both get a single low entry, so cycling the quality control always
			// wraps back to index 0.
			_qualitySettings = new string[]{"OptionsMenuQualityFast"};
			uiNameOfQualitySettings = new string[]{
	            "INSP_Visual_Low"
			};
		}
		else if (Configuration.GetQualitySettingsMaximum() == 1)
		{
			_qualitySettings = new string[]{"OptionsMenuQualityFast"};
			uiNameOfQualitySettings = new string[]{
				"INSP_Visual_Low"
			};
		}
		else
		{
			_qualitySettings = new string[]{"OptionsMenuQualityFast", "OptionsMenuQualityGood", "OptionsMenuQualityBeautiful", "OptionsMenuQualityAuto"};
			uiNameOfQualitySettings = new string[]{
				"INSP_Visual_Low",
				"INSP_Visual_Med",
				"INSP_Visual_High",
				"INSP_Visual_Auto"
			};
		}

		// Sized here because the quality list length depends on the configured maximum.
		namesFromUiNameOfQualitySettings = new string[uiNameOfQualitySettings.Length];
		descriptionFromUiNameOfQualitySettings = new string[uiNameOfQualitySettings.Length];
		
		// Loads all four current values from PlayerPrefs before the snapshots below. When more
		// than two levels are allowed, a non-negative preset replaces the stored quality.
		ReadConfigQualityLevel();
		if (Configuration.GetQualitySettingsMaximum() > 1)
		{
			if (_presetQuality >= 0)
			{
				_currentQualityLevel = _presetQuality;
			}
		}
		_initialeQualitySettings  = _currentQualityLevel;
		

		//Init Music stuff
		_initialeMusicSettings = _currentMusic;
		
		//Init SFX stuff
		_initialeSFXSettings = _currentSFX;
		
		//Init VO stuff
		_initialeVOSettings = _currentVO;
		
		InitOption(ref _localizedQualitySymbols, ref _qualitySettings, "QualitySettings", ref _qualitySettingsLabel, _currentQualityLevel, ref uiNameOfQualitySettings, ref namesFromUiNameOfQualitySettings, ref descriptionFromUiNameOfQualitySettings);
		InitOption(ref _localizedMusicSymbols, ref _musicSettings, "MusicSettings", ref _musicSettingsLabel, _currentMusic, ref uiNameOfMusicSettings, ref namesFromUiNameOfMusicSettings, ref descriptionFromUiNameOfMusicSettings);
		InitOption(ref _localizedSFXSymbols, ref _SFXSettings, "SFXSettings", ref _SFXSettingsLabel, _currentSFX, ref uiNameOfSFXSettings, ref namesFromUiNameOfSFXSettings, ref descriptionFromUiNameOfSFXSettings);
		InitOption(ref _localizedVOSymbols, ref _VOSettings, "VOSettings", ref _VOSettingsLabel, _currentVO, ref uiNameOfVOSettings, ref namesFromUiNameOfVOSettings, ref descriptionFromUiNameOfVOSettings);
		
		// Greys out and blocks the bug report button for players in the newbie zone or on
		// unregistered characters (or before a character is chosen).
		if (GameFlow.HUDWindow.PlayerInNewbZone || GameGlobals.CharacterInfos.PlayerInfos == null ||
			!GameGlobals.CharacterInfos.PlayerInfos.Character.Registered)
		{
			// A missing button is skipped, but a found one is used as if it carries both UIButton
			// and UIInspector.
			Transform reportBtn = this.transform.FindChild("Background/ReportBugButton");
			if (reportBtn != null)
			{
				UIButton buttonComponent = reportBtn.GetComponent<UIButton>();
				UIInspector inspectComponent = reportBtn.GetComponent<UIInspector>();
				// Switches the tooltip to the deactivated text key; the next lines grey the text
				// and block input.
				inspectComponent.InspectName = _inspectDeactivated;
				buttonComponent.Style.normal.textColor = Color.grey;
				buttonComponent.SetEnableUI(false);
				buttonComponent.InteractionBlocked = true;
			}
		}
	}
	
	private string _inspectDeactivated = "INSP_Submit_Bug_Deactivated";
	
	
	/// <summary>
	/// Builds a dictionary with one empty-string entry per possible value and lets the localisation
	/// handler fill it by reference. The label shows the current value's text only when that lookup
	/// succeeds. A name and description per tooltip key then go into the arrays
	/// PostProcessInspectorContent reads. Values must be distinct, since Dictionary.Add throws on a
	/// duplicate, and currentLevel must index possibleValues.
	/// </summary>
	private void InitOption(ref Dictionary<string, string> localizedDict, ref string[] possibleValues, string labelName, ref UILabel label, int currentLevel, ref string[] uiNameOfSettings, ref string[] namesFromUiNameOfSettings, ref string[] descriptionFromUiNameOfSettings)
	{
		localizedDict = new Dictionary<string, string>();
		foreach (string optionValue in possibleValues)
		{
			localizedDict.Add(optionValue, string.Empty);
		}
		label = this.transform.FindChild("Background").FindChild(labelName).GetComponent<UILabel>();
		if (GameGlobals.LocalizationHandler.GetUIText(ref localizedDict))
			label.SetText(localizedDict[possibleValues[currentLevel]]);
		
		for (int i = 0; i < uiNameOfSettings.Length; ++i)
		{
			GameGlobals.LocalizationHandler.GetUIText(uiNameOfSettings[i], out namesFromUiNameOfSettings[i], out descriptionFromUiNameOfSettings[i]);
		}
	}

	/// <summary>
	/// Each of the four handlers passes the click data with its own static index, list, label and
	/// dictionary; the ref parameter writes the new index straight into the static field.
	/// </summary>
	private void QualityUpdate(string data)
	{
		UpdateAfterClick(data, ref _currentQualityLevel, _qualitySettings, _qualitySettingsLabel, _localizedQualitySymbols);
	}

	private void VolumeUpdate(string data)
	{
		UpdateAfterClick(data, ref _currentMusic, _musicSettings, _musicSettingsLabel, _localizedMusicSymbols);
	}
	
	private void SFXUpdate(string data)
	{
		UpdateAfterClick(data, ref _currentSFX, _SFXSettings, _SFXSettingsLabel, _localizedSFXSymbols);
	}
	
	private void VOUpdate(string data)
	{
		UpdateAfterClick(data, ref _currentVO, _VOSettings, _VOSettingsLabel, _localizedVOSymbols);
	}
	
	/// <summary>
	/// Other data leaves the index unchanged but still wraps and relabels. With four quality
	/// values, Next from 3 gives 4, which wraps to 0; Previous from 0 gives -1, which wraps to 3.
	/// With one value, both end at 0.
	/// </summary>
	private void UpdateAfterClick(string data, ref int currentLevel, string[] possibleValues, UILabel labelToChange, Dictionary<string, string> localizedDict)
	{
		if (data == "Previous")
		{
			--currentLevel;
		}
		else if (data == "Next")
		{
			++currentLevel;
		}

		if (currentLevel < 0)
		{
			currentLevel = possibleValues.Length - 1;
		}
		else if (currentLevel > (possibleValues.Length - 1))
		{
			currentLevel = 0;
		}
		
		labelToChange.SetText(localizedDict[possibleValues[currentLevel]]);
	}
	
	/// <summary>
	/// Saves only settings whose index differs from the Start snapshot, logging each by its enum
	/// name.
	/// </summary>
	private void AcceptChanges()
	{
		bool requiresApplySettings = false;
		
		if (_initialeQualitySettings != _currentQualityLevel)
		{
			GameFlow.Log("Setting graphics quality to " + (DraraRexQualitySettingsFull)_currentQualityLevel);
			PlayerPrefs.SetInt(String.Format(_playerPrefVisualQuality, GetPlayerPrefsAccountTag()), _currentQualityLevel);
			requiresApplySettings = true;
			GameFlow.Manager.ResetQualitySettingConfirmationOpen();
		}
		
		if (_initialeMusicSettings != _currentMusic)
		{
			GameFlow.Log("Setting volume quality to " + (MusicSettings)_currentMusic);
			PlayerPrefs.SetInt(String.Format(_playerPrefMusicSound, GetPlayerPrefsAccountTag()), _currentMusic);
			requiresApplySettings = true;
		}
		
		if (_initialeSFXSettings != _currentSFX)
		{
			GameFlow.Log("Setting SFX quality to " + (SFXSettings)_currentSFX);
			PlayerPrefs.SetInt(String.Format(_playerPrefSFXSound, GetPlayerPrefsAccountTag()), _currentSFX);
			requiresApplySettings = true;
		}
		
		if (_initialeVOSettings != _currentVO)
		{
			GameFlow.Log("Setting VO quality to " + (VOSettings)_currentVO);
			PlayerPrefs.SetInt(String.Format(_playerPrefVOSound, GetPlayerPrefsAccountTag()), _currentVO);
			requiresApplySettings = true;
		}
		
		if (requiresApplySettings)
		{
			// Clears the configuration preset so the quality just saved is what ApplySettings
			// loads from now on.
			_presetQuality = -1;
			ApplySettings();
		}
		
		GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.OptionsMenu);
	}

	/// <summary>
	/// Does nothing while the player is in the newbie zone; otherwise swaps the options menu for
	/// the bug report menu.
	/// </summary>
	public void OnSubmitBugButtonPressed()
	{
		if(!GameFlow.HUDWindow.PlayerInNewbZone)
		{
			GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.OptionsMenu);
			GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.BugReport);
		}
	}

	public void OnQuitGameButtonPressed()
	{
		GameGlobals.ConnectionManager.Logout();
		
		Application.Quit();
	}
	
	/// <summary>
	/// Re-reads every value from PlayerPrefs first, so the static fields end up with whatever is
	/// stored. Maxima 0 and 1 use the levels GameFlow resolves from "fastest" and "fast". Otherwise
	/// Auto sets automatic mode starting at High, and any other index is cast directly to
	/// GameQualitySettings, so both enums must share the Low, Medium, High order.
	/// </summary>
	static public void ApplySettings()
	{
		ReadConfigQualityLevel();
		if (Configuration.GetQualitySettingsMaximum() > 1)
		{
			if (_presetQuality >= 0)
			{
				_currentQualityLevel = _presetQuality;
			}
		}
		if (Configuration.GetQualitySettingsMaximum() == 0)
		{
			QualitySettings.SetQualityLevel(GameFlow.GetQualityLevel("fastest"));
		}
		else if (Configuration.GetQualitySettingsMaximum() == 1)
		{
			QualitySettings.SetQualityLevel(GameFlow.GetQualityLevel("fast"));
		}
		else if (_currentQualityLevel == (int)(DraraRexQualitySettingsFull.Auto))
		{
			GameFlow.CurrentGameQualitySettingsMode = GameFlow.GameQualitySettingsMode.Auto;
			GameFlow.CurrentGameQualitySettings = GameFlow.GameQualitySettings.High;
		}
		else
		{
			GameFlow.CurrentGameQualitySettingsMode = GameFlow.GameQualitySettingsMode.Manual;
			GameFlow.CurrentGameQualitySettings = (GameFlow.GameQualitySettings) _currentQualityLevel;
		}

		LogFacade.debug(LogFacade.Context.UIOptionWindow, "Set Quality Setting :" + GameFlow.CurrentGameQualitySettings);

		// Index 1 of each toggle means off, so a stored 0 or an absent key, which GetInt reads as
		// 0, leaves the sound on.
		GameFlow.MusicOff = _currentMusic == (int)MusicSettings.Off ? true : false;
		GameFlow.SFXOff = _currentSFX == (int)SFXSettings.Off ? true : false;
		GameFlow.VOOff = _currentVO == (int)VOSettings.Off ? true : false;
		
		GameFlow.Manager.NotifySettingsChanges();
	}

	static private void ReadConfigQualityLevel()
	{
		// Below two allowed levels the quality index is forced to 0, the only entry in the short
		// list.
		if (Configuration.GetQualitySettingsMaximum() < 2)
		{
			_currentQualityLevel = 0;
		}
		else
		{
			// Falls back to Auto when nothing is stored for this account.
			_currentQualityLevel = PlayerPrefs.GetInt(String.Format(_playerPrefVisualQuality, GetPlayerPrefsAccountTag()), (int)DraraRexQualitySettingsFull.Auto);
		}
		_currentMusic = PlayerPrefs.GetInt(String.Format(_playerPrefMusicSound, GetPlayerPrefsAccountTag()));
		_currentSFX = PlayerPrefs.GetInt(String.Format(_playerPrefSFXSound, GetPlayerPrefsAccountTag()));
		_currentVO = PlayerPrefs.GetInt(String.Format(_playerPrefVOSound, GetPlayerPrefsAccountTag()));
	}

	/// <summary>
	/// Uses the user's name once character info is loaded, otherwise the literal "account", so
	/// settings saved before and after that live under different keys.
	/// </summary>
	static public string GetPlayerPrefsAccountTag()
	{
		string account = "account";
		if (GameGlobals.CharacterInfos != null && GameGlobals.CharacterInfos.PlayerInfos != null)
			account = GameGlobals.CharacterInfos.PlayerInfos.User.GetName();
		return account;
	}
	
	
	/// <summary>
	/// The first hovered label in the order quality, music, SFX, VO wins, and its current index
	/// selects the tooltip text; if none is hovered, inspectorInfos is left untouched.
	/// </summary>
	public void PostProcessInspectorContent(ref InspectorDefines.InspectedObjectInfos inspectorInfos)
	{
		if (_qualitySettingsLabel.MouseInsideUI)
		{
			inspectorInfos.InspectedName = namesFromUiNameOfQualitySettings[_currentQualityLevel];
			inspectorInfos.Description = descriptionFromUiNameOfQualitySettings[_currentQualityLevel];
		}
		else if (_musicSettingsLabel.MouseInsideUI)
		{
			inspectorInfos.InspectedName = namesFromUiNameOfMusicSettings[_currentMusic];
			inspectorInfos.Description = descriptionFromUiNameOfMusicSettings[_currentMusic];
		}
		else if (_SFXSettingsLabel.MouseInsideUI)
		{
			inspectorInfos.InspectedName = namesFromUiNameOfSFXSettings[_currentSFX];
			inspectorInfos.Description = descriptionFromUiNameOfSFXSettings[_currentSFX];
		}
		else if (_VOSettingsLabel.MouseInsideUI)
		{
			inspectorInfos.InspectedName = namesFromUiNameOfVOSettings[_currentVO];
			inspectorInfos.Description = descriptionFromUiNameOfVOSettings[_currentVO];
		}
	}
}
