/*
 * Downloads two XML files in sequence from the prefab bundle URL: a localization dictionary, then
 * a description file. It hands their text to virtual read methods. Start waits for the
 * localization step to finish before fetching the description file, so an override of
 * ReadDescriptionXml can rely on ReadLocalizationXml having already run. Both read methods are
 * empty here, so parsing happens only in a subclass that overrides them. Each download keeps its
 * WWW request in a field, which the caller inspects after the coroutine returns.
 */
using System;
using System.Collections;
using UnityEngine;

public class DownloadLocalizationXml : MonoBehaviour
{
	public string FileNameLocalToBundleDir;	
	/// <summary>
	/// Fallback text parsed as the description when the download fails. It must be assigned for
	/// that fallback path to work.
	/// </summary>
	public TextAsset UseInternalXMLIfDownloadFail;

	public string FileNameDict;	
	public TextAsset InternalXMLDownloadFail;
	
	private WWW _www;
	private WWW _wwwLocalization;

	protected void Awake()
    {
		Debug.LogError("========================= DownloadLocalizationXml Obsolete ===========================");
		this.gameObject.transform.parent = RoomManager.GetPermanentXMLFolder().transform;
	}

	public IEnumerator Start()
	{
		yield return StartCoroutine( DownloadAndParseLocalization() ); 
		yield return StartCoroutine(DownloadAndParseFile());
	}

	public IEnumerator DownloadLocalizationXML (string path)
	{
		_wwwLocalization = new WWW(path);
		yield return _wwwLocalization;
	}
    private IEnumerator DownloadAndParseLocalization()
	{
		string filestr = null;
		bool downloadSucceed = false;
        // Example: FileNameDict "Dialog" gives "Dialogen-US.xml", with no separator added,
        // appended after a slash to the prefab bundle URL. Only the en-US file is requested.
        string internalFileName = FileNameDict + "en-US.xml";
        string url = Configuration.GetBundleUrl(AssetInfo.TypeAsset.Prefab) + '/' + internalFileName;

        Uri uri = new Uri(url);
        Debug.Log("DownloadAndParseLocalization uri.AbsoluteUri='" + uri.AbsoluteUri + "'");

        yield return StartCoroutine(DownloadLocalizationXML(uri.AbsoluteUri));
		// An error, null text or empty text all count as failure. On failure the hook receives
		// false and a null string, and there is no fallback text.
		if ( null != _wwwLocalization.error)
		{
			downloadSucceed = false;
			GameFlow.LogError("Downloadable XML error: " + _wwwLocalization.error, this.gameObject);
		}
		else if( null == _wwwLocalization.text)
		{
			downloadSucceed = false; 
			GameFlow.LogError("DownloadXML("+uri.AbsoluteUri+") _www.text == null", this.gameObject); 
		}
		else if( 0 == _wwwLocalization.text.Length)
		{
			downloadSucceed = false;
			GameFlow.LogError("DownloadXML("+uri.AbsoluteUri+") _www.text.Length == 0", this.gameObject); 
        } 
		else if (null != _wwwLocalization.error)
		{
			downloadSucceed = false;
			GameFlow.LogError("DownloadXML("+ uri.AbsoluteUri +") _www.error=" + _wwwLocalization.error, this.gameObject);
		}
		else
        {
			downloadSucceed = true;
			filestr = _wwwLocalization.text;
		}
		ReadLocalizationXml(downloadSucceed, filestr);
	}
	
	/// <summary>
	/// Hook called once per localization attempt, with the outcome and the downloaded text; empty
	/// here.
	/// </summary>
	public virtual void ReadLocalizationXml(bool downloadSucceed, string filestr)
    {

    }
	
	public virtual void ReadDescriptionXml(string filestr)
    {

	}
	
	public IEnumerator DownloadAndParseFile()
	{
		string filestr = null;
		bool downloadSucceed = false;
        string url = Configuration.GetBundleUrl(AssetInfo.TypeAsset.Prefab) + '/' + FileNameLocalToBundleDir;

        Uri uri = new Uri(url);

        yield return StartCoroutine(DownloadXML(uri.AbsoluteUri));
		if ( null != _www.error)
		{
			downloadSucceed = false; 
			GameFlow.LogError("Downloadable XML error: " + _www.error, this.gameObject);
		}
		else if( null == _www.text)
		{
			downloadSucceed = false; 
			GameFlow.LogError("DownloadXML("+uri.AbsoluteUri+") _www.text == null", this.gameObject); 
		}
		else if( 0 == _www.text.Length)
		{
			downloadSucceed = false;
			GameFlow.LogError("DownloadXML("+uri.AbsoluteUri+") _www.text.Length == 0", this.gameObject); 
		} 
		else if (null != _www.error)
		{
			downloadSucceed = false;
			GameFlow.LogError("DownloadXML("+ uri.AbsoluteUri +") _www.error=" + _www.error, this.gameObject);
		}
		else
        {
			downloadSucceed = true;
			filestr = _www.text;
		}
		// A failed description download falls back to the embedded UseInternalXMLIfDownloadFail
		// text instead of skipping the parse.
		if(downloadSucceed)
		{
			ReadDescriptionXml(filestr);
		}
		else
		{
			ReadDescriptionXml(UseInternalXMLIfDownloadFail.text);	
		}
	}
	
	public IEnumerator DownloadXML (string path)
	{
		_www = new WWW(path);
		
		yield return _www;
	}
	
}
