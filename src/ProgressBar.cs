using UnityEngine;

// The launcher's footer bar: the patcher's status message and download progress until the game is
// up to date; a form's error (a refused login) is told instead of the status until the next login.
public class ProgressBar : UiComponent
{
	public Texture2D progressBarTexture;
	public Texture2D progressBarInnerTexture;
	public Rect progressBarInnerDimensions;
	public Rect messageDimensions;
	public GUIStyle messageStyle = new GUIStyle();
	public string messageFormat = "{0} {1}%";

	private string _message = string.Empty;
	private string _error = string.Empty;
	private int _percent;
	private bool _userLoggedIn;
	private bool _gameUpToDate;

	public void SetUserLoggedIn(bool loggedIn) { _userLoggedIn = loggedIn; if (loggedIn) _error = string.Empty; }
	public void SetGameUpToDate(bool upToDate) { _gameUpToDate = upToDate; if (upToDate) _percent = 100; }
	public void UpdateStatusMessage(string message) { _message = message ?? string.Empty; }
	public void UpdateErrorMessage(string message) { _error = message ?? string.Empty; }
	public void UpdateProgress(int percent) { _percent = Mathf.Clamp(percent, 0, 100); }

	public override void DrawUI()
	{
		GUI.BeginGroup(dimensions);
		string message = _error.Length > 0 ? _error : _message;
		if (_gameUpToDate && _userLoggedIn)
		{
			GUI.Label(messageDimensions, message, messageStyle);
		}
		else
		{
			GUI.Label(messageDimensions, string.Format(messageFormat, message, _percent), messageStyle);
			if (progressBarTexture != null)
				GUI.DrawTexture(new Rect(0, 0, dimensions.width, dimensions.height), progressBarTexture);
			if (progressBarInnerTexture != null)
				GUI.DrawTexture(new Rect(progressBarInnerDimensions.x, progressBarInnerDimensions.y,
					progressBarInnerDimensions.width * _percent / 100.0f, progressBarInnerDimensions.height), progressBarInnerTexture);
		}
		GUI.EndGroup();
	}
}
