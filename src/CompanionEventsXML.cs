/*
 * Loads companion event definitions from XML into a lookup keyed by trigger zone, and answers
 * queries against it. Awake registers the instance on GameFlow.CompanionEvents before the base
 * setup runs, and OnApplicationQuit clears that reference. ReadDescriptionXml needs the inherited
 * localization dictionary to be filled first, because each event's text is resolved from it while
 * parsing. CompanionEventValidation picks the event for a zone by checking quest state through
 * GameFlow. The other lookups scan every zone's list for a tutorial name, tutorial id or event id.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using CompanionDefines;

public class CompanionEventsXML : BundledXML 
{
	public static string END_CONVERSATION_LINE = "END_CONVERSATION_LINE";
    
	/// <summary>
	/// Maps a zone key, either levelId_goId or "noTrigger", to its events in file order. One event
	/// object is added under every zone it lists, so it can appear in several lists.
	/// </summary>
	private Dictionary<string, List<CompanionEvent>> _companionEventDict = new Dictionary<string, List<CompanionEvent>>();
	
	protected override void Awake()
    {
		_rootXmlName = "CompanionEvent";
		GameFlow.CompanionEvents = this;
        base.Awake();
    }

	void OnApplicationQuit()
    {
		GameFlow.CompanionEvents = null;
	}
	
	public override void ReadDescriptionXml(string filestr)
    {
		// The check comes before Clear, so a call made too early leaves the previously loaded
		// events in place.
		if (_localizationDict.Count == 0)
        {
			Debug.LogError("Localization dictionary xml must be read before description xml");
			return;
		}
		
		_companionEventDict.Clear();
		
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(filestr);
 
        foreach (XmlNode node1 in xmlDoc.ChildNodes)
        {
            if (node1.Name == "events")
            {
            	foreach(XmlNode node2 in node1)
                {
					if(node2.Name == "event")
	               	{
						// Absent attributes keep these defaults. A textId that is missing, or not
						// found in the localization dictionary, leaves the text empty.
						List<string> levelIdGoIdList = new List<string>();
						
						int eventId = -1;
						bool isPersistent = false;
						int questId = -1;
						int subQuestId = -1;
						bool completed = false;
						string txt = string.Empty;
						int tutorialId = -1;
						string name = string.Empty; 

						foreach(XmlAttribute attr in node2.Attributes)
	                	{
							if(attr.Name == "eventId")
							{
								eventId = ParseInt(attr.Value);
							}
							else if(attr.Name == "isPersistent")
							{
								isPersistent = (ParseInt(attr.Value) == 1);
							}
							else if(attr.Name == "questId")
							{
								questId = ParseInt(attr.Value);
							}
							else if(attr.Name == "completed")
							{
								completed = (ParseInt(attr.Value) == 1);
							}
							else if(attr.Name == "subQuestId")
							{
								subQuestId = ParseInt(attr.Value);
							}
							else if(attr.Name == "tutorialId")
							{
								tutorialId = Int32.Parse(attr.Value);
							}
							else if(attr.Name == "name")
							{
								name = attr.Value; 		
							}
							else if(attr.Name == "textId")
							{
								int textId = Int32.Parse(attr.Value);
								if (_localizationDict.ContainsKey(textId))
                                {
									txt = _localizationDict[textId];
								}
							}
	                	}
	                	
						// An event with no child nodes is stored under "noTrigger". An event whose
						// children include no zone element, for example only a comment, ends with
						// an empty key list and is not stored at all.
						if(node2.ChildNodes.Count>0)
						{
							foreach(XmlNode node3 in node2)
		                	{
								if(node3.Name == "zone")
								{
									string levelId = string.Empty;
									string goId = string.Empty;

									foreach(XmlAttribute attr in node3.Attributes)
				                	{
										if(attr.Name == "levelId")
										{
											levelId = attr.Value;
										}
										else if(attr.Name == "goId")
										{
											goId = attr.Value;
										}
				                	}

									// Example: levelId "12" and goId "door" give the key
									// "12_door". A missing attribute leaves its side empty, as in
									// "12_".
									levelIdGoIdList.Add(levelId+"_"+goId);
								}
				            }
						}
						else
						{
							levelIdGoIdList.Add("noTrigger");
						}
						
						CompanionDefines.CompanionEvent evt = new CompanionDefines.CompanionEvent(eventId, isPersistent, questId, completed, subQuestId, txt, tutorialId, name); 
						
						foreach(string levelIdGoId in levelIdGoIdList)
							{
							if(!_companionEventDict.ContainsKey(levelIdGoId))
					        {
								_companionEventDict.Add(levelIdGoId, new List<CompanionEvent>());
							}
							_companionEventDict[levelIdGoId].Add(evt);
						}
		            }
		        }
            }
        }
    }
	
	/// <summary>
	/// Collects the ids of every stored event whose TutorialId equals the given event's, including
	/// the given event itself when it is stored. An event filed under two zones is seen twice, so
	/// its id is added twice. Events without a tutorialId keep -1, so such an event matches every
	/// other event that lacks one.
	/// </summary>
	public List<int> GetRelatedCompanionEvent(CompanionEvent companionEvent)
	{
		List<int> relatedCompanionEventId = new List<int>();
		
		foreach(KeyValuePair<string,List<CompanionEvent>> kv in _companionEventDict)
		{
			foreach(CompanionEvent evt in kv.Value)
			{
				if(evt.TutorialId == companionEvent.TutorialId)
				{
					relatedCompanionEventId.Add(evt.EventId);
				}
			}
		}
		
		return relatedCompanionEventId;
	}
	
	public CompanionEvent CompanionEventValidation(string zoneId)
    {
		return CompanionEventValidation(zoneId, false); 
	}
	
	/// <summary>
	/// Returns null when there is no player or the zone key is unknown. Events whose
	/// QuestRequiredId is set but not present in QuestsList are skipped. The first event that
	/// passes that gate decides the result: if its further check fails, null is returned without
	/// trying later events.
	/// </summary>
	public CompanionEvent CompanionEventValidation(string zoneId, bool skipValidations)
	{
		if(GameFlow.Player != null && _companionEventDict.ContainsKey(zoneId))
        {
			foreach(CompanionEvent evt in _companionEventDict[zoneId])
            {
				// With skipValidations, the zone's first event is returned regardless of quest
				// state.
				if(skipValidations){
					return evt;
				}
				
				bool questRequired = evt.QuestRequiredId != -1;
				
				if(!questRequired || (questRequired && GameFlow.QuestManager.QuestsList.ContainsKey(evt.QuestRequiredId)))
                {
					// With Completed set, the event is returned only once its required quest is
					// completed; otherwise the search ends with null.
					if(evt.Completed)
                    {
						if(!GameFlow.QuestManager.IsQuestCompleted(evt.QuestRequiredId))
                        {	
							return null;
						}
					}
					else if(evt.SubQuestRequiredId != -1)
                    {
						// A missing quest tracker counts as the objective not being current.
						if(GameFlow.HUDWindow.QuestTracker == null || !GameFlow.HUDWindow.QuestTracker.IsCurrentObjective(evt.SubQuestRequiredId))
                        {
							return null;
						}
					}
					
					return evt;
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// break leaves only the inner loop, so the scan continues through later zones and a match
	/// there replaces an earlier one. The result is the last match in the dictionary's enumeration
	/// order, or null if there is none.
	/// </summary>
	public CompanionEvent GetCompanionEvent(string tutorialName)
    {
		CompanionEvent result = null;
		foreach(string zone in _companionEventDict.Keys)
        {
			if(_companionEventDict[zone] != null)
            {
				foreach(CompanionEvent evt in _companionEventDict[zone])
                {
					if(evt != null && evt.TutorialName == tutorialName)
                    {
						result = evt;
						break;
					}
				}
			}
		}
		return result;
	}
	
	/// <summary>
	/// Same scan as the name lookup, matching TutorialId instead, with the same last-match result.
	/// </summary>
	public CompanionEvent GetCompanionEvent(int tutorialId)
    {
		CompanionEvent result = null;
		foreach(string zone in _companionEventDict.Keys)
        {
			if(_companionEventDict[zone] != null)
            {
				foreach(CompanionEvent evt in _companionEventDict[zone])
                {
					if(evt != null && evt.TutorialId == tutorialId)
                    {
						result = evt;
						break;
					}
				}
			}
		}
		
		return result;
	}
	
	/// <summary>
	/// Same scan again, matching EventId. Because one event object sits in each of its zones, the
	/// repeats of it give the same result.
	/// </summary>
	public CompanionEvent GetCompanionEventByEventId(int eventId)
    {
		CompanionEvent result = null;
		
		foreach(string zone in _companionEventDict.Keys)
        {
			if(_companionEventDict[zone] != null)
            {
				foreach(CompanionEvent evt in _companionEventDict[zone])
                {
					if(evt != null && evt.EventId == eventId)
                    {
						result = evt;
						break;
					}
				}
			}
		}
		
		return result;
	}
	
	/// <summary>
	/// Returns one entry per requested id, in the same order, with null where no event has that id.
	/// Duplicate ids give duplicate entries.
	/// </summary>
	public List<CompanionEvent> GetCompanionEventsByEventId(List<int> eventIds)
    {
		List<CompanionEvent> results = new List<CompanionEvent>();
		
		foreach(int eventId in eventIds)
        {
			CompanionEvent result = GetCompanionEventByEventId(eventId);
			results.Add(result);
		}
		
		return results;
	}
}
