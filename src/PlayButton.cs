/*
 * Draws the play button. When clicked, it asks the shard endpoint where to connect and then starts
 * the game at the chosen resolution. The button is live only when the user is logged in, the game
 * is up to date and no shard request is pending. OnShardSuccess reads sid and host from the reply
 * and passes them with the width and height to the launcher's LaunchGame. OnShardFail clears the
 * pending flag and plays the cry animation.
 */
using System;
using UnityEngine;
using LitJson;

public class PlayButton : UiForm {
  public Rect playButtonOffset;
  public GUIStyle playButtonStyle;
  public Texture2D playButtonDisableTexture;
  public bool userLoggedIn = false;
  public bool gameUpToDate = false;
  /// <summary>
  /// Set when a shard request starts; cleared only on a false status or a failure, so after a
  /// successful launch the button stays disabled.
  /// </summary>
  private bool shardingUser = false;

  public string shardApiUrl = "%baseUrl%/api/json/dlc/shard";
  
  //default game resolution.
  public Vector2 defaultGameDimensions = new Vector2(800, 600);

  public override void DrawFormContents() {
    if(!IsPlayButtonDisabled()) {
      if(GUI.Button(playButtonOffset, string.Empty, playButtonStyle)) {
        Shard(getShardApiUrl(), uiController.launcher.username, uiController.launcher.uuid, uiController.launcher.authToken);
      }
    } else {
      GUI.DrawTexture(playButtonOffset, playButtonDisableTexture);
    }
  }

  /// <summary>
  /// The launch is tracked and the cheer animation plays as soon as the request starts, before any
  /// reply arrives.
  /// </summary>
  private void Shard(string url, string username, string uuid, string authToken) {
    uiController.launcher.kontagentTracking.TrackLaunchGame();
    shardingUser = true;

    WWWForm form = new WWWForm();
    form.AddField("username", username);
    form.AddField("uuid", uuid);
    form.AddField("authToken", authToken);
    form.AddField("srcVersion", "launcher-" + uiController.launcher.version);

    Debug.Log("Sharding " + username);
    StartCoroutine(HttpRequest(url, form, OnShardSuccess, OnShardFail));
    uiController.launcher.PlayAvatarAnimation("AvatarCheer");
  }

  private void OnShardSuccess(string url, WWWForm form, WWW response) {
    Debug.Log("Response success");
    string text = response.text;
    Debug.Log("Response text received");

    JsonData json = LitJson.JsonMapper.ToObject(text);

    JsonData status = json["status"];
    // Only a JSON boolean true counts as success; anything else clears the pending flag and shows
    // an error.
    if(status == null || !status.IsBoolean || !(bool)status) {
      shardingUser = false;
      ErrorMessage("Login service down. Please try again later");
    } else {
      //Read the sid and host values.
      string sid = (string)json["sharder"]["unity.login.sid"];
      string host = (string)json["sharder"]["unity.login.host"];
 
      int gameWidth = (int)defaultGameDimensions.x;
      int gameHeight = (int)defaultGameDimensions.y;

      //Update game size with resolution from resolution combo box
      string userSelectedResolution = uiController.launcher.resolution;
      // The launcher's resolution is read as "WIDTHxHEIGHT": "1280x720" gives 1280 by 720. Fewer
      // than two parts keeps the 800x600 default, and non-numeric parts throw from Int32.Parse.
      if (!string.IsNullOrEmpty(userSelectedResolution)) {
        string[] splitResults = userSelectedResolution.Split('x');
        if (splitResults != null && splitResults.Length > 1) {
          gameWidth = Int32.Parse(splitResults[0]);
          gameHeight = Int32.Parse(splitResults[1]);
        }
      }

      uiController.launcher.LaunchGame(sid, host, gameWidth, gameHeight);
    }
  }

  private void OnShardFail (string url, WWWForm form, WWW response) {
    shardingUser = false;
    Debug.Log("Response error: " + response.error);
    uiController.launcher.PlayAvatarAnimation("AvatarCry");
  }


  private bool IsPlayButtonDisabled() {
    return (shardingUser || !userLoggedIn || !gameUpToDate);
  }

 
  protected string getShardApiUrl() {
    return Variables.ReplaceUrlVariables(shardApiUrl);
  }
}
