/*
 * Loads an event configuration document and answers which prefab name to use while an event is
 * active. ReadDescriptionXml fills, per event name, a forward map from original to replacement
 * prefab and a reverse map back, plus id-to-name and replacement-to-id lookups; timedEvent nodes
 * go to a separate table of popup names, membership flags and time windows. The active event is
 * chosen by name or by id, and Resolve, InverseResolve and GetActiveEventPrefabDict consult only
 * its maps, passing names through unchanged when no event is active. The instance registers itself
 * on GameFlow in Awake and again whenever it is enabled.
 */
using System;
using System.Xml;
using System.Collections.Generic;

public class EventPrefabsXML: BundledXML
{
	/// <summary>
	/// Holds a name taken from the id-to-name map, or null or empty; HasEvent is false while it is
	/// null or empty, which is the state before any event is chosen.
	/// </summary>
	private string 						_activeEventName;
	private int 						_activeEventID;
	/// <summary>
	/// Event name to a map of original prefab name to replacement prefab name.
	/// </summary>
	private Dictionary<string, Dictionary <string, string>>		_eventPrefabsMap = new Dictionary<string, Dictionary<string, string>>();
	/// <summary>
	/// Event name to a map of replacement name back to original name, used by InverseResolve.
	/// </summary>
	private Dictionary<string, Dictionary <string, string>>		_reverseEventPrefabsMap = new Dictionary<string, Dictionary<string, string>>();
	/// <summary>
	/// Event id to event name; the lookup behind ActiveEvent, ActiveEventID, EventIdFromName and
	/// the id-based Resolve.
	/// </summary>
	private Dictionary<int, string>								_eventIDTONameDict = new Dictionary<int, string>();
	/// <summary>
	/// Replacement prefab name to the id of the last event in the document that used it.
	/// </summary>
	private Dictionary<string, int>								_reversePrefabNameToEvent = new Dictionary<string, int>();
	/// <summary>
	/// Timed event id to its popup names, member flag and sorted time windows.
	/// </summary>
	private Dictionary<int, TimedSocialEventsVO>				_timedSocialEventAssetNames = new Dictionary<int, TimedSocialEventsVO>();

	public EventPrefabsXML(){}
	
	public string ActiveEvent
	{
		get {return _activeEventName;}
		// Accepts only names present in the id map; each match overwrites the id, so when two ids
		// share a name the last one enumerated wins. An unknown name is logged and clears the
		// selection to id 0 and an empty name, which makes HasEvent false.
		set
		{
			bool foundEventInList = false;
			foreach (KeyValuePair<int,string> p in _eventIDTONameDict)
			{
				if(p.Value == value){
					_activeEventID = p.Key;
					_activeEventName = p.Value;
					foundEventInList = true;
				}
			}
			if(!foundEventInList){
				GameFlow.LogError("EventPrefabsXML: Cannot set event="+value);
				_activeEventID = 0;
				_activeEventName = string.Empty;
			}
		}
	}
	
	public int ActiveEventID{
		get{return _activeEventID;}
		// Any id is stored; an id with no entry empties the name, so HasEvent reports false and
		// Resolve passes names through.
		set{	_activeEventID = value;
				string activeName = string.Empty;
				if(_eventIDTONameDict.TryGetValue(_activeEventID, out activeName)){
					_activeEventName = _eventIDTONameDict[_activeEventID];
				}
				else{
					_activeEventName = String.Empty;
				}
		}
	}
	
	public int EventIdFromName(string eventName)
	{
		// Returns -1 when no event has this name, while the ActiveEvent setter falls back to 0.
		int _id=-1;
		foreach (KeyValuePair<int,string> p in _eventIDTONameDict){
			if(p.Value == eventName){
				_id = p.Key;
			}
		}
		return _id;
	}

	/// <summary>
	/// Null when no event is active; otherwise the active event's forward map itself, so changes
	/// made by a caller affect Resolve.
	/// </summary>
	public Dictionary<string, string> GetActiveEventPrefabDict(){		
		return HasEvent?_eventPrefabsMap[ActiveEvent]:null;
	}
	
