/*
 * Edits resolution, graphics quality, fullscreen and the on-close popup through four dropdowns,
 * keeping pending values until Save copies them to the launcher or Cancel restores the launcher's
 * values. Start must run before DrawFormContents, which uses the pickers Start builds. The
 * Update*Settings methods work before or after Start. Before Start they only set the field that
 * Start reads; after it they must also select the value in the picker. While a dropdown is open,
 * the controls drawn after it, and Save and Cancel, become plain textures.
 */
using System;
using UnityEngine;

public class SettingsMenu : UiForm {
  public Texture2D backgroundNonMember;

  public Rect cancelButtonDimensions;
  public GUIStyle cancelButtonStyle;

  public Rect saveButtonDimensions;
  public GUIStyle saveButtonStyle;

  public Rect accountButtonDimensions;
  public GUIStyle accountButtonStyle;

  public Rect accountSettingsDimensions;
  public GUIStyle accountSettingsStyle;
  public string accountSettingsUrl = "%baseUrl%/en/my-account";

  public GUIStyle dropdownButtonStyle;
  public GUIStyle dropdownListStyle;
  public float dropdownListYOffset;
  public float dropdownScrollbaroffset;
  public float dropdownListHeightModifier;

  public Rect graphicsSettingsDimensions;
  public Rect resolutionSettingsDimensions;
  public Rect fullscreenSettingsDimensions;
  public Rect onGameClosePopupDimensions;
  public string resolution = "1024x768";
  /// <summary>
  /// Index into the Settings.GraphicsQuality values; Start uses it directly as the picker's
  /// selected index, so it must be within that range.
  /// </summary>
  public int graphicsQuality = 3;
  public bool fullscreen = true;
  public bool onGameClosePopup = true;
  public bool isMember = false;
  /// <summary>
  /// Index of the resolution currently chosen; DrawFormContents compares against it to detect a new
  /// choice.
  /// </summary>
  public int currentResolutionIndex = 0;

  private ComboBox graphicsPicker;
  private ComboBox resolutionPicker;
  private ComboBox fullscreenPicker;
  private ComboBox onGameClosePopupPicker;

  public void Start() {
    string currentResolution = ResolutionPicker.GetCurrentResolution();
    string[] resolutions = ResolutionPicker.GetPossibleResolutions();
    Array graphicsQualities = System.Enum.GetValues(typeof(Settings.GraphicsQuality));
    int selectedFullscreenIndex = GetYesNoIndex(fullscreen);
    int selectedOnGameClosePopupIndex = GetYesNoIndex(onGameClosePopup);
    int i = 0;

    GUIContent[] graphicsPickers = new GUIContent[graphicsQualities.Length];
    GUIContent[] resolutionPickers = new GUIContent[resolutions.Length];
    GUIContent[] yesNoPickerItems = { new GUIContent("Yes"), new GUIContent("No") };

    // An empty resolution falls back to the screen's current resolution.
    if(string.IsNullOrEmpty(resolution)) {
      resolution = currentResolution;
    }

    foreach(Settings.GraphicsQuality quality in graphicsQualities) {
      graphicsPickers[i++] = new GUIContent(quality.ToString());
    }
    
    i = 0;
    // The last matching entry wins. If nothing matches, the index keeps its prior value (0 by
    // default). For example, "1920x1080" missing from the list selects item 0 while the resolution
    // field still holds "1920x1080".
    for(; i < resolutions.Length; i++) {
      String res = resolutions[i];
      resolutionPickers[i] = new GUIContent(res);

      if(res == resolution) {
        currentResolutionIndex = i;
      }
    }
    resolutionPicker = new ComboBox(resolutionPickers[currentResolutionIndex],
        resolutionPickers, currentResolutionIndex, "box");
    graphicsPicker = new ComboBox(graphicsPickers[graphicsQuality], graphicsPickers, graphicsQuality, 
        "box");
    // The yes/no lists always put Yes at index 0 and No at index 1, matching GetYesNoIndex and
    // IsYesSelected.
    fullscreenPicker = new ComboBox(yesNoPickerItems[selectedFullscreenIndex], yesNoPickerItems, selectedFullscreenIndex, 
        "box");
    onGameClosePopupPicker = new ComboBox(yesNoPickerItems[selectedOnGameClosePopupIndex], yesNoPickerItems, selectedOnGameClosePopupIndex, 
        "box");
  }

  /// <summary>
  /// Returns false, leaving the field unchanged, when the built picker rejects the index.
  /// </summary>
  public bool UpdateGraphicsSettings(int quality) {
    if(graphicsPicker == null) {
      graphicsQuality = quality;
      return true;
    } else if(graphicsPicker.Select(quality)) {
      graphicsQuality = quality;
      return true;
    }
    return false;
  }

  public bool UpdateResolutionSettings(string resolution) {
    if(resolutionPicker == null) {
      this.resolution = resolution;
      Debug.Log("Succeeded in updating update resolution settings before init to " + resolution);
      return true;
    } else if(resolutionPicker.Select(resolution)) {
      this.resolution = resolution;
      Debug.Log("Succeeded in updating update resolution settings after init to " + resolution);
      return true;
    }
    Debug.Log("Failed to update resolution settings");
    return false;
  }

  public bool UpdateFullscreenSettings(bool fullscreen) {
    if(fullscreenPicker == null) {
      this.fullscreen =  fullscreen;
      return true;
    } else {
      int toSelect = fullscreen ? 0 : 1;
      if(fullscreenPicker.Select(toSelect)) {
        this.fullscreen = fullscreen;
        return true;
      }
    }
    return false;
  }

