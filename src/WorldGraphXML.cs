/*
 * Loads the world graph XML into three lookups and answers routing questions over them.
 * ReadDescriptionXml must run first: it fills the level metadata by ID, the lowercased-name-to-ID
 * map and, for each source level, its list of outgoing portal edges, and every query method reads
 * these. Search walks those edges breadth-first from one level to another. It checks live scene
 * objects to drop disabled portals in one level, then returns the chain of edges. The other
 * lookups resolve a portal in a level to its destination, preferring an edge tied to the active
 * event.
 */
using A2m.Server;
using System.Xml;
using System.Collections.Generic;
using System;
using UnityEngine;

public class WorldGraphXML : BundledXML
{
	/// <summary>
	/// Level whose outgoing portals Search filters by the enabled state of their scene objects.
	/// </summary>
	private const int CLOCK_TOWER_SQUARE_LEVEL_ID = 47;

	/// <summary>
	/// A level gets an entry only once one of its portals has both a destination level and a portal
	/// object ID.
	/// </summary>
	private Dictionary<int, List<DestNode>> _worldGraphNodes = new Dictionary<int, List<DestNode>>();
	/// <summary>
	/// Keys are lowercased so name lookups ignore case; a later level with the same name overwrites
	/// the earlier ID.
	/// </summary>
	private Dictionary<string, int> _levelNameToID = new Dictionary<string, int>();
	/// <summary>
	/// A duplicate ID keeps the last parsed level, and a level without an id attribute is stored
	/// under -1.
	/// </summary>
	private Dictionary<int, WorldGraphDefines.LevelInfo> _levelInfos = new Dictionary<int, WorldGraphDefines.LevelInfo>();

	protected override void Awake()
	{
		// These are assigned before base.Awake runs so that it already sees this parser's root
		// name and localization setting.
		_rootXmlName = "world_graph";
		_hasLocalizationDict = false;

		gameObject.transform.parent = RoomManager.GetPermanentXMLFolder().transform;
		GameFlow.WorldGraph = this;
		base.Awake();
	}

