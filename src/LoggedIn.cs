using System;
using UnityEngine;
using LitJson;

// The launcher's logged-in panel: a welcome line, the news loaded from the news service, and a
// link to log out.
public class LoggedIn : UiForm
{
	public string username = string.Empty;
	public string news = string.Empty;
	public string welcomeFormat = "Welcome, {0}!";
	public Rect welcomeDimensions;
	public GUIStyle welcomeStyle = new GUIStyle();
	public Rect newsDimensions;
	public GUIStyle newsStyle = new GUIStyle();
	public string logoutText = "Log out";
	public Rect logoutDimensions;
	public GUIStyle logoutStyle = new GUIStyle();

	public void LoadNews(string url)
	{
		if (string.IsNullOrEmpty(url))
			return;
		StartCoroutine(HttpRequest(Variables.ReplaceUrlVariables(url), null, OnNewsLoaded, null));
	}

	// The service answers {"status": true, "news": "..."}; anything else keeps the current news.
	private void OnNewsLoaded(string url, WWWForm form, WWW response)
	{
		try
		{
			JsonData json = JsonMapper.ToObject(response.text);
			if (json.Keys.Contains("status") && json["status"].IsBoolean && (bool)json["status"] && json.Keys.Contains("news"))
				news = json["news"].ToString();
		}
		catch (Exception ex)
		{
			Debug.Log("News not read: " + ex.Message);
		}
	}

	public override void DrawFormContents()
	{
		GUI.Label(welcomeDimensions, string.Format(welcomeFormat, username), welcomeStyle);
		GUI.Label(newsDimensions, news, newsStyle);
		if (GUI.Button(logoutDimensions, logoutText, logoutStyle))
			uiController.launcher.Logout();
	}
}
