/*
 * Builds a three-level browser of server levels (category, then level type, then level name) and
 * shows each level in a scrolling item list. Awake finds the list and scrollbar and subscribes to
 * the level-list event, and Start requests the list when connected. OnListLevels sorts each
 * returned name into _serverLevels by substrings of its lowercased name. Clicks come back by name
 * to OnServerLevelSelected, which uses the two key fields as a cursor into the tree, and choosing
 * a name on the last level runs a ChangeLevel slash command.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using A2m.Server;

[AddComponentMenu("UI/HUD/Windows/Others/LevelsSelectionMenu")]
public class UILevelsSelectionMenu : MonoBehaviour
{
	private UIContainer				_menuWindow;
	private UIItemListContainer 	_serverItemListContainer;
	private UIScrollbar				_scrollBar;
	
	// Save the deep informations
	private Dictionary<string, Dictionary<string, List<string>>> _serverLevels = new Dictionary<string, Dictionary<string, List<string>>>();
	
	// Save position in the tree
	private string 					_currentlevelCategoryKey = string.Empty;
	/// <summary>
	/// Together with _currentlevelCategoryKey this marks the depth: both empty at the root, only
	/// the category set on the type list, both set on the level list. "All" in both means the flat
	/// list of every level.
	/// </summary>
	private string					_currentLevelTypeKey = string.Empty;
	
	/// <summary>
	/// Entries shown at the root; "All" has no bucket of its own and lists every stored level.
	/// </summary>
	private static string[] _rootLevel = { "All", "Crossroads", "BoneTribe", "GreaseTribe", "WildTribe", "OutlawTribe", "ShadowTribe", "Tests", "Profilling", "Others" };
	
	private void Awake()
	{
		_menuWindow = GetComponent<UIContainer>();
		_scrollBar = GameObject.Find("2_VerticalSB").GetComponent<UIScrollbar>();
		
		GameObject go = GameObject.Find("3_LevelScrollView");
		_serverItemListContainer = go.GetComponentInChildren<UIItemListContainer>();
	
		// This handler is removed again in OnDisable.
		GameGlobals.ExtLevelEditor.OnListLevels += new ExtLevelEditor.OnListLevelsDelegate(OnListLevels);
	}
	
	private void Start()
	{
		// Without a connection no request is sent and the list stays empty.
		if (GameGlobals.Connection.IsConnected())
			GameGlobals.ExtLevelEditor.GameListLevels();
	}
	
	private void OnDisable()
	{
		RemoveCallbacks();
	}
	
	private void OnServerLevelSelected(string levelToLoad)
	{
		List<string> itemList = new List<string>();
	
		GameFlow.Log("ServerLevel to load: " + levelToLoad);
		
		// Reset scrollView position
		_scrollBar.SetValue(0.0f);
		
		// Level category
		if (_currentlevelCategoryKey == string.Empty)
		{
			// At the root the clicked entry becomes the category; a category with no parsed levels
			// shows only the Back entry.
			_currentlevelCategoryKey = levelToLoad; // Save position
			if (levelToLoad == "All")
			{
				// "All" skips the type level by setting the type key too, so the next click is
				// either Back or a level name.
				_currentLevelTypeKey = "All";
				foreach (string levelCategoryKey in _serverLevels.Keys)
				{
					foreach(string levelTypeKey in _serverLevels[levelCategoryKey].Keys)
					{
						foreach(string levelKey in _serverLevels[levelCategoryKey][levelTypeKey])
						{
							itemList.Add(levelKey);
						}
					}
				}
			}
			else if (_serverLevels.ContainsKey(_currentlevelCategoryKey))
			{
				foreach(string levelTypeKey in _serverLevels[_currentlevelCategoryKey].Keys)
				{
					itemList.Add(levelTypeKey);
				}
			}
		}
		// Level type option
		else if (_currentLevelTypeKey == string.Empty)
		{
			// Back from the type list clears the category and redraws the root.
			if (levelToLoad == "Back")
			{
				_currentlevelCategoryKey = string.Empty;
				foreach (string levelCategory in _rootLevel)
				{
					itemList.Add(levelCategory);
				}
			}
			else
			{
				_currentLevelTypeKey = levelToLoad; // Save position
				// This takes the stored list itself, not a copy, so the Insert and Sort below act
				// on _serverLevels.
				itemList = _serverLevels[_currentlevelCategoryKey][_currentLevelTypeKey];
			}
		}
		else
		{
			if (levelToLoad == "Back")
			{
				// Back from the flat "All" list goes straight to the root, since no type level
				// came in between.
				if (_currentLevelTypeKey == "All")
				{
					_currentlevelCategoryKey = string.Empty;
					foreach (string levelCategory in _rootLevel)
					{
						itemList.Add(levelCategory);
					}
				}
				else
				{
					foreach (string levelType in _serverLevels[_currentlevelCategoryKey].Keys)
					{
						itemList.Add(levelType);
					}
				}
				_currentLevelTypeKey = string.Empty; //Reset
			}
			else
			{
				// Any other entry on the level list is a level name and is loaded.
				LoadLevel(levelToLoad);
				return ;
			}
		}
		
		// Every level below the root gets a Back entry. Sort runs after the insert, so Back takes
		// its alphabetical place and does not stay first.
		if (_currentlevelCategoryKey != string.Empty)
			itemList.Insert(0, "Back");
		
		// Trie la liste dans l'ordre alphabetique
		itemList.Sort();
		
		_serverItemListContainer.ClearItemList();
		// Each button sends its label back to OnServerLevelSelected; the "Server_" prefix and 40
		// are passed to the list container.
		_serverItemListContainer.UpdateItemList(itemList.ToArray(), "OnServerLevelSelected", "Server_", 40);
		
		// Removes Back again so a stored list taken from _serverLevels keeps only level names; the
		// sort stays applied.
		itemList.Remove("Back");
	}
	
	private void LoadLevel(string levelToLoad)
	{
		_menuWindow.SetDisplay(false);
		// Hides this window, sends the load as a slash command, then closes the menu in the HUD.
		GameGlobals.CommandHandler.SlashCommand("/ChangeLevel " + levelToLoad);
		GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.LevelsSelectionMenu);
	}
	
	public void OnListLevels(string errorMsg, String[] levels)
	{
		// Level parsing, split level in category
		foreach (string level in levels)
		{
			// Matching uses the lowercased name, but the original spelling is stored and shown.
			string levelName = level.ToLower();
			
			string levelCategory;
			
			// Checks run in order and the first match wins, so "Test_crs_Dungeon01" goes to
			// Crossroads, not Tests, with type Dungeon.
			if (levelName.Contains("_crs_"))
				levelCategory = "Crossroads";
			else if (levelName.Contains("_bon_"))
				levelCategory = "BoneTribe";
			else if (levelName.Contains("_grs_"))
				levelCategory = "GreaseTribe";
			else if (levelName.Contains("_wld_"))
				levelCategory = "WildTribe";
			else if (levelName.Contains("_out_"))
				levelCategory = "OutlawTribe";
			else if (levelName.Contains("_shd_"))
				levelCategory = "ShadowTribe";
			else if (levelName.Contains("test"))
				levelCategory = "Tests";
			else if (levelName.Contains("profilling_"))
				levelCategory = "Profilling";
			else
				levelCategory = "Others";
			
			string levelType;
			
			if (levelName.Contains("dungeon"))
				levelType = "Dungeon";
			else if (levelName.Contains("highway"))
				levelType = "Highway";
			else if (levelName.Contains("trail"))
				levelType = "Trail";
			else if (levelName.Contains("townsquare"))
				levelType = "TownSquare";
			else if (levelName.Contains("industrial"))
				levelType = "Industrial";
			else if (levelName.Contains("market"))
				levelType = "Market";
			else
				levelType = "Others";
			
			// Buckets are created on first use, and levels are appended on each call without
			// clearing or duplicate checks.
			if (!_serverLevels.ContainsKey(levelCategory))
				_serverLevels.Add(levelCategory, new Dictionary<string, List<string>> ());
			if (!_serverLevels[levelCategory].ContainsKey(levelType))
				_serverLevels[levelCategory].Add(levelType, new List<string> ());
			
			// Ajoute le niveau à la liste
			_serverLevels[levelCategory][levelType].Add(level);
		}

		// Levels are parsed even when an error is reported, but the root list is only shown when
		// the error message is empty.
		if (string.IsNullOrEmpty(errorMsg) && _serverItemListContainer != null)
			_serverItemListContainer.UpdateItemList(_rootLevel, "OnServerLevelSelected");
	}
	
	private void RemoveCallbacks()
	{
		GameGlobals.ExtLevelEditor.OnListLevels -= new ExtLevelEditor.OnListLevelsDelegate(OnListLevels);
	}
}
