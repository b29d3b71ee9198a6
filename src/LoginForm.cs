/*
 * Draws the login panel on each GUI pass and posts the credentials to the login endpoint. The
 * panel has username and password fields, two remember toggles, a login button and three link
 * buttons. Drawing goes from DrawFormContents through DrawUsernameField or DrawPasswordField into
 * DrawField, which shows a placeholder image through DrawFieldLabel. A click or Return calls
 * Login, which picks the typed password or the launcher's stored token, and LoginUsernamePassword
 * disables the button and starts the request. OnLoginSuccess hands a true-status reply to
 * CompleteLogin, which passes user, analytics and membership data to the launcher; every failure
 * path re-enables the button and shows a message.
 */
using System;
using UnityEngine;
using LitJson;

public class LoginForm : UiForm {
  // Login
  // we don't know the limits of usernames or password so just give a reasonable size here.
  public String loginApiUrl = "%baseUrl%/api/json/dlc/login";
  public Texture2D fieldBackground; // Input background, eventually contains both field label and text
  /// <summary>
  /// Only width and height are read; each field takes its position from its own offset rect, so
  /// both fields share one size.
  /// </summary>
  public Rect fieldDimensions; // x y width height

  /// <summary>
  /// x and y are added to the field's position, and width and height are added to its size. For
  /// example, a 200x30 field with an offset of (6, 4, -12, -8) gets a text area at +6,+4 that is
  /// 188x22.
  /// </summary>
  public Rect fieldTextOffset; // x y width/height is a modifier
  public GUIStyle fieldStyle; // Needs to be tweaked to keep the dimensions of the field BG
  /// <summary>
  /// Places the placeholder image relative to the field's top-left corner; width and height are
  /// used as given.
  /// </summary>
  public Rect labelDimensions; // x and y are relative to the field. without this the text is sitting on top of the login labels

  // Username field
  public Rect usernameOffset; // x y offsets will be modified based on field size
  public String username = String.Empty;
  public Texture2D usernameLabelTexture;

  // Password field
  public Rect passwordOffset;
  public String password = String.Empty;
  public Texture2D passwordLabelTexture;

  /// <summary>
  /// Maximum length of the password field; the username field keeps DrawField's default of 20.
  /// </summary>
  private const int AUTH_TOKEN_LENGTH = 43;

  // Misc
  public Color cursorColor = Color.black;
  public Rect rememberUsernameDimensions;
  public GUIStyle rememberUsernameStyle;
  public Rect rememberPasswordDimensions;
  public GUIStyle rememberPasswordStyle;
  public bool rememberUsername = false;

  public bool rememberPassword = false;
  /// <summary>
  /// When true, Login sends the launcher's authToken instead of the typed password. Editing the
  /// username clears this flag and the password.
  /// </summary>
  public bool doAuthLogin = false;

  public Texture2D loginButtonTexture;
  public Rect loginButtonOffset;
  public GUIStyle loginButtonStyle;
  public Texture2D loginButtonDisableTexture;
  /// <summary>
  /// Set for the whole time a login request is in flight. While it is true, the button is only a
  /// texture and Return does nothing.
  /// </summary>
  private bool loginButtonDisabled;

  public GUIStyle textStyle;
  public GUIStyle linkStyle;
  public string forgotText = "Forgot          or";
  public Rect forgotTextDimensions;

  public string forgotUsernameText = "Username";
  public string forgotUsernameUrl = "%baseUrl%/en/signup/forgot-username";
  public Rect forgotUsernameDimensions;

  public string forgotPasswordText = "Password";
  public string forgotPasswordUrl = "%baseUrl%/en/signup/forgot-password";
  public Rect forgotPasswordDimensions;

  public string createAccountText = "Create a new account";
  public string createAccountUrl = "%baseUrl%/en/signup";
  public Rect createAccountDimensions;

  public String reportSystemUrl = "%baseUrl%/api/json/dlc/systemSpecs";

  public void EnableLoginButton() {
    loginButtonDisabled = false;
  }