	public bool HasEvent
	{
		get{
			if( ActiveEvent == null || ActiveEvent.Length == 0) return false;
			return true;
		}
	}
	
	////////////////////////////////////////////////////////////////////////
	// Initialization

	protected override void Awake(){
		_rootXmlName = "event_prefabs";
		_hasLocalizationDict = false;
		gameObject.transform.parent = RoomManager.GetPermanentXMLFolder().transform;
		GameFlow.EventPrefabsXML = this;
		base.Awake();	
	}
	
	
	private void OnEnable()
	{
		// Re-registers on each enable so GameFlow points at this instance again after it is
		// re-enabled.
		GameFlow.EventPrefabsXML = this;
	}
	
    ////////////////////////////////////////////////////////////////////////
    // read xml
	
	public override void ReadDescriptionXml(string filestr)
	{
		GameFlow.Log("EventPrefabsXML.ReadDescriptionXml");
		// The prefab maps are recreated on each read, so events from an earlier document are
		// dropped; the id-to-name map and the timed table are kept and only overwritten key by
		// key.
		_eventPrefabsMap = new Dictionary<string, Dictionary<string, string>>();
		_reverseEventPrefabsMap = new Dictionary<string, Dictionary<string, string>>();
		_reversePrefabNameToEvent = new Dictionary<string, int>();
	
	    XmlDocument xmlDoc = new XmlDocument();
	    // With no resolver, external DTDs and entities referenced by the text are not fetched.
	    xmlDoc.XmlResolver = null;
	   
	    xmlDoc.LoadXml(filestr);
	    // Only a top-level events element is read; other top-level nodes are ignored.
	    foreach (XmlNode node in xmlDoc.ChildNodes){
	        if (node.Name == "events"){
	            foreach (XmlNode eventNode in node.ChildNodes){

	                if (eventNode.Name == "event"){
	                    string eventName = string.Empty;
						// An event without an id attribute gets id 0, the same value the
						// ActiveEvent setter uses for no selection.
						int eventId = 0;
	                    foreach (XmlAttribute attr in eventNode.Attributes){
	                        if (attr.Name == "name"){
	                            eventName = attr.Value.ToString();
	                        }
							if(attr.Name == "id"){
								string eventIdStr = attr.Value.ToString();
								eventId = BundledXML.ParseInt(eventIdStr);
							}
	                    }
	                    // An event without a name is skipped along with its prefab children; a
	                    // repeated name replaces that event's maps with empty ones before its
	                    // prefabs are added.
	                    if(eventName != string.Empty){
		                    _eventPrefabsMap[eventName] = new Dictionary<string, string>();  
		                    _reverseEventPrefabsMap[eventName] = new Dictionary<string, string>();
							_eventIDTONameDict[eventId] = eventName;
	                    }
						else{
							continue;
						}
	                    
	                    foreach (XmlNode prefabNode in eventNode.ChildNodes){
	                        if (prefabNode.Name == "prefab"){
	                            string fromPrefab = string.Empty;
	                            string toPrefab = string.Empty;
	                            foreach (XmlAttribute attr in prefabNode.Attributes){
		                            if (attr.Name == "name"){
		                                fromPrefab = attr.Value.ToString();
		                            }
									else if (attr.Name == "replacement")
									{
										toPrefab = attr.Value.ToString();
									}
	                            }
	                            // A prefab entry counts only with both name and replacement.
	                            // Example: name A and replacement B under an event with id 3 give
	                            // forward A to B, reverse B to A, and B to 3 in the
	                            // replacement-to-event map.
	                            if(fromPrefab != string.Empty && toPrefab != string.Empty){
                                    _eventPrefabsMap[eventName][fromPrefab] = toPrefab;
                                    _reverseEventPrefabsMap[eventName][toPrefab] = fromPrefab;
		                			// Remove then Add lets a later event claim a replacement name
		                			// already used by an earlier one, without Add throwing on a
		                			// duplicate key.
		                			if(_reversePrefabNameToEvent.ContainsKey(toPrefab)){
										_reversePrefabNameToEvent.Remove(toPrefab);
									}
									_reversePrefabNameToEvent.Add(toPrefab, eventId);
	                            }
	                        }
	                    }
	                }
					else if(eventNode.Name == "timedEvent")
					{
						// Timed events are stored under their own timedEventId, not in the prefab
						// maps.
						AddToTimedSocialEventsDictionary(eventNode);
						continue;
					}
	            }
	        }
	    }
	}
	
