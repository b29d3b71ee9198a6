/*
 * Holds references to the launcher and each UI piece, so forms can reach one another; LoginForm,
 * for instance, uses launcher and debugFooter this way.
 */
using UnityEngine;

public class UiController : MonoBehaviour {
  public Launcher launcher;
  public ProgressBar progressBar;
  public DebugFooter debugFooter;
  public PlayButton playButton;
  public LoggedIn loggedIn;
  public LoginForm loginForm;
  public SettingsButton settingsButton;
  public ResolutionPicker resolutionPicker;
  public Flasher errorFlasher;
  public SettingsMenu settingsMenu;
}