  public void DisableLoginButton() {
    loginButtonDisabled = true;
  }

  /// <summary>
  /// The new username is compared with the old one before the password field is drawn. This lets a
  /// cleared password show up in the same pass.
  /// </summary>
  public override void DrawFormContents() {
    // Adjust depth for textfield
    GUI.depth--;

    // Remember color then change it
    Color prevColor = GUI.skin.settings.cursorColor;
    GUI.skin.settings.cursorColor = cursorColor;

    // Login fields
    string newUsername = DrawUsernameField(username);
    // A changed username leaves token mode, so the launcher's stored token is never sent with a
    // different name; the user must then type a password.
    if(!String.Equals(newUsername, username) && doAuthLogin) {
      doAuthLogin = false;
      password = string.Empty;
    }
    username = newUsername;
    password = DrawPasswordField(password);

    rememberUsername = GUI.Toggle(rememberUsernameDimensions, rememberUsername, string.Empty, rememberUsernameStyle);
    rememberPassword = GUI.Toggle(rememberPasswordDimensions, rememberPassword, string.Empty, rememberPasswordStyle);

    if(!loginButtonDisabled) {
      // A Return key event anywhere in the form logs in, no matter which field has focus.
      if(GUI.Button(loginButtonOffset, string.Empty, loginButtonStyle) || (Event.current.isKey && Event.current.keyCode == KeyCode.Return)) {
        Login(username, password);
      }
    } else {
      GUI.DrawTexture(loginButtonOffset, loginButtonDisableTexture);
    }

    GUI.Label(forgotTextDimensions, forgotText, textStyle);
    // Each link opens its configured URL through the launcher's LaunchUrl.
    if(GUI.Button(forgotUsernameDimensions, forgotUsernameText, linkStyle)) {
      uiController.launcher.LaunchUrl(forgotUsernameUrl);
    }
    if(GUI.Button(forgotPasswordDimensions, forgotPasswordText, linkStyle)) {
      uiController.launcher.LaunchUrl(forgotPasswordUrl);
    }
    if(GUI.Button(createAccountDimensions, createAccountText, linkStyle)) {
      uiController.launcher.LaunchUrl(createAccountUrl);
    }

    // Continue drawing, using old color
    GUI.skin.settings.cursorColor = prevColor;
  }

  private string DrawUsernameField(string username) {
    return DrawField("usernameField", usernameOffset, usernameLabelTexture, username, false);
  }

  private string DrawPasswordField(string password) {
    return DrawField("passwordField", passwordOffset, passwordLabelTexture, password, true, LoginForm.AUTH_TOKEN_LENGTH);
  }

  /// <summary>
  /// Draws the background at the offset's position with the shared field size, then the text
  /// control inside it adjusted by fieldTextOffset. The edited text is returned so the caller can
  /// store it. Password fields mask input with '*'.
  /// </summary>
  private string DrawField(string fieldName, Rect offset, Texture2D labelTexture, string value, bool asPassword, int maxLength = 20) {
    Rect newDimensions = new Rect(
      offset.xMin,
      offset.yMin,
      fieldDimensions.width,
      fieldDimensions.height
    );

    GUI.DrawTexture(newDimensions, fieldBackground);

    // Lowers the depth for the text control; it is raised again just before the return.
    GUI.depth--;

    Rect offsetDimensions = new Rect(
      newDimensions.xMin + fieldTextOffset.xMin, 
      newDimensions.yMin + fieldTextOffset.yMin, 
      newDimensions.width + fieldTextOffset.width, 
      newDimensions.height + fieldTextOffset.height
    );

    // Naming the next control lets GetNameOfFocusedControl below report whether this field has
    // focus. It must come directly before the TextField or PasswordField call.
    GUI.SetNextControlName(fieldName);

    string extValue;

    if(asPassword) {
      extValue = GUI.PasswordField(offsetDimensions, value, '*', maxLength, fieldStyle);  
    } else {
      extValue = GUI.TextField(offsetDimensions, value, maxLength, fieldStyle);  
    }
        
    // The placeholder shows only when the value from before this pass is empty and the field lacks
    // focus. It is drawn after the text control, so it lies over it. Clicking into the field hides
    // it.
    if(String.IsNullOrEmpty(value) && GUI.GetNameOfFocusedControl() != fieldName) {
      DrawFieldLabel(labelTexture, labelDimensions, newDimensions);
    }

    // Return old depth
    GUI.depth++;

    return extValue;
  }

