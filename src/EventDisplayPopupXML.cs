/*
 * Maps event ids to a popup's level and frequency settings, read from XML that has no localization
 * dictionary. Awake and OnEnable both register the instance as GameFlow.EventDisplayPopupXML, so
 * re-enabling the component restores the reference, and OnApplicationQuit clears it.
 * ReadDescriptionXml fills _eventDisplayPopupXMLDict, and GetEventDisplayPopupInfo reads it.
 */
using System.Collections.Generic;
using System.Xml;
using A2m;
using A2m.Server;

public class EventDisplayPopupXML : BundledXML
{
    private Dictionary<int, EventDisplayPopupInfo> _eventDisplayPopupXMLDict = new Dictionary<int, EventDisplayPopupInfo>();

    protected override void Awake()
    {
        _rootXmlName = "EventDisplayPopup";
        _hasLocalizationDict = false;
        GameFlow.EventDisplayPopupXML = this;
        base.Awake();
    }

    void OnEnable()
    {
        GameFlow.EventDisplayPopupXML = this;
    }

    void OnApplicationQuit()
    {
        GameFlow.EventDisplayPopupXML = null;
    }

    /// <summary>
    /// Holds one event's popup settings. The frequencies are FrequencyType values cast from the
    /// file's integers.
    /// </summary>
    public class EventDisplayPopupInfo
    {
        public int LevelID = -1;
        public FrequencyType DisplayFrequency = FrequencyType.OnLogin;
        public FrequencyType AdFrequency = FrequencyType.OnLogin;

        public EventDisplayPopupInfo(int levelID, FrequencyType displayFrequency, FrequencyType adFrequency)
        {
            LevelID = levelID;
            DisplayFrequency = displayFrequency;
            AdFrequency = adFrequency;
        }
    }

    /// <summary>
    /// The dictionary is not cleared here, so repeated reads add to it, and an event id that is
    /// already present keeps its earlier info.
    /// </summary>
    public override void ReadDescriptionXml(string filestr)
    {
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(filestr);
        foreach (XmlNode node1 in xmlDoc.ChildNodes)
        {
            if (node1.Name == "EventDisplayPopup")
            {
                foreach (XmlNode node2 in node1)
                {
                    if (node2.Name == "Event")
                    {
                        // An absent or non-numeric attribute leaves 0, because TryParse writes 0
                        // on failure.
                        int eventID = 0;
                        int levelID = 0;
                        int displayFrequency = 0;
                        int adFrequency = 0;

                        foreach (XmlAttribute attr in node2.Attributes)
                        {
                            switch (attr.Name)
                            {
                                case "ID":
                                    int.TryParse(attr.Value, out eventID);
                                    break;
                                case "LevelID":
                                    int.TryParse(attr.Value, out levelID);
                                    break;
                                case "DisplayFrequencyID":
                                    int.TryParse(attr.Value, out displayFrequency);
                                    break;
                                // The attribute name is matched exactly as spelled here; a row
                                // using another spelling leaves adFrequency at 0.
                                case "AdFreqencyID":
                                    int.TryParse(attr.Value, out adFrequency);
                                    break;
                            }
                        }

                        // Rows whose ID or LevelID is 0 or missing are dropped.
                        if (eventID != 0 && levelID != 0)
                        {
                            if (!_eventDisplayPopupXMLDict.ContainsKey(eventID))
                            {
                                // The integers are cast without a range check, so a value outside
                                // FrequencyType's defined members is kept as it is.
                                _eventDisplayPopupXMLDict.Add(eventID, new EventDisplayPopupInfo(levelID, (FrequencyType)displayFrequency, (FrequencyType)adFrequency));
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns null for an event id that has no entry.
    /// </summary>
    public EventDisplayPopupInfo GetEventDisplayPopupInfo(int eventID)
    {
        return _eventDisplayPopupXMLDict.ContainsKey(eventID) ? _eventDisplayPopupXMLDict[eventID] : null;
    }
}