	/// <summary>
	/// Adds to the existing dictionaries without clearing them, so a second call overwrites
	/// metadata by ID and name and appends edges to the lists already present.
	/// </summary>
	public override void ReadDescriptionXml(string filestr)
	{
		XmlDocument xmlDoc = new XmlDocument();
		xmlDoc.LoadXml(filestr);
		// The XmlDocument itself is the root, so only a top-level levels element is read.
		XmlNode rootNode = xmlDoc; 

		foreach (XmlNode nodes in rootNode.ChildNodes)
		{
			if (nodes.Name == "levels")
			{
				foreach (XmlNode levels in nodes.ChildNodes)
				{
					if (levels.Name == "level")
					{
						string Name = string.Empty;
						string InGameName = string.Empty;
						string InGameDescription = string.Empty;
						// Defaults for missing attributes: ID -1, difficulty 0, no use condition
						// (-1), Town type and no tribe.
						int Id = -1;
						int Difficulty = 0;
						int UseConditionId = -1;
						LevelType LevelType = LevelType.Town;
						TribeType Tribe = TribeType.None;

						foreach (XmlAttribute levelAttributes in levels.Attributes)
						{
							if (levelAttributes.Name == "name")
							{
								Name = levelAttributes.Value;
							}
							else if (levelAttributes.Name == "ingame_name")
							{
								InGameName = levelAttributes.Value;
							}
							else if (levelAttributes.Name == "ingame_description")
							{
								InGameDescription = levelAttributes.Value;
							}
							else if (levelAttributes.Name == "id")
							{
								Id = ParseInt(levelAttributes.Value);
							}
							else if (levelAttributes.Name == "difficulty")
							{
								Difficulty = ParseInt(levelAttributes.Value);
							}
							else if (levelAttributes.Name == "usecondition_id")
							{
								// If the value is not a number, TryParse sets UseConditionId to 0,
								// not -1.
								int.TryParse(levelAttributes.Value, out UseConditionId);
							}
							else if (levelAttributes.Name == "level_type")
							{
								// Enum.Parse here is case-sensitive and throws on an unknown name,
								// which ends the whole parse.
								LevelType = (LevelType)Enum.Parse(typeof(LevelType), levelAttributes.Value);
							}
							else if (levelAttributes.Name == "tribe")
							{
								// Crossroads and GuardianKnight both become GuardianKnight; an
								// unrecognized value leaves Tribe as None.
								switch (levelAttributes.Value)
								{
									case "Bone":
										Tribe = TribeType.Bone;
										break;
									case "Crossroads":
									case "GuardianKnight":
										Tribe = TribeType.GuardianKnight;
										break;
									case "Outlaw":
										Tribe = TribeType.Outlaw;
										break;
									case "Shadow":
										Tribe = TribeType.Shadow;
										break;
									case "Grease":
										Tribe = TribeType.Grease;
										break;
									case "Wild":
										Tribe = TribeType.Wild;
										break;
								}
							}
						}
						WorldGraphDefines.LevelInfo levelInfo = new WorldGraphDefines.LevelInfo(Name, InGameName, InGameDescription, Id, Difficulty, UseConditionId, LevelType, Tribe);
						_levelInfos[Id] = levelInfo;
						// ToLower uses the current culture, the same as the lookup in
						// LevelIDFromName.
						_levelNameToID[Name.ToLower()] = Id;

						// A child that is not a portal keeps both IDs at -1, fails the check below
						// and is ignored.
						foreach (XmlNode portal in levels.ChildNodes)
						{
							int tolevel_id = -1;
							int eventid = -1;
							int portal_id = -1;
							int spawn_id = -1;

							if (portal.Name == "portal")
							{
								foreach (XmlAttribute portalAttributes in portal.Attributes)
								{
									if (portalAttributes.Name == "tolevel_id")
									{
										tolevel_id = ParseInt(portalAttributes.Value);
									}
									else if (portalAttributes.Name == "goid")
									{
										portal_id = ParseInt(portalAttributes.Value);
									}
									else if (portalAttributes.Name == "event_id")
									{
										eventid = ParseInt(portalAttributes.Value);
									}
									else if (portalAttributes.Name == "tospawn_id")
									{
										// A non-numeric tospawn_id leaves spawn_id at 0 instead of
										// -1.
										int.TryParse(portalAttributes.Value, out spawn_id);
									}
								}
							}
							
							// An edge needs both a destination and a portal object; event_id and
							// tospawn_id stay -1 when absent.
							if (tolevel_id != -1 && portal_id != -1)
							{
								DestNode node = new DestNode(tolevel_id, portal_id, Id, eventid, spawn_id);
	
								if(!_worldGraphNodes.ContainsKey(Id))
								{
									_worldGraphNodes.Add(Id, new List<DestNode>());
								}
	
								_worldGraphNodes[Id].Add(node);
							}	
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Breadth-first search: the FIFO queue and a cost of one step per edge keep levels in step
	/// order. Each AStarNode holds the edge used to reach a level, its step count and its parent.
	/// OpenList and Closed are keyed by the reached level ID. Returns null when no route is found.
	/// </summary>
	public List<DestNode> Search(int fromLevelID, int toLevelID)
	{
		Dictionary<int, WorldGraphDefines.AStarNode> OpenList = new Dictionary<int, WorldGraphDefines.AStarNode>();
		Queue<WorldGraphDefines.AStarNode> Sorted = new Queue<WorldGraphDefines.AStarNode>();
		Dictionary<int, WorldGraphDefines.AStarNode> Closed = new Dictionary<int, WorldGraphDefines.AStarNode>();
		
		// A synthetic start edge whose destination is fromLevelID and whose other IDs are -1; it
		// ends up last in the result.
		WorldGraphDefines.AStarNode first = new WorldGraphDefines.AStarNode(new DestNode(fromLevelID, -1, -1, -1, -1), 0, null); // default event
		OpenList.Add(first.DestNode.ToLevelID, first);
		Sorted.Enqueue(first);
		
		WorldGraphDefines.AStarNode dest = null;
		
		while (OpenList.Count > 0)
		{
			WorldGraphDefines.AStarNode node = Sorted.Dequeue();
			OpenList.Remove(node.DestNode.ToLevelID);
			
			// When fromLevelID equals toLevelID, the first dequeue matches and the result holds
			// only the synthetic start node.
			if(node.DestNode.ToLevelID.Equals(toLevelID))
			{
				dest = node;
				break;
			}

			// For these level/portal pairs the reached level is neither closed nor expanded, so no
			// route continues past it.
			if (node.DestNode.ToLevelID == 308 && node.DestNode.PortalID == 92 ||
				node.DestNode.ToLevelID == 309 && node.DestNode.PortalID == 87 ||
				node.DestNode.ToLevelID == 310 && node.DestNode.PortalID == 636)
			{
			}
			else
			{
				Closed.Add(node.DestNode.ToLevelID, node);

				List<DestNode> nodes = new List<DestNode>();
				if(_worldGraphNodes.ContainsKey(node.DestNode.ToLevelID))
				{
					nodes = _worldGraphNodes[node.DestNode.ToLevelID];
				}
				
				foreach(DestNode n2 in nodes)
				{
					// Only while expanding this level, each portal's scene object is found by its
					// ID. The portal is skipped only if that object exists and has an
					// ActivationController that reports disabled. A missing object or controller
					// leaves the portal usable.
					if (node.DestNode.ToLevelID == CLOCK_TOWER_SQUARE_LEVEL_ID)
					{
						GameObject go = GameFlow.GetSceneObject(n2.PortalID.ToString());
						if (go != null)
						{
							ActivationController ac = go.GetComponent<ActivationController>();
							if (ac != null && !ac.IsEnabled())
							{
								continue;
							}
						}
					}

					if (!Closed.ContainsKey(n2.ToLevelID))
					{
						if (!OpenList.ContainsKey(n2.ToLevelID))
						{
							WorldGraphDefines.AStarNode direct = new WorldGraphDefines.AStarNode(n2, node.Step + 1, node);
							OpenList.Add(direct.DestNode.ToLevelID, direct);
							Sorted.Enqueue(direct);
						}
						else
						{
							// Updates the step and parent of a level that is already queued, in
							// place; its position in the queue does not change.
							if (node.Step + 1 < OpenList[n2.ToLevelID].Step)
							{
								OpenList[n2.ToLevelID].Step = node.Step + 1;
								OpenList[n2.ToLevelID].From = node;
							}
						}
					}
				}
			}
		}
		
		if (dest != null)
		{
			// A Queue keeps insertion order, so the list runs from the destination back to the
			// start: a route 1→2→3 gives [edge 2→3, edge 1→2, start node for 1].
			Queue<DestNode> reverse = new Queue<DestNode>();
			List<DestNode> result = new List<DestNode>();
			reverse.Enqueue(dest.DestNode);
			
			for (WorldGraphDefines.AStarNode tmp = dest.From; tmp != null; tmp = tmp.From)
			{
				reverse.Enqueue(tmp.DestNode);
			}

			while (reverse.Count > 0)
			{
				result.Add(reverse.Dequeue());
			}
			return result;
		}
		return null;
	}

	public List<DestNode> SearchFull(int fromLevelID, int toLevelID)
	{
		return null;
	}

	/// <summary>
	/// Straight-line distance from the player to the portal's scene object, truncated to an int; -1
	/// when no object has that ID.
	/// </summary>
	private int GetNodeDistance(DestNode node)
	{
		GameObject tmp = GameFlow.GetSceneObject(node.PortalID.ToString());
		if (tmp == null)
		{
			return -1;
		}
		return (int)(tmp.transform.position - GameFlow.Player.transform.position).magnitude;
	}
	
	public string GetDestinationLevelName(int levelId, int portalId)
	{
		// The destination ID 0 of an unresolved portal gives an empty string, unless a level with
		// ID 0 was loaded.
		return LevelNameFromID(GetDestinationLevelID(levelId, portalId));
	}
	/// <summary>
	/// Returns 0 when the level or portal is unknown. The first matching edge is kept unless a
	/// later one carries the active event ID. Example: portal 5 with edges (to 10, no event) and
	/// (to 20, event 3) gives 20 while event 3 is active, and 10 otherwise.
	/// </summary>
	public int GetDestinationLevelID(int levelId, int portalId)
	{
		int toLevelId = 0;
		if(_worldGraphNodes.ContainsKey(levelId))
		{
			foreach (DestNode node in _worldGraphNodes[levelId])
			{
				if (node.PortalID == portalId)
				{
					if (toLevelId == 0 || node.EventID == GameFlow.EventPrefabsXML.ActiveEventID)
					{
						// prioritize active event nodes
						toLevelId = node.ToLevelID;
					}
				}
			}
		}
		return toLevelId;
	}

	/// <summary>
	/// First edge in file order from fromLevelID to toLevelID, regardless of its event ID.
	/// </summary>
	public DestNode GetDestNodeTo(int fromLevelID, int toLevelID)
	{
		if (_worldGraphNodes.ContainsKey(fromLevelID))
		{
			foreach (DestNode node in _worldGraphNodes[fromLevelID])
			{
				if (node.ToLevelID == toLevelID)
				{
					return node;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Returns -1 for an unknown name; levelName must not be null, because ToLower is called on it.
	/// </summary>
	public int LevelIDFromName(string levelName)
	{
		return _levelNameToID.ContainsKey(levelName.ToLower()) ? _levelNameToID[levelName.ToLower()] : -1;
	}

	public string LevelNameFromID(int levelID)
	{
		return _levelInfos.ContainsKey(levelID) ? _levelInfos[levelID].Name : string.Empty;
	}

	public List<DestNode> GetLevelWorldGraphNodes(int levelID)
	{
		// Returns the stored list itself, so a caller that changes it changes the graph.
		return _worldGraphNodes.ContainsKey(levelID) ? _worldGraphNodes[levelID] : null;
	}

	public WorldGraphDefines.LevelInfo GetInfoLevel(string levelName)
	{
		// An unknown name becomes -1, which finds a level stored without an id attribute if there
		// is one, and otherwise a default LevelInfo.
		return GetInfoLevel(LevelIDFromName(levelName));
	}

	public WorldGraphDefines.LevelInfo GetInfoLevel(int levelID)
	{
		// An unknown ID gets a new default LevelInfo instead of null.
		return (_levelInfos.ContainsKey(levelID) ? _levelInfos[levelID] : new WorldGraphDefines.LevelInfo());
	}
	
	public WorldGraphDefines.LevelInfo GetDestinationInfoLevel(PortalInfos portalInfos)
	{
		// A null portalInfos gives a default LevelInfo; otherwise the portal's destination ID is
		// looked up, and an unresolved portal gives 0.
		return portalInfos != null ? GetInfoLevel(GetDestinationLevelID(portalInfos.LevelID, portalInfos.GoID)) : new WorldGraphDefines.LevelInfo();
	}
}
