/*
 * Decides what happens when an asset bundle download fails. The bundle is retried while its
 * failure count is below Configuration.DownloadMaxNumRetries; after that the failure is fatal.
 * OnAssetBundleDownloadFailed looks the bundle up in GameFlow.SceneData.AssetBundleObjects, tracks
 * it in _failingDownloads, and either starts RetryBundleLater or calls
 * OnAssetBundleDownloadFailedFatally. A retry goes through the manager component on
 * DownloadManagerGameObject, and OnAssetBundleDownloadRetrySuccess is the callback that removes
 * the bundle from the failing list. A fatal failure raises OnABDownloadFailedFatally, is recorded
 * once in FatalDownloadFailureBundles, and is passed to the scene builder and, when
 * GameFlow.WarningMsg is set, to the notifier.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using A2m.Server;

public class DownloadFailureHandler : MonoBehaviour
{
	public GameObject DownloadManagerGameObject = null;

	public List<string> FailedBundleNames = null;
	
	/// <summary>
	/// Names of bundles whose failure has not yet been followed by a successful retry; its count
	/// feeds GetNumDownloadsFailingString. A bundle that turns fatal stays in this list.
	/// </summary>
	private List<string> _failingDownloads = new List<string>();
	public List<string> FatalDownloadFailureBundles = new List<string>();

	public delegate void OnAssetBundleDownloadFailedFatallyCB(string bundleName, string error);
	public event OnAssetBundleDownloadFailedFatallyCB OnABDownloadFailedFatally;

	public void Awake()
    {
		this.gameObject.transform.parent = RoomManager.GetPermanentManagerFolder().transform;
	}
	
	/// <summary>
	/// Null when no GameObject is assigned; otherwise the result of the component lookup, which may
	/// itself be null.
	/// </summary>
	public AssetBundleDownloadManager DownloadManager
	{
		get
		{
			if (DownloadManagerGameObject == null)
            {
				return null;
			}
			return DownloadManagerGameObject.GetComponent<AssetBundleDownloadManager>();
		}
	}
	
	public void OnAssetBundleDownloadFailedFatally(string bundleName, string error)
	{
		if (OnABDownloadFailedFatally != null)
        {
			OnABDownloadFailedFatally.Invoke(bundleName, error);
		}

		Debug.LogError(bundleName+"=== Download Fatal Fail: " + error);

		if(!FatalDownloadFailureBundles.Contains(bundleName))
		{
			FatalDownloadFailureBundles.Add(bundleName);
		}
		
		if(GameFlow.SceneBuilder != null)
		{
			GameFlow.SceneBuilder.OnFatalBundleDownloadError(bundleName);	
		}

        if ((bool)GameFlow.WarningMsg)
        {
            GameGlobals.Notifier.Notify(AssetBundleDownload.GetDownloadErrorCode(error), bundleName);
		}
	}

	public void OnAssetBundleDownloadFailed(string bundleName, string error)
	{		
		// A null error becomes an empty string, so the log line and GetDownloadErrorCode both
		// receive a string.
		if(error == null)
		{
			error = string.Empty;
		}
	
		Debug.Log("=== DownloadFailureHandler.OnAssetBundleDownloadFailed("+bundleName+") error="+error);
	
		AssetBundleDownload bundle = null;
		if(GameFlow.SceneData.AssetBundleObjects.TryGetValue(bundleName, out bundle))
		{
			if(!_failingDownloads.Contains(bundleName))
			{
				_failingDownloads.Add(bundleName);
			}
			
			if(bundle.Failures < Configuration.DownloadMaxNumRetries)
			{
				Debug.LogWarning("Retry downloading:" + bundleName + " for the " + bundle.Failures + "th time in " + Configuration.DownloadRetryDelay + " seconds." + GetNumDownloadsFailingString());
				StartCoroutine(RetryBundleLater(bundleName, Configuration.DownloadRetryDelay));
			}
			else
			{
				OnAssetBundleDownloadFailedFatally(bundleName, error);
			}
		}
		else
        {
			// A bundle that is not in the scene's bundle table is neither retried nor recorded;
			// the user is notified directly.
			Debug.LogError("OnAssetBundleDownloadFailed, bundle '" + bundleName + "' does not exist in AssetInfoDictionary!");

			GameGlobals.Notifier.Notify(AssetBundleDownload.GetDownloadErrorCode(error), bundleName);
		}
	}
	
	public IEnumerator RetryBundleLater(string bundleName, float delay)
	{
		AssetBundleDownload bundle = GameFlow.SceneData.AssetBundleObjects[bundleName];
		// At a failure count of 1 or below the retry starts at once; later retries wait for the
		// given delay first.
		if(bundle.Failures > 1)
		{
			yield return new WaitForSeconds(delay);
		}
		
		GameFlow.Log("RetryBundle "+bundleName+" "+delay +"seconds Have Passed. Retry "+ bundle.Failures + " IsLoading? " + bundle.IsLoading + " " + GetNumDownloadsFailingString());
		DownloadManager.StartDownloadOfThisBundle(OnAssetBundleDownloadRetrySuccess, null, bundleName, false);
	}
	
	public string GetNumDownloadsFailingString()
	{
		if(_failingDownloads.Count>0)
        {
			return "("+_failingDownloads.Count+" downloads failing )";
		}
		else
        {
			return "( All downloads succeed )";
		}
	}
	
	public void OnAssetBundleDownloadRetrySuccess(string bundleName, object data)
	{
		if(_failingDownloads.Contains(bundleName))
		{
			_failingDownloads.Remove(bundleName);
		}
		
		GameFlow.LogWarning("Retry download Success for bundle '" + bundleName + "' " + GetNumDownloadsFailingString());
	}
}