  /// <summary>
  /// Example: a field at (100, 50) with label dimensions (5, 8, 80, 20) draws the label at (105,
  /// 58) with size 80x20.
  /// </summary>
  private void DrawFieldLabel(Texture2D labelTexture, Rect labelDimensions, Rect offset) {
    Rect newDimensions = new Rect(
      offset.x + labelDimensions.x,
      offset.y + labelDimensions.y,
      labelDimensions.width,
      labelDimensions.height
    );
    GUI.DrawTexture(newDimensions, labelTexture);
  }

  /// <summary>
  /// The username argument is always passed through as typed; only the secret sent as the password
  /// depends on doAuthLogin.
  /// </summary>
  private void Login(string username, string password) {
    string seshionCode;

    if(doAuthLogin) {
      seshionCode = uiController.launcher.authToken;
    } else {
      seshionCode = password;
    }

    LoginUsernamePassword(getLoginApiUrl(), username, seshionCode);
  }

  /// <summary>
  /// Disables the button first, so repeated clicks or Return cannot start a second request until a
  /// failure handler re-enables it. rememberPassword is sent as the text of a .NET bool, "True" or
  /// "False".
  /// </summary>
  private void LoginUsernamePassword(string url, string username, string password) {
    DisableLoginButton();
    WWWForm form = new WWWForm();
    form.AddField("username", username);
    form.AddField("password", password);
    form.AddField("srcVersion", "launcher-" + uiController.launcher.version);
    form.AddField("rememberPassword", rememberPassword.ToString());

    Debug.Log("Logging in " + username);
    // HttpRequest receives the url, the form and the response, and passes them to whichever
    // callback it invokes.
    StartCoroutine(HttpRequest(url, form, OnLoginSuccess, OnLoginFail));
  }

  /// <summary>
  /// Parses the reply the same way as OnLoginSuccess. The difference is that a false status only
  /// shows the error and leaves the login button state unchanged.
  /// </summary>
  private void OnAuthSuccess (string url, WWWForm form, WWW response) {
    Debug.Log("Response success");
    string text = response.text;
    Debug.Log("Response text received");

    try {
      JsonData json = LitJson.JsonMapper.ToObject(text);

      JsonData status = json["status"];
      // Only a JSON boolean true counts as success. A string such as "true", a number or a missing
      // value goes to the error branch.
      if(status == null || !status.IsBoolean || !(bool)status) {
        ErrorMessage("Login service down. Please try again later");
      } else {
        CompleteLogin(json);
      }
    } catch(Exception ex) {
      // Exceptions from parsing and from CompleteLogin's required-field casts both end here. They
      // are reported through OnLoginFail, which also re-enables the button and resets the saved
      // login.
      Debug.Log("Swallowing an exception: " + ex);
      OnLoginFail(url, form, response, "An error occurred. Please try again");
    }
  }

  private void OnLoginSuccess (string url, WWWForm form, WWW response) {
    Debug.Log("Response success");
    string text = response.text;
    Debug.Log("Response text received");

    try {
      JsonData json = LitJson.JsonMapper.ToObject(text);

      JsonData status = json["status"];
      if(status == null || !status.IsBoolean || !(bool)status) {
        EnableLoginButton();
        ErrorMessage("Login service down. Please try again later");
      } else {
        CompleteLogin(json);
      }
    } catch(Exception ex) {
      Debug.Log("Swallowing an exception: " + ex);
      OnLoginFail(url, form, response, "An error occurred. Please try again");
    }
  }

