using System.Collections;
using UnityEngine;

// A launcher form: its background and contents drawn inside its dimensions; web requests to the
// launcher's services go through HttpRequest.
public abstract class UiForm : UiComponent
{
	public delegate void HttpCallback(string url, WWWForm form, WWW response);

	public Texture2D background;

	public abstract void DrawFormContents();

	public override void DrawUI()
	{
		GUI.BeginGroup(dimensions);
		if (background != null)
			GUI.DrawTexture(new Rect(0, 0, dimensions.width, dimensions.height), background);
		DrawFormContents();
		GUI.EndGroup();
	}

	protected IEnumerator HttpRequest(string url, WWWForm form, HttpCallback onSuccess, HttpCallback onFail)
	{
		WWW response = form != null ? new WWW(url, form) : new WWW(url);
		yield return response;
		if (string.IsNullOrEmpty(response.error))
		{
			if (onSuccess != null)
				onSuccess(url, form, response);
		}
		else
		{
			Debug.Log("Request to " + url + " failed: " + response.error);
			if (onFail != null)
				onFail(url, form, response);
		}
	}

	// Shown on the status line (until the next login), with the error flash and the avatar's error animation.
	protected void ErrorMessage(string message)
	{
		Debug.Log("Error: " + message);
		uiController.progressBar.UpdateErrorMessage(message);
		if (uiController.errorFlasher != null)
			uiController.errorFlasher.OnFlash();
		uiController.launcher.PlayAvatarAnimation(Launcher.ERROR_ANIMATION);
	}
}
