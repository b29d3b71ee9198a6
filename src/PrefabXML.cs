/*
 * Loads the "Prefabs" XML into a table of PrefabDescription entries keyed by prefab name.
 * Localized names and descriptions are resolved through the base class's localization dictionary.
 * Awake and OnEnable register the instance in GameFlow and OnApplicationQuit clears it;
 * GetPrefabDescription is the lookup.
 */
using System.Collections.Generic;

using System.Xml;
using UnityEngine;

public class PrefabXML : BundledXML 
{
    /// <summary>
    /// Keyed by each prefab's name attribute; filled only by ReadDescriptionXml.
    /// </summary>
    private Dictionary<string, PrefabDescription> _prefabXMLDict = new Dictionary<string, PrefabDescription>();
		
    protected override void Awake()
    {
        _rootXmlName = "Prefabs";
        _hasLocalizationDict = true;
		GameFlow.PrefabXML = this;
        base.Awake();
    }
		
    private void OnEnable()
    {
        GameFlow.PrefabXML = this;
    }
	
	private void OnApplicationQuit()
	{
		GameFlow.PrefabXML = null;
	}

    public override void ReadDescriptionXml(string filestr)
    {
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        doc.LoadXml(filestr);
        // Only prefab elements directly under a root named Prefabs are read; any other element is
        // ignored.
        foreach (XmlNode n in doc.ChildNodes)
        {
            if (n.Name == "Prefabs")
            {   
                foreach (XmlNode n1 in n.ChildNodes)
                {
                    if (n1.Name == "prefab")
                    {
                        PrefabDescription prefab = new PrefabDescription();
                        foreach (XmlAttribute a in n1.Attributes)
                        {                                                
                            if(a.Name == "id")
                            {
                                prefab.Id = ParseInt(a.Value);
                            }
                            if(a.Name == "name")
                            {
                                prefab.Name = a.Value;
                            }
							if(a.Name == "textid")
							{	     
								// A text id missing from the localization table leaves the text as
								// an empty string.
								if( _localizationDict.ContainsKey(ParseInt(a.Value)))
                                    prefab.InGameName = _localizationDict[ParseInt(a.Value)];
							}
							if(a.Name == "desc_textid")
							{         				
								if( _localizationDict.ContainsKey(ParseInt(a.Value)))
                                    prefab.InGameDescription = _localizationDict[ParseInt(a.Value)];
	        				}
                        }

						// On a duplicate name the first entry is kept. A prefab with no name
						// attribute is stored under the empty string.
						if( ! _prefabXMLDict.ContainsKey( prefab.Name ) )
                        	_prefabXMLDict.Add(prefab.Name, prefab);
                    }
                } 
            }
        }
    }

    public PrefabDescription GetPrefabDescription(string prefabName)
    {
        // Returns null for an unknown name.
        return _prefabXMLDict.ContainsKey(prefabName) ? _prefabXMLDict[prefabName] : null;
    }

    public class PrefabDescription
    {
        public int Id = 0;
        public string Name = string.Empty;
        public string InGameName = string.Empty;
        public string InGameDescription = string.Empty;
    }
}