  /// <summary>
  /// Required values are cast directly, so a missing or wrongly typed one throws to the caller's
  /// catch and fails the login. These are uuid, username, authToken, the analytics enabled,
  /// firstLoginToday, baseUrl and apiKey values, gender, dob and signupExperience. Optional values
  /// fall back to defaults instead. The username handed to the launcher is the server's value, not
  /// the typed one.
  /// </summary>
  private void CompleteLogin(JsonData json) {
    string uuid = (string)json["user"]["local"]["uuid"];
    string username = (string)json["user"]["local"]["username"];
    string seshionCode = (string)json["user"]["sso"]["authToken"];

    string registrationDate;
   // If createdTime is missing, the registration date falls back to the current time as Unix
   // seconds cast to int.
   try {
      registrationDate = json["user"]["local"]["createdTime"].ToString();
    } catch {
      registrationDate = ((int)Variables.DateTimeToUnixTimestamp(DateTime.Now)).ToString();
      Debug.Log("registrationDate defaulting to now: " + registrationDate);
    }

    // Falls back to 0 when the analytics id is absent or unparsable.
    ulong analyticsId = ExtractAnalyticsId(ref json);
    string trackingShortId = GetTrackingShortId(ref json);
    bool isAnalyticsEnabled = (bool)json["analytics"]["enabled"];

    bool isFirstLoginToday = (bool)json["analytics"]["firstLoginToday"];
    string baseUrl = (string)json["analytics"]["baseUrl"];
    string apiKey = (string)json["analytics"]["apiKey"];

    string gender = (string)json["user"]["sso"]["gender"];
    string birthday = json["user"]["sso"]["dob"].ToString();
    string signupVariant = (string)json["additional"]["signupExperience"];

    bool isFirstTimeLogin = LoginForm.IsFirstTimeLogin(ref json);
    
    bool isMember;
    
    // A missing or non-boolean membership value is treated as a member (true).
    try {
      isMember = (bool)json["user"]["premium"]["membership"];
    } catch (Exception) {
      isMember = true;
    }
    
    // The two remember flags come straight from this pass's toggles.
    uiController.launcher.Login(username, uuid, seshionCode, rememberUsername, rememberPassword, isFirstTimeLogin,
                               trackingShortId, analyticsId, isAnalyticsEnabled, baseUrl, apiKey,
                               isFirstLoginToday, gender, birthday, registrationDate, isMember, signupVariant);
                                
   // System stats are reported only in the editor or when the server username contains the given
   // substring.
   if(Application.isEditor || username.Contains("mdqd_iglbeta"))  {
      ReportSystemStats(username);
    }
    
    // The region may be null when the key is absent; it is forwarded unchanged.
    string region = GetRegion(ref json);
    uiController.debugFooter.UpdateRegion(region);
  }

  /// <summary>
  /// The request form uses this.username, the field value, rather than the parameter.
  /// </summary>
  private void ReportSystemStats(string username) {
    string sysInfo = "OS: " + SystemInfo.operatingSystem +
            "\nPU Type: " + SystemInfo.processorType +
            "\nCPU Count: " + SystemInfo.processorCount.ToString() +
            "\nSystem Mem Size: " + SystemInfo.systemMemorySize.ToString() + " MB" +
            "\nGraphics Mem Size: " + SystemInfo.graphicsMemorySize.ToString() + " MB" +
            "\nGraphics Device Name: " + SystemInfo.graphicsDeviceName +
            "\nGraphics Device Vendor: " + SystemInfo.graphicsDeviceVendor +
            "\nGraphics Device Version: " + SystemInfo.graphicsDeviceVersion +
            "\nShader Level: " + SystemInfo.graphicsShaderLevel.ToString() +
            "\nPixel FillRate: " + SystemInfo.graphicsPixelFillrate.ToString() +
            "\nShadows Support: " + SystemInfo.supportsShadows.ToString() +
            "\nRender Texture Support: " + SystemInfo.supportsRenderTextures.ToString() +
            "\nImage Effects Support: " + SystemInfo.supportsImageEffects.ToString() + "\n";

    // The first six characters of the rating id become six separate fields. All six are read
    // before any is added, so if the string is shorter than six, none of them is sent. The
    // exception is then logged, and the request still goes out with username and system_info only.
    string r = SystemRating.SystemRatingService.GenerateRatingId().ToString();

    WWWForm form = new WWWForm();
    form.AddField("username", this.username);
    form.AddField("system_info", sysInfo);

    try {
      string cpuCount = r[0].ToString();
      string cpuFreq = r[1].ToString();
      string systemMem = r[2].ToString();
      string vidMem = r[3].ToString();
      string vidShader = r[4].ToString();
      string vidMaker = r[5].ToString();
      form.AddField("cpu_count", cpuCount);
      form.AddField("cpu_freq", cpuFreq);
      form.AddField("system_mem", systemMem);
      form.AddField("vid_mem", vidMem);
      form.AddField("vid_shader", vidShader);
      form.AddField("vid_maker", vidMaker);
	} catch(Exception e) {
		Debug.Log(e.ToString());
	}

    string url = getReportSystemUrl();
    // Null callbacks mean the reply to this report is never examined.
    StartCoroutine(HttpRequest(url, form, null, null));
  }

