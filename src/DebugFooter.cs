using UnityEngine;

// The launcher's footer line naming the launcher and game versions and the player's region.
public class DebugFooter : UiComponent
{
	public GUIStyle textStyle = new GUIStyle();

	private string _launcherVersion = "?";
	private string _gameVersion = "?";
	private string _region;

	public void UpdateLauncherVersion(string version) { _launcherVersion = version ?? "?"; }
	public void UpdateGameVersion(string version) { _gameVersion = version ?? "?"; }
	public void UpdateRegion(string region) { _region = region; }

	public override void DrawUI()
	{
		string text = "Launcher " + _launcherVersion + " | Game " + _gameVersion;
		if (!string.IsNullOrEmpty(_region))
			text += " | " + _region;
		GUI.Label(dimensions, text, textStyle);
	}
}
