/*
 * Draws a single button that opens the launcher's settings menu when clicked.
 */
using UnityEngine;

public class SettingsButton : UiForm {
  public Rect settingsButtonDimensions;
  public GUIStyle settingsButtonStyle;
  
  public override void DrawFormContents() {
    if(GUI.Button(settingsButtonDimensions, string.Empty, settingsButtonStyle)) {
      uiController.launcher.ShowSettingsMenu();
    }
  }
}
