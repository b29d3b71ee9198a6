/*
 * Runs HTTP GET requests as Unity coroutines on this component and passes each result to a
 * callback object, either as text or as raw bytes. Each public entry point starts its coroutine.
 * The coroutine waits for the WWW request, reads the text or bytes, reports them with a false
 * flag, and then disposes the request.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Crisp.AutoSuggest.Interfaces;

[AddComponentMenu("Managers/CrispDownloader")]
public class CrispDownloader : MonoBehaviour, IDownload
{
	#region IDownload implementations
	public void HttpGetToString(string Uri, StateObj state, IHttpStringCallBack callBackMethod)
	{
		StartCoroutine(StartStringDownloadRequest(Uri, state, callBackMethod));
	}
	#endregion

	private void Awake()
	{
		gameObject.transform.parent = RoomManager.GetPermanentManagerFolder().transform;
	}

	private IEnumerator StartStringDownloadRequest(string Uri, StateObj state, IHttpStringCallBack callBackMethod)
	{
		string crispAnswer = string.Empty;
		// Spaces become '+', so a query such as "hello world" is sent as "hello+world". The byte
		// variant passes its URI unchanged.
		WWW www = new WWW(Uri.Replace(' ','+'));
		if (www != null )
		{
			yield return www;
			crispAnswer = www.text;
		}
		callBackMethod.HttpStringData(crispAnswer, state, false);
		www.Dispose();
		www = null;
		yield return www;
	}

	public void HttpGetToByteArray(string Uri, StateObj state, IHttpByteCallBack callbackMethod)
	{
		StartCoroutine(StartByteDownloadRequest(Uri, state, callbackMethod));
	}

	private IEnumerator StartByteDownloadRequest(string Uri, StateObj state, IHttpByteCallBack callbackMethod)
	{
		byte[] crispAnswer = null;

		WWW www = new WWW(Uri);
		if (www != null )
		{
			yield return www;
			crispAnswer = www.bytes;
		}

		callbackMethod.HttpByteData(crispAnswer, state, false);
		www.Dispose();
		www = null;
		yield return www;
	}
}