	/// <summary>
	/// Reads one timedEvent node. The timedEventId attribute is parsed with int.Parse, so a
	/// non-numeric value throws, and creates a fresh entry that replaces any earlier one with that
	/// id; without that attribute the node is ignored. Each prefab child sets popup names and the
	/// member flag, and each of its timePeriod children adds a window whose start and end strings
	/// are kept alongside their DateTime.Parse results.
	/// </summary>
	private void AddToTimedSocialEventsDictionary(XmlNode timedSocialEventsNode)
	{
		int timedEventId = -1;
		
		foreach (XmlAttribute attr in timedSocialEventsNode.Attributes)
		{
			if (attr.Name == "timedEventId")
			{
				string idValue = attr.Value.ToString();
				timedEventId = int.Parse(idValue);
				_timedSocialEventAssetNames[timedEventId] = new TimedSocialEventsVO();
			}
		}
		
		if(timedEventId != -1)
		{
			foreach (XmlNode node in timedSocialEventsNode)
			{
				if(node.Name == "prefab")
				{
					foreach (XmlAttribute attr in node.Attributes)
					{
						if(attr.Name == "activePopup")
						{
							_timedSocialEventAssetNames[timedEventId].ActivePopupName = attr.Value.ToString();
						}
						else if(attr.Name == "partyPopup")
						{
							_timedSocialEventAssetNames[timedEventId].PartyPopupName = attr.Value.ToString();
						}
						else if (attr.Name == "isMemberOnly")
						{
							// Any value other than "0", including an empty one, means member only.
							_timedSocialEventAssetNames[timedEventId].IsMemberOnly = attr.Value.ToString()=="0"?false:true;
						}
					}
					
					foreach (XmlNode subNode in node.ChildNodes)
					{
						if(subNode.Name == "timePeriod")
						{
							TimeWindow timeWindow = new TimeWindow();
							
							foreach (XmlAttribute attr in subNode.Attributes)
							{
								if(attr.Name == "startTime")
								{
									timeWindow.Start = attr.Value.ToString();
									timeWindow.StartDateTime = DateTime.Parse(timeWindow.Start);
								}
								else if(attr.Name == "endTime")
								{
									timeWindow.End = attr.Value.ToString();
									timeWindow.EndDateTime = DateTime.Parse(timeWindow.End);
								}
							}
							
							_timedSocialEventAssetNames[timedEventId].TimeWindows.Add(timeWindow);
						}
					}
				}
			}
			
			// Sorting runs once per node, after every prefab child has added its windows.
			_timedSocialEventAssetNames[timedEventId].TimeWindows.Sort(new SortTimeEventsByAscendingStartDates());
		}
	}
	
	
	/// <summary>
	/// Returns the active popup name of a timed event, or an empty string for an unknown id.
	/// </summary>
	public string ResolveTimedSocialEventPrefab(int timedSocialEventId)
	{
		if (_timedSocialEventAssetNames.ContainsKey(timedSocialEventId))
		{
			return _timedSocialEventAssetNames[timedSocialEventId].ActivePopupName;
		}
		return string.Empty;
	}
	
	public bool IsMemberOnlyTimedEvent(int timedSocialEventId)
	{
		if (_timedSocialEventAssetNames.ContainsKey(timedSocialEventId))
		{
			return _timedSocialEventAssetNames[timedSocialEventId].IsMemberOnly;
		}
		return false;
	}
	
