/*
 * Base component for XML configuration that is fetched as an asset bundle, as a versioned XML file
 * or from the Jboss server path, then parsed by a subclass's ReadDescriptionXml. Start-up runs
 * Awake, then Init once GameFlow.SceneData exists (or after the next level load), then
 * LoadXMLBundles once scene data is ready. When a localization dictionary is used, it is
 * downloaded and parsed into _localizationDict first and the description follows, so subclasses
 * can resolve text ids. IsDownloadedAndParsed reports when the required steps have succeeded.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Xml;

using System.Globalization;

public class BundledXML : MonoBehaviour, IDownloadableXML 
{
    public enum DownloadMode
    {
        UNITY3D = 0,
        XML,
        JBOSSSERVER
    }

    public DownloadMode DownloadingMode;

    protected bool _descriptionDownloadedAndParsed    = false;        // set after succesful prase of *.XML
    private bool _localizationDownloadedAndParsed    = false;            // set after succesful prase of *Dictionnary*.XML

    protected string _rootXmlName = string.Empty;
    protected bool _hasLocalizationDict = true;
    protected Dictionary<int, string> _localizationDict = new Dictionary<int, string>();

    /// <summary>
    /// Fixed locale used in XMLDictionaryName, e.g. root "BadgeRewards" gives
    /// "BadgeRewardsDict_en-US"; the LocalizedDictLocale property is not consulted there.
    /// </summary>
    private string _localizedDictLocale = "en-US";

    public string XMLDictionaryName
    {
        get
        {
            if(_hasLocalizationDict)
                return _rootXmlName + "Dict_" + _localizedDictLocale;
            else
                return null;
        }
    }
    
    public static string LocalizedDictLocale
    {
        get{
            string def = "en-US";

            string userLocale = CultureInfo.CurrentCulture.ToString();          // http://en.wikipedia.org/wiki/Locale    language code + country code
            // A culture name of three or more characters is returned as is, so "fr-FR" stays while
            // a bare "fr" falls back to en-US.
            if( userLocale != null && userLocale.Length >= 3)
                return userLocale;
            else
                return def;
        }
    }	

    public string XMLName
    {
        get
        {
            return _rootXmlName;
        }

        set
        {
            _rootXmlName = value;
        }
    }

    protected virtual void Awake()
    {
        AttachToParent();
        // Without scene data yet, Init waits for the next level load.
        if (GameFlow.SceneData != null)
        {
            Init();
        }
        else
        {
            GameFlow.OnLoadLevel += OnLoadLevel;
        }
        
    }

    protected void AttachToParent()
    {
        gameObject.transform.parent = RoomManager.GetPermanentXMLFolder().transform;
    }

    public void Init()
    {
        // LoadXMLBundles needs the scene data's prefab library and bundle manager, so it is
        // deferred to the ready event when the data is not ready yet.
        if (!GameFlow.SceneData.SceneDataReady)
        {
            GameFlow.SceneData.OnSceneDataReady += OnSceneDataReady;
        }
        else
        {
            LoadXMLBundles();
        }
    }

    void OnApplicationQuit()
    {
         GameFlow.SceneData.OnSceneDataReady -= OnSceneDataReady;
    }
    
    private void OnSceneDataReady()
    {
        // Unsubscribing first makes this a one-shot handler.
        GameFlow.SceneData.OnSceneDataReady -= OnSceneDataReady;
        LoadXMLBundles();
    }

    void OnLoadLevel( string levelName )
    {
        GameFlow.OnLoadLevel -= OnLoadLevel;

        Init();
    }
        
    public void LoadXMLBundles()
    {
        // Only one download starts here; with a dictionary, the description is started after the
        // dictionary, by Download or by OnXMLBundlesDownloaded.
        if(_hasLocalizationDict)
            StartCoroutine(Download(XMLDictionaryName, ReadLocalizationXmlPriv));
        else
            StartCoroutine(Download(XMLName, ReadDescriptionXmlPriv));

    }
    

    // it's XML name AND UniqueAssetBundleName. 
    // please name all xml with names containing only alphabetic
    // characters and have a corresponding row with the same name in the Assets table in our DB.
    public string GetDownloadPath(string name)
    {
        AssetInfo ai = null;
        GameFlow.SceneData.PrefabLibrary.AssetObjects.TryGetValue(name, out ai);
        if (ai == null)
        {
            Debug.LogError("No AssetInfo in AssetInfoDictionary for: '" + name + "', go=" + gameObject.name, gameObject);
            GameGlobals.Notifier.Notify(Notifier.PUBLISH_CONFIGURATION_ERROR);
        }
        // Files are versioned by their AssetInfo entry: name "BadgeRewards" with version "3" gives
        // VirtualGoodsXMLPath + "/BadgeRewards.3.xml".
        return Configuration.VirtualGoodsXMLPath + "/" + name + "." + ai.Version + ".xml";
    }

    public virtual string GetJbossDownloadPath(string name)
    {
        return Configuration.JbossServerPath + name;
    }

    public IEnumerator Download(string name, XMLBundleManager.DelegateProcessXml parser)
    {
        if (DownloadingMode == DownloadMode.UNITY3D)
        {
            // The bundle manager only starts the download; this coroutine ends at once and the
            // result arrives in OnXMLBundlesDownloaded.
            GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnXMLBundlesDownloaded, null, name);   
        }
        else if (DownloadingMode == DownloadMode.XML)
        {
            // Waits for DownloadAndParseXML to finish before the chained description step.
            yield return StartCoroutine(XMLBundleManager.DownloadAndParseXML(GetDownloadPath(name), parser));
			
			// follow up on the heels!
			if (_hasLocalizationDict == true && name == XMLDictionaryName)
            {				
				// The description is chained after the dictionary here, as in the JBOSSSERVER
				// branch.
				yield return StartCoroutine (Download (XMLName, ReadDescriptionXmlPriv));
			}
        }
        else if (DownloadingMode == DownloadMode.JBOSSSERVER)
        {
            yield return StartCoroutine(XMLBundleManager.DownloadAndParseXML(GetJbossDownloadPath(name), parser));

            // The chained call passes XMLName, which fails this name test, so the chain stops
            // after one step.
            if (_hasLocalizationDict == true && name == XMLDictionaryName)
            {
                yield return StartCoroutine(Download(XMLName, ReadDescriptionXmlPriv));
            }
        }
    }

    public virtual void OnDownloadError(string error)
    {
        GameGlobals.Notifier.Notify(GameError.Code.ASSET_BUNDLE_DOWNLOAD);
    }

    private void OnXMLBundlesDownloaded(string name, object data)
    {
        TextAsset textAsset = (TextAsset)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(name);
        
        if (name == XMLDictionaryName)
        {
            ReadLocalizationXmlPriv(textAsset.text);
            // The bundle is unloaded once its text has been read; the dictionary then triggers the
            // description bundle through this same callback.
            GameFlow.SceneData.UnloadBundle(name);
            GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnXMLBundlesDownloaded, null, _rootXmlName);
        }
        else if (name == _rootXmlName)
        {
            ReadDescriptionXmlPriv(textAsset.text);
            GameFlow.SceneData.UnloadBundle(name);
        }
        else
        {
            Debug.LogError("XML_DEBUG name ==" + name);
        }
    }
    
    public void ReadLocalizationXml(string filestr)
    {        
        // Clearing first makes a second read replace the dictionary rather than merge into it.
        _localizationDict.Clear();
        
        // save localized strings into _localizationDict
        XmlDocument d = new XmlDocument();
        d.XmlResolver = null;
        d.LoadXml(filestr);
        
        foreach (XmlNode l in d.ChildNodes)
        {
            // The root element must be the root name plus "Dict", e.g. "BadgeRewardsDict".
            if (l.Name == _rootXmlName + "Dict")
            {
                foreach (XmlNode n in l.ChildNodes)
                {
                    // id restarts at -1 for each child, so any child that is not a text element,
                    // or lacks an id, is stored under -1, and only the first such child is kept.
                    int id = -1;
                    
                    if (n.Name == "text")
                    {
                        foreach (XmlAttribute att in n.Attributes)
                        {
                            if (att.Name == "id")
                            {
                                id = ParseInt(att.Value);
                            }
                        }
                    }
                    
                    string value = n.InnerText;

                    // Duplicate ids keep their first text.
                    if(!_localizationDict.ContainsKey(id))
                        _localizationDict.Add(id, value);
                }
            }
        }
    }
    
    private void ReadLocalizationXmlPriv(string fileStr)
    {
        try
        {
            ReadLocalizationXml(fileStr);
            // The flag is set only if parsing did not throw; on failure the error is logged and
            // IsDownloadedAndParsed stays false.
            _localizationDownloadedAndParsed = true;
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message);
            // do nothing
        }
    }    
    
    private void ReadDescriptionXmlPriv(string fileStr)
    {
        try
        {
			ReadDescriptionXml(fileStr);
			_descriptionDownloadedAndParsed = true;
        }
        catch (Exception e)
        {
            Debug.LogError(_rootXmlName + " " + e.Message + e.StackTrace);
            // do nothing
        }
    }

    public virtual void ReadDescriptionXml(string filestr)
    {
        // Subclasses override this to parse their own description.
        Debug.LogError("ReadDescriptionXml() base should never be called!");
    }    

	public static int ParseInt(string str)
	{
        return StringConversion.FromString<int>(str);
	}

    public static float ParseFloat(string str)
    {
        return StringConversion.FromString<float>(str);
    }

    /// <summary>
    /// LoadXMLBundles reads these three settings for file names, mode and chaining, so they take
    /// effect only if set before it runs.
    /// </summary>
    public void Setup(string name, DownloadMode downloadMode, bool isLocalized)
    {        
        _rootXmlName = name;
        DownloadingMode = downloadMode;
        _hasLocalizationDict = isLocalized;
    }

    public bool IsDownloadedAndParsed()
    {
        // Done when the description parsed and the dictionary either parsed or is not used.
        if ((_localizationDownloadedAndParsed || !_hasLocalizationDict)  && _descriptionDownloadedAndParsed)
        {
            return true;
        }
        else
        {
            return false;
        }
    }
}