  /// <summary>
  /// Used as the HTTP fail callback; it supplies the default credential error text.
  /// </summary>
  private void OnLoginFail(string url, WWWForm form, WWW response) {
    OnLoginFail(url, form, response, "Invalid username or password");
  }

  /// <summary>
  /// Every failure path re-enables the button and calls the launcher's ResetSavedLogin(true) before
  /// showing the reason.
  /// </summary>
  private void OnLoginFail(string url, WWWForm form, WWW response, string reason) {
    EnableLoginButton();
    Debug.Log("Response error: " + response.error);
    uiController.launcher.ResetSavedLogin(true);

    ErrorMessage(reason);
  }

  protected string getLoginApiUrl() {
    return Variables.ReplaceUrlVariables(loginApiUrl);
  }

  protected string getReportSystemUrl() {
    return Variables.ReplaceUrlVariables(reportSystemUrl);
  }

  /// <summary>
  /// Accepts either a JSON number or a numeric string, because the value is converted with ToString
  /// before parsing. A missing, negative, non-numeric or out-of-range value, such as "-5", throws
  /// inside the try and returns 0.
  /// </summary>
  private static ulong ExtractAnalyticsId(ref JsonData json) {
    try {
      string idString = json["analytics"]["id"].ToString();
      return UInt64.Parse(idString);
    } catch {
      return 0;
    }
  }

  /// <summary>
  /// Returns null for a missing value or for text equal to "null" or "false" in any case. A JSON
  /// false becomes "False", then "false", so it yields null.
  /// </summary>
  private static string GetTrackingShortId(ref JsonData json) {
    try {
      JsonData data = json["analytics"]["trackingShortId"];
        string s = (data != null) ? data.ToString() : null;
        if (s == null || s.ToLower() == "null" || s.ToLower() == "false")
            return null;

        return s;
    }catch(Exception e) {
      Debug.Log("Exception " + e);
      return null;
    }
  }

  /// <summary>
  /// Returns the region's text, or null if the value is missing or the lookup throws.
  /// </summary>
  private static string GetRegion(ref JsonData json) {
    try {
      JsonData data = json["additional"]["region"];
      return (data != null) ? data.ToString() : null;
    } catch (Exception e) {
      Debug.Log("Exception " + e);
      return null;
    }
  }

  /// <summary>
  /// True only when the value's text is "true" in any case. Both a JSON true ("True") and the
  /// string "TRUE" count; anything else, including a missing key, gives false.
  /// </summary>
  private static bool IsFirstTimeLogin(ref JsonData json) {
    try {
      JsonData data = json["analytics"]["firstTimeLogin"];
        string s = (data != null) ? data.ToString() : null;
        return (s != null && s.ToLower() == "true");
    } catch (Exception e) {
      Debug.Log("Exception " + e);
      return false;
    }
  }
}
