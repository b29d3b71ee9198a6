/*
 * Runs the download screen. Start finds the monkey frames, labels, progress bars and confirmation
 * box by scene path, waits until localization is ready, then sets the status and title texts. Each
 * frame, Update advances the monkey animation. Once DownloaderMain reports the download as
 * initialized, Update also copies the file and byte counts from the AssetBundleDownloadManager
 * into the labels and bar widths. When downloaded plus failed files reach the requested total, it
 * calls back into DownloaderMain to finish.
 */
using System.Collections;
using UnityEngine;

public class DownloaderGUI : MonoBehaviour
{
	private int mi_CurrMonkey;
	private long mi_TimeOfLastUpdate;
    private static int MONKEY_ANIM_LENGTH = 16;
    private static long MONKEY_ANIM_TICKS_PER_FRAME = 200000;
	private GameObject[] mt_Monkeys = new GameObject[MONKEY_ANIM_LENGTH];
	private bool mb_ShowMonkey = true;
	
	private float FULL_PROGRESS_BAR_WIDTH = 105f;
	
	private GUIText m_FilesDownloaded;
	private GUIText m_BytesDownloaded;
	private GUIText m_Status;
	private GUIText m_Warning;
	
	private GUITexture m_FilesProgress;
	private GUITexture m_BytesProgress;
	private UIContainer m_ConfirmationCtr;
	private UIConfirmation m_ConfirmationUI;
	
	private AssetBundleDownloadManager m_ABDM;
	private DownloaderMain m_Main;
	private int mi_NumFailures;
	
	IEnumerator Start()
	{
		for(int i=0; i<MONKEY_ANIM_LENGTH; ++i)
		{
			// Frame names use a two-digit index, so i = 3 finds "V2_MonkeyRun_03".
			mt_Monkeys[i] = GameObject.Find( string.Format("UI/Monkey Animation/V2_MonkeyRun_{0:00}", i ) );
			Vector3 t_Position = mt_Monkeys[i].transform.position;
			t_Position.z = 2;
			mt_Monkeys[i].transform.position = t_Position;
			// Every frame starts hidden; AnimateMonkey then turns frames on in sequence.
			mt_Monkeys[i].active = false;
			// Copying frame 0's pixelInset puts all sixteen frames in the same screen rectangle.
			mt_Monkeys[i].guiTexture.pixelInset = mt_Monkeys[0].guiTexture.pixelInset;
		}
		
		m_FilesDownloaded = GameObject.Find("UI/Labels/Files").guiText;
		m_BytesDownloaded = GameObject.Find("UI/Labels/Bytes").guiText;
		m_Status = GameObject.Find("UI/Labels/Status").guiText;
		m_Warning = GameObject.Find("UI/Labels/Warning").guiText;
		// The warning stays hidden until OnFatalFailure shows it.
		m_Warning.enabled = false;
		
		m_FilesProgress = GameObject.Find("UI/Progress Bars/File Progress").guiTexture;
		m_BytesProgress = GameObject.Find("UI/Progress Bars/Bytes Progress").guiTexture;
		GameObject t_ConfirmationBox = GameObject.Find("UI/ConfirmationMsg" );
		m_ConfirmationCtr = t_ConfirmationBox.GetComponent<UIContainer>();
		m_ConfirmationUI = t_ConfirmationBox.GetComponent<UIConfirmation>();
		m_Main = gameObject.GetComponent<DownloaderMain>();
		// The manager comes from DownloaderMain's public field, so DownloaderMain must sit on this
		// same GameObject.
		m_ABDM = m_Main.MyAssetBundleDownloadManager.GetComponent<AssetBundleDownloadManager>();
		
		// Zero totals give empty bars and cannot trigger completion, because completion needs a
		// positive total.
		SetNumFilesDownloaded(0,0);
		SetNumBytesDownloaded(0,0);
		// The texts come with the XML bundles, which load once the scene data is ready.
		while(!GameGlobals.LocalizationHandler.LocalizationReady)
		{
			yield return null;
		}
		string t_Init = string.Empty;
		// The key depends on whether DownloaderMain has already started the download by the time
		// localization becomes ready.
		if(GameGlobals.LocalizationHandler.GetUIText(m_Main.DownloadInitialized ? "DL_Status_Downloading" : "DL_Status_Initializing", out t_Init))
		{
			SetStatus(t_Init);
		}
		
		// This runs after the localization wait so the confirmation message can be looked up.
		InitConfirmationBox();
		string t_Title = string.Empty;
		if(GameGlobals.LocalizationHandler.GetUIText("DL_Title", out t_Title))
		{
			GameObject tx_Title = GameObject.Find("UI/Labels/_Title");
			tx_Title.guiText.text = t_Title;
		}
	}
	
