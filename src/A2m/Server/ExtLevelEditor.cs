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
		// The synchronized components of one object, by component name.
		public class GameObjectComponents : Dictionary<string, string>
		{
		}

		// The level's objects, by object id.
		public class GameObjectsStore : Dictionary<string, GameObjectComponents>
		{
		}

		public delegate void OnStartLevelDelegate(string errorMessage, string levelName, List<string> surroundingLevels);
		public delegate void OnChangeHostDelegate(string loginHost, string loginSid);
		public delegate void OnPlayLevelDelegate(string errorMessage, int roomId, string roomName);
		public delegate void OnUserPlayLevelDelegate(string error);
		public delegate void OnLevelUpdateDelegate(GameObjectsStore gameObjectStore);

		public event OnStartLevelDelegate OnStartLevel;
		public event OnChangeHostDelegate OnChangeHost;
		public event OnPlayLevelDelegate OnPlayLevel;
		public event OnUserPlayLevelDelegate OnUserPlayLevel;
		public event OnLevelUpdateDelegate OnLevelInit;

		private readonly GameClient _client;

		public ExtLevelEditor(GameClient client)
		{
			_client = client;
			_client.Register(Commands.LevelStart, OnStartLevelAnswer);
			_client.Register(Commands.LevelChangeHost, OnChangeHostAnswer);
			_client.Register(Commands.LevelPlay, OnPlayLevelAnswer);
			_client.Register(Commands.LevelPlayUser, data => { if (OnUserPlayLevel != null) OnUserPlayLevel(Fields.Error(data)); });
			_client.Register(Commands.LevelState, OnLevelStateAnswer);
		}

		public void StartPlay()
		{
			_client.Send(Commands.LevelStartPlay, "level", string.Empty);
		}

		public void StartPlayLevel()
		{
			_client.Send(Commands.LevelPlay);
		}

		public void PlayUserLevel(string levelName, string levelData)
		{
			_client.Send(Commands.LevelPlayUser, "level", levelName, "data", levelData);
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
			GameObjectsStore store = new GameObjectsStore();
			foreach (IDictionary o in Fields.Objs(data, "objects"))
			{
				GameObjectComponents components = new GameObjectComponents();
				IDictionary c = Fields.Obj(o, "components");
				if (c != null)
				{
					foreach (DictionaryEntry e in c)
					{
						components[Convert.ToString(e.Key)] = Convert.ToString(e.Value);
					}
				}
				store[Fields.Str(o, "id")] = components;
			}
			if (OnLevelInit != null)
			{
				OnLevelInit(store);
			}
		}
	}
}