  public bool UpdateOnGameClosePopupSettings(bool onGameClosePopup) {
    int toSelect = onGameClosePopup ? 0 : 1;
    // Before Start the picker is null, so only the field is set; after Start the value must also
    // select in the picker.
    if(onGameClosePopupPicker == null || onGameClosePopupPicker.Select(toSelect)) {
      Debug.LogError("Setting onGameclosepopup to "+onGameClosePopup);
      this.onGameClosePopup = onGameClosePopup;
      return true;
    } else {
      Debug.LogError("Failed to set onGameclosepopup to "+ onGameClosePopup + ". Was picker null? " + (onGameClosePopupPicker == null));
    }
    return false;
  }

  private bool IsYesSelected(int index)
  {
    return (index == 0);
  }

  private int GetYesNoIndex(bool isYes)
  {
    return isYes ? 0 : 1;
  }

  /// <summary>
  /// Each open flag also includes the pickers drawn after it, in the order resolution, graphics,
  /// fullscreen, popup. For example, if graphics is open, resolution and graphics are still drawn,
  /// while fullscreen, the popup, Save and Cancel become textures.
  /// </summary>
  public override void DrawFormContents() {
    bool resOpen = resolutionPicker.IsOpen;
    bool qualityOpen = (resOpen || graphicsPicker.IsOpen);
    bool fullscreenOpen = (qualityOpen || fullscreenPicker.IsOpen);
    bool onGameClosePopupOpen = (fullscreenOpen || onGameClosePopupPicker.IsOpen);

    if(!uiController.launcher.isMember) {
      background = backgroundNonMember;
    }

    GUI.depth += 4;
    // Cancel pushes the launcher's stored values back into the pickers, so unsaved edits are
    // discarded for the next time the menu opens.
    if(DrawSoftDisableButton(cancelButtonDimensions, cancelButtonStyle, onGameClosePopupOpen)) {
      uiController.launcher.ShowLoggedInForm();
      UpdateOnGameClosePopupSettings (uiController.launcher.onGameClosePopup);
      UpdateFullscreenSettings(uiController.launcher.fullscreen);
      UpdateGraphicsSettings(uiController.launcher.graphicsQuality);
      UpdateResolutionSettings(uiController.launcher.resolution);
    }

    // Save copies the pending values to the launcher before UpdateLocalSettings runs.
    if(DrawSoftDisableButton(saveButtonDimensions, saveButtonStyle, onGameClosePopupOpen)) {
      uiController.launcher.resolution = resolution;
      uiController.launcher.graphicsQuality = graphicsQuality;
      uiController.launcher.fullscreen = fullscreen;
      uiController.launcher.onGameClosePopup = onGameClosePopup;
      uiController.launcher.UpdateLocalSettings();
      uiController.launcher.ShowLoggedInForm();
    }

    // The on-close popup dropdown appears only for members.
    if(uiController.launcher.isMember) {
      GUI.depth += 4;
      if(!fullscreenOpen) {
        onGameClosePopupPicker.Show(onGameClosePopupDimensions, dropdownButtonStyle,
          dropdownListStyle, dropdownListYOffset, dropdownScrollbaroffset, dropdownListHeightModifier, 4.0F);
        onGameClosePopup = IsYesSelected(onGameClosePopupPicker.SelectedItemIndex);
      } else {
        GUI.DrawTexture(onGameClosePopupDimensions, dropdownButtonStyle.normal.background);
      }
    }

    GUI.depth += 4;
    if(!qualityOpen) {
      int selectedFullscreen = fullscreenPicker.Show(fullscreenSettingsDimensions, dropdownButtonStyle, 
          dropdownListStyle, dropdownListYOffset, dropdownScrollbaroffset, dropdownListHeightModifier, 4.0F);
      fullscreen = IsYesSelected(selectedFullscreen);
    } else {
      GUI.DrawTexture(fullscreenSettingsDimensions, dropdownButtonStyle.normal.background);
    }

    GUI.depth += 4;
    if(!resOpen) {
      graphicsQuality = graphicsPicker.Show(graphicsSettingsDimensions, dropdownButtonStyle, 
          dropdownListStyle, dropdownListYOffset, dropdownScrollbaroffset, dropdownListHeightModifier, 4.0F);
    } else {
      GUI.DrawTexture(graphicsSettingsDimensions, dropdownButtonStyle.normal.background);
    }

    GUI.depth += 4;
    int selectedResIndex = resolutionPicker.Show(resolutionSettingsDimensions, dropdownButtonStyle, 
        dropdownListStyle, dropdownListYOffset, dropdownScrollbaroffset, dropdownListHeightModifier,
        8.0F);
    // The resolution string is rewritten only when the picker's index changes from the recorded
    // one.
    if(selectedResIndex != currentResolutionIndex) {
      resolution = resolutionPicker.GetStringValue(selectedResIndex);
      currentResolutionIndex = selectedResIndex;
    }
  }

  /// <summary>
  /// When soft-disabled, it draws the style's normal background and returns false, so no click is
  /// seen.
  /// </summary>
  protected bool DrawSoftDisableButton(Rect dimensions, GUIStyle style, bool softDisabled) {
    if(softDisabled) {
      GUI.DrawTexture(dimensions, style.normal.background);
      return false;
    } else {
      return GUI.Button(dimensions, string.Empty, style);
    }
  }
}
