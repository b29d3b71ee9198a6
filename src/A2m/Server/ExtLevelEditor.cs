/*
 * Sends level and travel requests over the game client and relays each answer as an event. Unlike
 * the classes built on Handler, it registers its answer parsers with GameClient.Register in the
 * constructor and sends through the client itself. The travel requests share one command and
 * differ only in their fields; the server answers them with a level start, a host change or a
 * travel error. OnLevelStateAnswer rebuilds the whole object store from each state answer and
 * hands it to OnLevelInit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Hashtable = SmartFoxClientAPI.Data.Hashtable;

namespace A2m.Server
{
	// The level side of the game extension: which level to play, on which host, and the state of
	// the level's objects.
	public class ExtLevelEditor
	{
		// The settings of one synchronized component (handed to the component's OnInitData).
		public class ComponentSettings : List<string>
		{
		}

		// The synchronized components of one object, by component name.
		public class GameObjectComponents : Dictionary<string, ComponentSettings>
		{
		}

		// The level's objects, by object id.
		public class GameObjectsStore : Dictionary<string, GameObjectComponents>
		{
		}

		/// <summary>
		/// errorMessage comes from Fields.Error, so it is empty when the start succeeded.
		/// </summary>
		public delegate void OnStartLevelDelegate(string errorMessage, string levelName, List<string> surroundingLevels);
		public delegate void OnChangeHostDelegate(string loginHost, string loginSid);
		public delegate void OnPlayLevelDelegate(string errorMessage, int roomId, string roomName);
		public delegate void OnUserPlayLevelDelegate(string error);
		public delegate void OnLevelUpdateDelegate(GameObjectsStore gameObjectStore);
		public delegate void OnListLevelsDelegate(string errorMsg, string[] levels);
		public delegate void OnGoToEventSuccessDelegate(bool changeLevelSuccess, bool snapCharacterSuccess, int eventLevelId);
		public delegate void OnTravelErrorDelegate(int errCode);
		public delegate void OnGetRoomInstanceListDelegate(SyncedPlayer player, RoomInstanceList instanceInfoList);
		public delegate void OnDelayedLevelChangeDelegate(string uiMsg, string levelName, float time);

		public event OnStartLevelDelegate OnStartLevel;
		public event OnChangeHostDelegate OnChangeHost;
		public event OnPlayLevelDelegate OnPlayLevel;
		public event OnUserPlayLevelDelegate OnUserPlayLevel;
		public event OnLevelUpdateDelegate OnLevelInit;
		public event OnListLevelsDelegate OnListLevels;
		public event OnGoToEventSuccessDelegate OnGoToEventSuccess;
		public event OnTravelErrorDelegate OnTravelError;
		public event OnGetRoomInstanceListDelegate OnGetRoomInstanceList;
		// One listener at a time: the manager that shows the delay.
		public OnDelayedLevelChangeDelegate OnDelayedLevelChange;

		private readonly GameClient _client;

		public ExtLevelEditor(GameClient client)
		{
			_client = client;
			_client.Register(Commands.LevelStart, OnStartLevelAnswer);
			_client.Register(Commands.LevelChangeHost, OnChangeHostAnswer);
			_client.Register(Commands.LevelPlay, OnPlayLevelAnswer);
			// Passes only the error text, which is empty on success.
			_client.Register(Commands.LevelPlayUser, data => { if (OnUserPlayLevel != null) OnUserPlayLevel(Fields.Error(data)); });
			_client.Register(Commands.LevelState, OnLevelStateAnswer);
			// A missing levels list gives an empty array, not null.
			_client.Register(Commands.LevelList, data => { if (OnListLevels != null) OnListLevels(Fields.Error(data), Fields.Strs(data, "levels").ToArray()); });
			// A missing level id is reported as -1.
			_client.Register(Commands.LevelGoToEvent, data => { if (OnGoToEventSuccess != null) OnGoToEventSuccess(Fields.Bool(data, "changeLevel"), Fields.Bool(data, "snap"), Fields.Int(data, "levelId", -1)); });
			_client.Register(Commands.LevelTravelError, data => { if (OnTravelError != null) OnTravelError(Fields.Int(data, "code")); });
			_client.Register(Commands.LevelInstances, OnInstancesAnswer);
			_client.Register(Commands.LevelDelayedChange, data => { if (OnDelayedLevelChange != null) OnDelayedLevelChange(Fields.Str(data, "message"), Fields.Str(data, "level"), Fields.Float(data, "time")); });
		}

		public void GameListLevels()
		{
			_client.Send(Commands.LevelList);
		}

		// Without an event id: the event running now.
		public void GoToEvent(int eventId = -1)
		{
			// Sends -1 when no id is given.
			_client.Send(Commands.LevelGoToEvent, "eventId", eventId);
		}

		// The travels below are answered with LevelStart or LevelChangeHost, or with LevelTravelError.
		public void GoToGameObjectInLevel(string gameObjectPath)
		{
			_client.Send(Commands.LevelTravel, "goPath", gameObjectPath);
		}

		public void FastTravel(int levelId, int portalId)
		{
			_client.Send(Commands.LevelTravel, "levelId", levelId, "portalId", portalId);
		}

		public void TravelToFriend(string characterName)
		{
			_client.Send(Commands.LevelTravel, "friend", characterName);
		}

		public void TravelToGroup()
		{
			_client.Send(Commands.LevelTravel, "group", true);
		}

		public void FastTravelFromAutogrouping(string gameName, int levelId, int gameId, bool autogrouping, bool groupLeader)
		{
			// The autogrouping flags travel in the same LevelTravel command as the other travels,
			// told apart by the game field.
			_client.Send(Commands.LevelTravel, "game", gameName, "levelId", levelId, "gameId", gameId, "autogrouping", autogrouping, "leader", groupLeader);
		}

		public void LeaveAutogroupingQueue(string gameName)
		{
			_client.Send(Commands.LevelLeaveQueue, "game", gameName);
		}

		public void ExpediteDelayedStartLevel(string levelName)
		{
			// Uses the same command whose answer raises OnDelayedLevelChange, naming the level
			// whose delay should end.
			_client.Send(Commands.LevelDelayedChange, "level", levelName);
		}

		public void GameGetRoomInstanceList()
		{
			_client.Send(Commands.LevelInstances);
		}

		public void GameSelectRoomInstance(int characterId, string levelName, int hostId, string roomName)
		{
			_client.Send(Commands.LevelSelectInstance, "characterId", characterId, "level", levelName, "hostId", hostId, "room", roomName);
		}

		private void OnInstancesAnswer(Hashtable data)
		{
			// Passes the player current at answer time from the client state, not the one at
			// request time.
			if (OnGetRoomInstanceList != null) OnGetRoomInstanceList(_client.ClientState.Player, new RoomInstanceList(data));
		}

		public void StartPlay()
		{
			// Always sends an empty level name.
			_client.Send(Commands.LevelStartPlay, "level", string.Empty);
		}

		public void StartPlayLevel()
		{
			_client.Send(Commands.LevelPlay);
		}

		public void PlayUserLevel(string levelName, byte[] levelData)
		{
			// The level bytes travel as Base64 text; null data is sent as an empty string.
			_client.Send(Commands.LevelPlayUser, "level", levelName, "data", Convert.ToBase64String(levelData ?? new byte[0]));
		}

		public void RequestLevelState()
		{
			_client.Send(Commands.LevelState);
		}

		private void OnStartLevelAnswer(Hashtable data)
		{
			if (OnStartLevel != null)
			{
				OnStartLevel(Fields.Error(data), Fields.Str(data, "level"), Fields.Strs(data, "surrounding"));
			}
		}

		private void OnChangeHostAnswer(Hashtable data)
		{
			if (OnChangeHost != null)
			{
				OnChangeHost(Fields.Str(data, "host"), Fields.Str(data, "sid"));
			}
		}

		private void OnPlayLevelAnswer(Hashtable data)
		{
			if (OnPlayLevel != null)
			{
				OnPlayLevel(Fields.Error(data), Fields.Int(data, "roomId", -1), Fields.Str(data, "room"));
			}
		}

		private void OnLevelStateAnswer(Hashtable data)
		{
			// A fresh store per answer, so objects absent from the answer are gone from what
			// listeners get.
			GameObjectsStore store = new GameObjectsStore();
			foreach (IDictionary o in Fields.Objs(data, "objects"))
			{
				GameObjectComponents components = new GameObjectComponents();
				IDictionary c = Fields.Obj(o, "components");
				if (c != null)
				{
					foreach (DictionaryEntry e in c)
					{
						ComponentSettings settings = new ComponentSettings();
						// A component value may be a list, each element kept as a string, or a
						// single value kept as a one-element list; a null value gives an empty
						// list. For example {id: "door", components: {Lock: [1, "open"], Anim:
						// "idle"}} yields store["door"]["Lock"] = ["1", "open"] and
						// store["door"]["Anim"] = ["idle"].
						IList values = e.Value as IList;
						if (values != null)
						{
							foreach (object v in values) settings.Add(Convert.ToString(v));
						}
						else if (e.Value != null)
						{
							settings.Add(Convert.ToString(e.Value));
						}
						components[Convert.ToString(e.Key)] = settings;
					}
				}
				// Objects with the same id, or without one, overwrite each other; the last in the
				// list wins.
				store[Fields.Str(o, "id")] = components;
			}
			if (OnLevelInit != null)
			{
				OnLevelInit(store);
			}
		}
	}
}