	/// <summary>
	/// Failed files count as finished, so 8 downloaded plus 2 failures out of 10 requested
	/// completes. Update calls this every frame, so completion is reported repeatedly, and
	/// DownloaderMain acts only on the first call.
	/// </summary>
	public void SetNumFilesDownloaded(int ai_NumFiles, int ai_TotalFiles)
	{
		if(ai_NumFiles + mi_NumFailures == ai_TotalFiles && ai_TotalFiles > 0)
		{
			m_Main.OnPrefabsDownloadComplete();
		}
		
		string t_FormatString = string.Empty;
		if(GameGlobals.LocalizationHandler.GetUIText("DL_Files", out t_FormatString))
		{
			m_FilesDownloaded.text = string.Format(t_FormatString, ai_NumFiles, ai_TotalFiles);
		}
		
		Rect t_UpdatedProgress = m_FilesProgress.pixelInset;
		// The 105-pixel bar is scaled by the completed fraction, so 3 of 12 files gives 26.25
		// pixels. A zero total yields zero width instead of dividing by zero.
		t_UpdatedProgress.width = (ai_TotalFiles > 0) ? (FULL_PROGRESS_BAR_WIDTH * ((float)ai_NumFiles/ai_TotalFiles)) : 0;
		m_FilesProgress.pixelInset = t_UpdatedProgress;
	}
	
	public void SetNumBytesDownloaded(int ai_NumBytes, int ai_TotalBytes)
	{
		string t_FormatString = string.Empty;
		if(GameGlobals.LocalizationHandler.GetUIText("DL_Megs", out t_FormatString))
		{
			// Integer division shows whole mebibytes and drops the remainder, so 1,572,864 bytes
			// displays as 1.
			m_BytesDownloaded.text = string.Format(t_FormatString, ai_NumBytes / (1024*1024), ai_TotalBytes / (1024*1024));
		}
		
		Rect t_UpdatedProgress = m_BytesProgress.pixelInset;
		t_UpdatedProgress.width = (ai_TotalBytes > 0) ? (FULL_PROGRESS_BAR_WIDTH * ((float)ai_NumBytes/ai_TotalBytes)): 0;
		m_BytesProgress.pixelInset = t_UpdatedProgress;
	}
	
	public void SetStatus(string as_Status)
	{
		m_Status.text = as_Status;
	}
	
	/// <summary>
	/// Hiding deactivates every frame at once. Showing only resumes the animation, and frames
	/// reappear as AnimateMonkey activates them.
	/// </summary>
	public void ShowMonkey( bool ab_Visible )
	{
		mb_ShowMonkey = ab_Visible;
		if(!ab_Visible)
		{
			for(int i=0; i<MONKEY_ANIM_LENGTH; ++i)
			{
				mt_Monkeys[i].active = false;
			}
		}
	}
	
	public void ShowDownloadStats( bool ab_Visible )
	{
		m_FilesDownloaded.enabled = ab_Visible;
		m_FilesProgress.enabled = ab_Visible;
		m_BytesDownloaded.enabled = ab_Visible;
		m_BytesProgress.enabled = ab_Visible;
	}
	
	public void ShowConfirmationWindow(bool ab_Visible)
	{
		m_ConfirmationCtr.SetDisplay(ab_Visible);
	}
	
	/// <summary>
	/// ai_NumFailures is DownloaderMain's running total, not an increment. Storing it here lets the
	/// completion check count these failed files as finished.
	/// </summary>
	public void OnFatalFailure(int ai_NumFailures, string error)
	{
		m_Warning.enabled = true;
		string t_Message = string.Empty;
		if(GameGlobals.LocalizationHandler.GetUIText("DL_DownloadFailureWarning", out t_Message))
		{
			// The count and error text are joined with a space and passed as a single format
			// argument.
			m_Warning.text = string.Format(t_Message, ai_NumFailures + " " + error);
		}
		mi_NumFailures = ai_NumFailures;
	}
	
	void Update()
	{
		if(mb_ShowMonkey)
			AnimateMonkey();
		// Polling starts only after DownloaderMain has requested the bundles.
		if(m_Main.DownloadInitialized)
		{
			SetNumFilesDownloaded(m_ABDM.DownloadedFiles, m_ABDM.RequestedFiles);
			SetNumBytesDownloaded(m_ABDM.DownloadedBytes, m_ABDM.RequestedBytes);
		}
	}
	
	
	/// <summary>
	/// The box starts hidden and is shown by DownloaderMain once downloading is complete.
	/// </summary>
	private void InitConfirmationBox()
	{
		m_ConfirmationCtr.SetDisplay(false);
		string t_Message = string.Empty;
		GameGlobals.LocalizationHandler.GetUIText("DL_Done_Confirmation", out t_Message);
		m_ConfirmationUI.SetStats( gameObject, ConfirmationDefines.ConfirmationTypes.Downloader, 
									t_Message, null );
	}
	
	private void AnimateMonkey()
	{
		// A tick is 100 nanoseconds, so 200000 ticks is 20 ms; frames advance at most once per 20
		// ms and never more than once per Update. The last-update time starts at 0, so the first
		// call advances immediately.
		System.DateTime t_Time = System.DateTime.Now;
		if(t_Time.Ticks - mi_TimeOfLastUpdate > MONKEY_ANIM_TICKS_PER_FRAME)
		{
			int i_Prev = mi_CurrMonkey;
			// Adding the length before subtracting keeps the modulo non-negative: with
			// mi_CurrMonkey at 0, this shows frame 0 and hides frame (0+16-1)%16 = 15.
			int i_Last = (mi_CurrMonkey + MONKEY_ANIM_LENGTH - 1) % MONKEY_ANIM_LENGTH;
			mt_Monkeys[i_Prev].active = true;
			mt_Monkeys[i_Last].active = false;
			mi_CurrMonkey = (mi_CurrMonkey + 1) % MONKEY_ANIM_LENGTH;
			mi_TimeOfLastUpdate = t_Time.Ticks;
		}
	}
}
