/*
 * Bug report window. On Start it localizes its message strings and lays out the form by the
 * player's age, adding a required email field below 13, then focuses the report text. OnConfirm
 * validates the text and opens a confirmation dialog. An accepted answer in OnConfirmation starts
 * the ReportBug coroutine, which packs the report, the email, and client and hardware statistics
 * into attachments and sends them. The server's reply arrives in OnReportBug, which either shows a
 * failure popup or closes the menu with a success message. Frames counted by Update since Start
 * give the reported frame rate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using A2m.Server;


public class UIBugReport : UIBaseReport
{
   
    protected UILabel _emailDescriptionLabel = null;
    
    /// <summary>
    /// Longest allowed run of characters between separators; a word of 16 characters fails
    /// validation.
    /// </summary>
    private const int MAXIMUM_WORD_SIZE_FOR_SPAM_SECURITY = 15;
    
    protected UILabel _background = null;
    protected UILabel _background_U13 = null;
	protected UIButton _reportScrollUp			= null;
	protected UIButton _reportScrollDown		= null;
    protected UIScrollViewContainer _reportEmailScrollView = null;
    protected UITextArea _reportEmail				= null;
    /// <summary>
    /// Each of these fields starts as a localization key and is overwritten with its localized text
    /// in Start.
    /// </summary>
    private string _bugReportSuccess = "BugReportSuccess";
    private string _bugReportFailed = "BugReportFailed";
    private string _bugReportReadyToSubmit = "BugReportReadyToSubmit";
    private string _bugReportSpamBlock = "BugReportSpamBlock";
    private string _bugReportNoEmailBlock = "BugReportNoEmailBlock";
    
    /// <summary>
    /// Frame counter and start time, used to compute the average frame rate sent with the report.
    /// </summary>
    private float nbFrame;
    private float timeStart;

    /// <summary>
    /// Stays 0 when the sign-on info has no age, so such players get the under-13 layout and the
    /// email check.
    /// </summary>
    private int userAge;

    void Start()
    {
        base.Start();

        timeStart = Time.time;
		
		// The out target is the same field, so after this call the key is replaced by the text it
		// maps to. Popups that use these fields show localized text only once Start has run.
		GameGlobals.LocalizationHandler.GetUIText(_bugReportSuccess, out _bugReportSuccess);
		GameGlobals.LocalizationHandler.GetUIText(_bugReportFailed, out _bugReportFailed);
		GameGlobals.LocalizationHandler.GetUIText(_bugReportReadyToSubmit, out _bugReportReadyToSubmit);
		GameGlobals.LocalizationHandler.GetUIText(_bugReportSpamBlock, out _bugReportSpamBlock);
		GameGlobals.LocalizationHandler.GetUIText(_bugReportNoEmailBlock, out _bugReportNoEmailBlock);

        formatTextInput();

        _reportText.ForceFocus(true);
    }

    void OnEnable()
    {
        // The subscription is tied to enable and disable, so a disabled window never receives the
        // server reply.
        GameGlobals.ReportMessageHandler.OnReportBug += OnReportBug;
    }
	
    void Update()
    {
        base.Update();

        nbFrame++;
    }

    void OnDisable()
    {
        // Calling the base releases the HUD input block taken in Awake.
        base.OnDisable();
        GameGlobals.ReportMessageHandler.OnReportBug -= OnReportBug;
    }
    
    /// <summary>
    /// Summerizes all the info in the UI so that the player can confirm he is ready to report it.
    /// </summary>
     public void OnConfirm()
    {
			// Only valid text opens the dialog; validateText shows its own popup when it fails.
			if (validateText())
			{
				GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.ReportBug, gameObject, _bugReportReadyToSubmit);
			}
    }
	
	private bool validateText()
	{
		string textToValidate = _reportText.GetText();
		// StringSplitOptions.None keeps empty entries, so doubled separators add entries. For
		// example, "crash on  login" yields four entries and passes the three-word minimum.
		string[] words = textToValidate.Split(new string[]{" ",",",".",":"},StringSplitOptions.None);
		bool isValid = true;
		
		if (words.Length < 3) // new bug submission must have at a minimum 3 words in their report
		{
			isValid = false;
		}
		else	// words must not be over 15 chars in length for anti-spam
		{
			foreach (string word in words)
			{
				if (word.Length > MAXIMUM_WORD_SIZE_FOR_SPAM_SECURITY )
				{
					isValid = false;
				}			
			}
		}

		// if the player is under 13, we much pass an email parameter into our submission for bug reporting as well.
		if (isValid == true && userAge < 13 && _reportEmail != null)
		{
			//reuse the words varaible with the email text.
			textToValidate = _reportEmail.GetText();			
			
			words = textToValidate.Split(new string[]{"@","."},StringSplitOptions.None);
			
			int countVal = 0;
			
			foreach (string word in words)
			{
				// An empty part, as in "a@.com", fails. If at least three parts exist, that
				// failure falls through to the spam-block popup below.
				if (word.Length < 1)
				{
				isValid = false;
				}		
				
				countVal++;
			}		
			
			if (countVal < 3)
			{
				isValid = false;
				GameFlow.HUDWindow.PopupMessage("Please add a valid contact email address");
				return isValid;
			}
		}

		
		// Covers both the word checks and empty email parts; the short-email case has already
		// returned.
		if (isValid == false)
		{
			GameFlow.HUDWindow.PopupMessage(_bugReportSpamBlock);
		}
		
		return isValid;
	}
	
	/// <summary>
    /// Controlls the data pulled into the field. Only show the email companent for users under the age of 13.
    /// </summary>
    public void formatTextInput()
    {	
  		if (GameGlobals.SSOInfo.ContainsKey(CharacterInfoHandler.ExternalProperties.AGE))
        {
            userAge = Convert.ToInt32(GameGlobals.SSOInfo[CharacterInfoHandler.ExternalProperties.AGE]);
        }

    	_background = transform.FindChild("00_Background").GetComponent<UILabel>();
    	_background_U13 = transform.FindChild("19_Background_U13").GetComponent<UILabel>();

        bool isUnderAge = userAge < 13;

        if (isUnderAge)
        {
            _emailDescriptionLabel = transform.FindChild("18_EmailDescription").GetComponent<UILabel>();
            // The under-13 controls are looked up only here, so _reportEmail stays null for older
            // players and is skipped in validateText and in ReportBug's attachments.
            _reportEmailScrollView = ScrollView.GetComponent<UIScrollViewContainer>();
			_reportEmail = transform.FindChild("16_EmailTextArea/17_TextArea").GetComponent<UITextArea>();
	        				
			_reportScrollUp				= transform.FindChild("11_ScrollUp").GetComponent<UIButton>();
			_reportScrollDown			= transform.FindChild("12_ScrollDown").GetComponent<UIButton>();
			
			Vector2 DownReportButtonPosition = _reportScrollDown.GetPosition();
			DownReportButtonPosition.x = 404f;
			DownReportButtonPosition.y = 276f;
			// Moves the down-scroll button to a fixed position for the under-13 layout.
			_reportScrollDown.SetPosition(DownReportButtonPosition);
        }

        if (_background)
        {
            _background.SetDisplay(!isUnderAge);
        }
        if (_background_U13)
        {
            _background_U13.SetDisplay(isUnderAge);
        }
        if (_emailDescriptionLabel != null)
        {
            if (isUnderAge)
            {
                _emailDescriptionLabel.SetText("Contact Email Address (required)");
            }
            _emailDescriptionLabel.SetDisplay(isUnderAge);
        }
        if (_reportEmail != null)
        {
            _reportEmail.SetDisplay(isUnderAge);
        }
        
        // The under-13 layout caps the report at 600 characters and sets the text area height to
        // 140.
        if (_reportText && isUnderAge)
        {
            _reportText.MaxTextLength = 600;
        	_reportText.RenderWindow.WindowParams.height = 140f;        
        }
    }

    /// <summary>
    /// They confirm you want to complete the bug report.
    /// </summary>
    public void OnConfirmation(ConfirmationDefines.ConfirmationAnswer answer)
    {
				// Only ReportBug answers are handled. Any other type logs a warning and returns
				// without closing its confirmation window, while a ReportBug answer closes the
				// window whether it was accepted or declined.
				switch(answer.ConfirmationType)
				{
					case ConfirmationDefines.ConfirmationTypes.ReportBug:
						if(answer.IsAccepted)
						{
			        // The loading timer stays open until OnReportBug closes it.
			        GameFlow.HUDWindow.OpenLoadingTimer(true);
			        StartCoroutine( ReportBug() );						
						}
						break;
					default:
						Debug.LogWarning("OnConfirmation for type " + answer.ConfirmationType + " is not handled.");
						return;
				}
			
        GameFlow.HUDWindow.ConfirmationManager.CloseConfirmationWindow(answer.ConfirmationType);
      }

    /// <summary>
    /// Now we report the bug.
    /// </summary>
    private IEnumerator ReportBug()
    {
			// Waits for the end of the current frame before gathering the statistics and sending.
			yield return new WaitForEndOfFrame();

			System.Collections.ArrayList attachments = new System.Collections.ArrayList();

			System.Text.UTF8Encoding encoder = new System.Text.UTF8Encoding();
			
			// Plain-text client summary. The frame rate is the average since Start; for example,
			// 900 frames in 30 seconds reports 30.
			string hiddenUnityStats = "Host: "            + GameGlobals.LoginHostPort 
			                        + "\nMember: "          + (GameFlow.Subscribe ? "Yes": "No")
			                        + "\nMonkey Name: "     + GameGlobals.CharacterInfos.PlayerInfos.Character.Name
			                        + "\n\nUnity Version: "   + Application.unityVersion
			                        + "\nPlatform: "         + Application.platform.ToString()
			                        + "\nBrowser: "          + GameFlow.HUDWindow.InputController.BrowserUsed
			                        + "\nFrame Rate: "       + nbFrame / (Time.time - timeStart) 
			                        + "\nMemory Used: "      + GameFlow.DebugToolsManager.SeparateStringNumbers(System.GC.GetTotalMemory(false).ToString())
			                        + " bytes.\n";

			string hiddenSystemStats = "\nOS: "                + SystemInfo.operatingSystem
			                        + "\nPU Type: "           + SystemInfo.processorType
			                        + "\nCPU Count: "         + SystemInfo.processorCount.ToString()
			                        + "\nSystem Mem Size: "   + SystemInfo.systemMemorySize.ToString() + " MB"
			                        + "\nGraphics Mem Size: " + SystemInfo.graphicsMemorySize.ToString() + " MB"
			                        + "\nGraphics Device Name: "    + SystemInfo.graphicsDeviceName
			                        + "\nGraphics Device Vendor: "  + SystemInfo.graphicsDeviceVendor
			                        + "\nGraphics Device Version: " + SystemInfo.graphicsDeviceVersion
			                        + "\nShader Level: "      + SystemInfo.graphicsShaderLevel.ToString()
			                        + "\nPixel FillRate: "    + SystemInfo.graphicsPixelFillrate.ToString()
			                        + "\nShadows Support: "   + SystemInfo.supportsShadows.ToString()
			                        + "\nRender Texture Support: " + SystemInfo.supportsRenderTextures.ToString()
			                        + "\nImage Effects Support: "  + SystemInfo.supportsImageEffects.ToString()
			                        + "\n";

            string systemSpec = SystemRating.SystemRatingService.GenerateRatingId().ToString();

            string rapidXmlString = _reportText.GetText();
			// Each attachment pairs a fixed name with the UTF-8 bytes of its text. Six are always
			// added, and the email makes a seventh for under-13 players.
			attachments.Add(new ReportDataAttachment("detail", encoder.GetBytes(rapidXmlString)));
			attachments.Add(new ReportDataAttachment("summary", encoder.GetBytes("In-Game Bug Report")));
			attachments.Add(new ReportDataAttachment("systemInfo", encoder.GetBytes(hiddenSystemStats)));
			attachments.Add(new ReportDataAttachment("unityInfo", encoder.GetBytes(hiddenUnityStats)));
			attachments.Add(new ReportDataAttachment("systemSpec", encoder.GetBytes(systemSpec)));
	        attachments.Add(new ReportDataAttachment("agent", encoder.GetBytes(GameFlow.HUDWindow.InputController.BrowserUsed)));

			if (_reportEmail != null)
			{
			string rapidXmlString2 = _reportEmail.GetText();
			attachments.Add(new ReportDataAttachment("email", encoder.GetBytes(rapidXmlString2)));
			}
			
			// Copies the untyped ArrayList into the typed array that ReportBug expects.
			ReportDataAttachment[] attach = new ReportDataAttachment[attachments.Count];
	        for (int i = 0; i < attachments.Count; ++i)
	        {
	            attach[i] = (ReportDataAttachment)attachments[i];
	        }
			
			// The window is not closed here; closing waits for the OnReportBug reply.
			GameGlobals.ReportMessageHandler.ReportBug(attach);
			
			Omniture.SendDebugLog(9999.ToString());
        // Close this menu in the OnReportBug callback
    }

    public void OnReportBug(int ticketId)
    {
        GameFlow.Log("server confirmed bug reporting " + ticketId);
        GameFlow.HUDWindow.OpenLoadingTimer(false);
        // A ticket id of 0 is handled as failure, and the window stays open with the failure
        // popup. Any other id closes the bug report menu before the success popup.
        if (ticketId == 0)
        {
			GameFlow.HUDWindow.PopupMessage(_bugReportFailed);
        }
        else
        {
        	GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.BugReport);
			GameFlow.HUDWindow.PopupMessage(_bugReportSuccess);
        }
    }
}
