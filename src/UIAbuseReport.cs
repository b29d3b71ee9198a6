/*
 * Drives an abuse-report form. Start localizes the status strings and category labels, and Update
 * strips the abuser field down to letters and spaces. OnConfirm opens a confirmation window, whose
 * answer comes back to OnConfirmation; that method packs category, name and message as UTF-8
 * attachments and sends them through ReportMessageHandler. The reply reaches OnReportAbuse, which
 * is subscribed only while the component is enabled.
 */
using UnityEngine;
using A2m.Server;

public class UIAbuseReport : UIBaseReport
{
    /// <summary>
    /// These three fields start as localization keys, and Start overwrites them with the localized
    /// text.
    /// </summary>
    private string _abuseReportSuccess = "AbuseReportSuccess";
    private string _abuseReportFailed = "AbuseReportFailed";
    private string _abuseReportReadyToSubmit = "AbuseReportReadyToSubmit";

    private enum AbuseReportCategories
    {
        FoulLanguage = 0,
        Spamming,
        Harassing,
        PublishingInformation
    };

    private AbuseReportCategories _currentAbuseCategory;
	
	/// <summary>
	/// This array is indexed by the AbuseReportCategories value, so its order must match the enum's
	/// order. Its length also sets the wrap bounds in UpdateCategoryText.
	/// </summary>
	private static string[] _abuseCategories = new string[] {"AbuseReportCategoryFoulLanguage", "AbuseReportCategorySpamming", 
		"AbuseReportCategoryHarassing", "AbuseReportCategoryPublishingInformation"};
	
	/// <summary>
	/// Maps each category key to an English fallback, which the ref GetUIText call in Start may
	/// replace. Every entry of _abuseCategories must be a key here, or the label lookups throw
	/// KeyNotFoundException.
	/// </summary>
	private System.Collections.Generic.Dictionary<string, string> _localizedCategorySymbols;
	
    private void Start()
    {
        base.Start();
		
		GameGlobals.LocalizationHandler.GetUIText(_abuseReportSuccess, out _abuseReportSuccess);
		GameGlobals.LocalizationHandler.GetUIText(_abuseReportFailed, out _abuseReportFailed);
		GameGlobals.LocalizationHandler.GetUIText(_abuseReportReadyToSubmit, out _abuseReportReadyToSubmit);
		
        _abuserField.SetDisplay(true);
		
		_localizedCategorySymbols = new System.Collections.Generic.Dictionary<string, string>();
		_localizedCategorySymbols.Add("AbuseReportCategoryFoulLanguage", "foul language");
        _localizedCategorySymbols.Add("AbuseReportCategorySpamming", "spamming");
        _localizedCategorySymbols.Add("AbuseReportCategoryHarassing", "harassing");
        _localizedCategorySymbols.Add("AbuseReportCategoryPublishingInformation", "publishing information");
		
		_currentAbuseCategory = AbuseReportCategories.FoulLanguage;
		// The label is set only when GetUIText reports success.
		if (GameGlobals.LocalizationHandler.GetUIText(ref _localizedCategorySymbols))
		{
            _categoryLabel.SetText(_localizedCategorySymbols[_abuseCategories[(int)_currentAbuseCategory]]);
		}
		
		_reportText.ForceFocus(true);
    }

    private void OnEnable()
    {
        GameGlobals.ReportMessageHandler.OnReportAbuse += OnReportAbuse;
    }

    private void OnDisable()
    {
        base.OnDisable();

        GameGlobals.ReportMessageHandler.OnReportAbuse -= OnReportAbuse;
    }

    private void ClearAbuserName()
    {
        _abuserField.SetText(string.Empty);
    }

    protected override void Update()
    {
        base.Update();

        // Runs every frame, so typed or pasted digits and punctuation vanish at once; for example,
        // "Bob_99!" becomes "Bob".
        _abuserField.SetText(System.Text.RegularExpressions.Regex.Replace(_abuserField.GetText(), "[^a-zA-Z ]", string.Empty));
    }

    private void OnCategoryPrev()
    {
        _currentAbuseCategory = (AbuseReportCategories)((int)_currentAbuseCategory - 1);
        UpdateCategoryText();
    }

    private void OnCategoryNext()
    {
        _currentAbuseCategory = (AbuseReportCategories)((int)_currentAbuseCategory + 1);
        UpdateCategoryText();
    }

    private void UpdateCategoryText()
    {
        // The index wraps around. Stepping back from FoulLanguage (0) gives -1 and lands on
        // PublishingInformation (3), and stepping forward from 3 gives 4 and lands on 0.
        if ((int)_currentAbuseCategory < 0)
            _currentAbuseCategory = (AbuseReportCategories)(_abuseCategories.Length - 1);
        else if ((int)_currentAbuseCategory > (_abuseCategories.Length - 1))
            _currentAbuseCategory = AbuseReportCategories.FoulLanguage;

        _categoryLabel.SetText(_localizedCategorySymbols[(_abuseCategories[(int)_currentAbuseCategory])]);
    }

    public void SetMonkey(string monkey)
    {
        _abuserField.SetText(monkey);
    }

    public void OnConfirm()
    {
        //open a confirmation dialog
        GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(ConfirmationDefines.ConfirmationTypes.AbuseReport, this.gameObject, _abuseReportReadyToSubmit);
    }

    /// <summary>
    /// Answers of other types are logged and their window is left open. An abuse answer, accepted
    /// or declined, closes the abuse confirmation window.
    /// </summary>
    public void OnConfirmation(ConfirmationDefines.ConfirmationAnswer answer)
    {
        if (answer.ConfirmationType == ConfirmationDefines.ConfirmationTypes.AbuseReport)
        {
            if (answer.IsAccepted)
            {
                System.Collections.ArrayList abuseReportAttachment = new System.Collections.ArrayList();

                System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();

                // Sends the enum name, such as "Harassing", rather than the localized label, so
                // the value is the same in every language.
                string selectedCategory = _currentAbuseCategory.ToString();
                abuseReportAttachment.Add(new ReportDataAttachment("category", encoding.GetBytes(selectedCategory)));

                string characterName = _abuserField.GetText();
                abuseReportAttachment.Add(new ReportDataAttachment("character", encoding.GetBytes(characterName)));

                string errorMessage = _reportText.GetText();
                abuseReportAttachment.Add(new ReportDataAttachment("message", encoding.GetBytes(errorMessage)));

                ReportDataAttachment[] attachments = new ReportDataAttachment[abuseReportAttachment.Count];
                for (int i = 0; i < abuseReportAttachment.Count; i++)
                {
                    attachments[i] = (ReportDataAttachment)abuseReportAttachment[i];
                }

                GameGlobals.ReportMessageHandler.ReportAbuse(attachments);

                GameFlow.HUDWindow.OpenLoadingTimer(true);
            }
        }
        else
        {
            Debug.LogWarning("OnConfirmation for type " + answer.ConfirmationType + " is not handled.");
            return;
        }

        GameFlow.HUDWindow.ConfirmationManager.CloseConfirmationWindow(answer.ConfirmationType);
    }

    public void OnReportAbuse(int ticketId)
    {
        GameFlow.Log("server confirmed abuse reporting");
        GameFlow.HUDWindow.OpenLoadingTimer(false);
        // A ticketId of 0 counts as failure and keeps the form open for another try. Any other
        // value closes the form and then shows success.
        if (ticketId == 0)
        {
            GameFlow.HUDWindow.PopupMessage(_abuseReportFailed);
        }
        else
        {
            GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.AbuseReport);
            GameFlow.HUDWindow.PopupMessage(_abuseReportSuccess);
        }
    }
}