	/// <summary>
	/// Exposes the table itself, not a copy.
	/// </summary>
	public Dictionary<int, TimedSocialEventsVO> TimedSocialEventAssetNames
	{
		get{return _timedSocialEventAssetNames;}
	}
	
	/// <summary>
	/// Maps a prefab name to the active event's replacement; with no active event, or no entry for
	/// this name, the input comes back unchanged. Example: if the active event maps A to B,
	/// Resolve("A") gives "B" and Resolve("C") gives "C".
	/// </summary>
	public string Resolve( string prefabName )
	{	
         Dictionary<string, string> prefabDict = null;
        if(HasEvent && _eventPrefabsMap.TryGetValue(ActiveEvent, out prefabDict)){
           	string replaceName = prefabName;
           	// TryGetValue overwrites replaceName even on a miss, which is why the miss path
           	// returns prefabName rather than replaceName.
           	if( prefabDict.TryGetValue(prefabName, out replaceName) ){
				GameFlow.Log("=-=-=-=- EventPrefabXML:"+prefabName+" -> "+replaceName );
							return replaceName;
			}
		}
		return prefabName;
	}
	
	/// <summary>
	/// Same lookup as Resolve, but for the event with this id instead of the active one.
	/// </summary>
	public string Resolve( string prefabName, int eventId)
	{	
		string eventName= string.Empty;
		if(_eventIDTONameDict.TryGetValue(eventId, out eventName)){
			eventName=  _eventIDTONameDict[eventId];
		}
		
         Dictionary<string, string> prefabDict = null;
        if(_eventPrefabsMap.TryGetValue(eventName, out prefabDict)){
           	string replaceName = prefabName;
           	if( prefabDict.TryGetValue(prefabName, out replaceName) ){
					return replaceName;
			}
		}
		return prefabName;
	}
	
	/// <summary>
	/// With no active event the same list instance is returned, not a copy; otherwise a new list of
	/// resolved names in the same order.
	/// </summary>
	public List<string> Resolve( List<string> prefabNames )
	{
		if(HasEvent){
			List<string> names = new List<string>();
		
			foreach (string name in prefabNames)
			{
				names.Add( Resolve(name) );
			}
			return names;
		}
		return prefabNames;
	}
	
	/// <summary>
	/// Reverse of Resolve for the active event: a replacement name gives back its original prefab
	/// name, and any other name comes back unchanged.
	/// </summary>
	public string InverseResolve( string prefabName )
	{
        Dictionary<string, string> prefabDict = null;
        if(HasEvent && _reverseEventPrefabsMap.TryGetValue(ActiveEvent, out prefabDict)){
           	string replaceName = prefabName;
           	if( prefabDict.TryGetValue(prefabName, out replaceName) ){
				GameFlow.Log("=-=-=-=- EventPrefabXML:"+prefabName+" <- "+replaceName );
				return replaceName;
			}
		}
		return prefabName;
	}
	
	/// <summary>
	/// Gives the id of the event whose replacement this name is, or 0 when no event uses it.
	/// </summary>
	public int GetEventFromPrefabName (string prefabName)
	{
		int eventId = 0;
		
		if(_reversePrefabNameToEvent.ContainsKey(prefabName)){
			eventId = _reversePrefabNameToEvent[prefabName];
		}
		
		return eventId;
	}

    /// <summary>
    /// Orders time windows by the time of day of their Start strings, parsing each again with
    /// DateTime.Parse on every comparison.
    /// </summary>
    internal class SortTimeEventsByAscendingStartDates : IComparer<TimeWindow>
    {
        public SortTimeEventsByAscendingStartDates()
        {
        }

        public int Compare(TimeWindow a, TimeWindow b)
        {
			DateTime aDate = DateTime.Parse(a.Start);
			DateTime bDate = DateTime.Parse(b.Start);
            
			int result = (int)aDate.TimeOfDay.TotalSeconds.CompareTo(bDate.TimeOfDay.TotalSeconds);

            return result;
        }
    }
	
}
