/*
 * Coordinates a download run. Start subscribes to scene-data readiness and to fatal bundle
 * failures. When scene data is ready, it requests the prefab library keys from the
 * AssetBundleDownloadManager, hides the loading screen and marks itself initialized so
 * DownloaderGUI starts polling progress. Failures are counted and passed to the GUI. Completion,
 * reported back by the GUI, swaps the progress display for a confirmation window whose answer
 * opens one of two configured pages outside the editor.
 */
using System.Collections.Generic;
using UnityEngine;

public class DownloaderMain : MonoBehaviour, IPrefabDownloader
{
	public GameObject MyAssetBundleDownloadManager;
	public GameObject MyDownloadFailureHandler;
	private bool _downloadInitialized = false;
	private int mi_FatalFailures;
	private AssetBundleDownloadManager m_ABDM;
	private DownloaderGUI m_GUI;
	private bool m_AllDone;
	
	public bool DownloadInitialized
	{
		get { return _downloadInitialized; }
	}

	/// <summary>
	/// These references are fetched in Awake so they are set before any subscribed handler can use
	/// them.
	/// </summary>
	public void Awake()
	{
		m_ABDM = MyAssetBundleDownloadManager.GetComponent<AssetBundleDownloadManager>();
		m_GUI = gameObject.GetComponent<DownloaderGUI>();
	}

	public void Start()
	{
		SceneData t_SceneData = gameObject.GetComponent<SceneData>();
		t_SceneData.OnSceneDataReady += OnSceneDataReady;
		DownloadFailureHandler t_FailureHandler = MyDownloadFailureHandler.GetComponent<DownloadFailureHandler>();
		t_FailureHandler.OnABDownloadFailedFatally += OnAssetBundleDownloadFailedFatally;
	}

	public void OnSceneDataReady()
	{
		List<string> t_Prefabs = new List<string>( GameFlow.SceneData.LevelData.PrefabLibs.AssetObjects.Keys );

		if(Application.isEditor)
		{
			// In the editor only about 5% of the keys are kept. For example, 40 keys gives
			// (int)2.0000005 = 2, so the first two listed keys remain, while 10 keys gives 0.
			int i_Count = (int)(t_Prefabs.Count * 0.050000012f);
			t_Prefabs.RemoveRange( i_Count, (t_Prefabs.Count - i_Count) );
			m_ABDM.StartDownloadOfTheseBundles((IPrefabDownloader)this, t_Prefabs, false);
		}
		else
		{
			m_ABDM.StartDownloadOfTheseBundles((IPrefabDownloader)this, t_Prefabs, false);
		}
		
		// Login's loading screen gives way to the downloader's own progress display and its YES/NO.
		GameFlow.EnableLoadingScreen(false, false);
		// DownloaderGUI checks this flag every frame before reading the manager's counts.
		_downloadInitialized = true;
		string t_Message = string.Empty;
		if(GameGlobals.LocalizationHandler.GetUIText("DL_Status_Downloading", out t_Message))
		{
			m_GUI.SetStatus(t_Message);
		}
	}
	
	/// <summary>
	/// The counter is cumulative and is passed whole, because the GUI stores it and uses it in its
	/// completion check.
	/// </summary>
	public void OnAssetBundleDownloadFailedFatally(string bundleName, string error)
	{
		mi_FatalFailures++;
		m_GUI.OnFatalFailure(mi_FatalFailures, error);
	}

	public void OnPrefabReadyToInstanciate(string prefabName)
	{
		Debug.Log( "Downloaded: " + prefabName );
	}
	
	public void OnPrefabsDownloadComplete()
	{
		// The GUI calls this every frame while the counts stay at the total, so only the first
		// call switches the display.
		if(m_AllDone)
		{
			return;
		}
		m_AllDone = true;
		string t_Message = string.Empty;
		if(GameGlobals.LocalizationHandler.GetUIText("DL_Status_Done", out t_Message))
		{
			m_GUI.SetStatus(t_Message);
		}
		m_GUI.ShowMonkey(false);
		m_GUI.ShowDownloadStats(false);
		m_GUI.ShowConfirmationWindow(true);
	}
	
	public void OnConfirmation( ConfirmationDefines.ConfirmationAnswer a_Answer )
	{
		bool ab_Accepted = a_Answer.IsAccepted;
		// Outside the editor, accepting opens the game page and declining opens the logout page;
		// in the editor the answer is only logged.
		if(!Application.isEditor)
		{
			if(ab_Accepted)
			{
				Application.OpenURL( Configuration.GameUrl );
			}
			else
			{
				Application.OpenURL( Configuration.LogoutUrl );
			}
		}
		else
		{
			Debug.Log( "Got confirmation: " + 
			    		(ab_Accepted ? "Play DraraRex" : "Go to main page.") );
		}
		
		m_GUI.ShowConfirmationWindow(false);
	}
}
