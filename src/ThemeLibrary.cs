/*
 * Finds background and sound themes for this bundle. Background themes are the GameObjectList
 * entries that carry a PrefabThemeDefinition. Sound themes are the serialized SoundThemes list of
 * SoundThemeData. Every lookup scans its list in order and returns the first match or null. The
 * default theme is the first one whose name contains "default" in any case. SetFogForThemeInUnity
 * finds a theme object by its GameObject name with "THM_BG_" removed and applies that theme's
 * linear fog settings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ThemeLibrary : GameObjectsBundle
{
	public static string ThemeLibraryPath
	{
		get
		{
			return "Assets/Prefabs/Themes/ThemeLibrary.prefab";
		}
	}

	public string DefaultThemeName
	{
		get
		{
			// Throws NullReferenceException when no background theme name contains "default",
			// because GetDefaultBackgroundTheme then returns null.
			return this.GetDefaultBackgroundTheme().ThemeName;
		}
	}

	public string DefaultSoundThemeName
	{
		get
		{
			// Likewise throws when no sound theme name contains "default".
			return this.GetDefaultSoundTheme().ThemeName;
		}
	}

	public List<string> BackgroundThemeNames
	{
		get
		{
			List<string> list = new List<string>();
			foreach (GameObject gameObject in this.GameObjectList)
			{
				PrefabThemeDefinition themeDefinition = gameObject.GetComponent<PrefabThemeDefinition>();
				if (themeDefinition != null)
				{
					list.Add(themeDefinition.ThemeName);
				}
			}
			return list;
		}
	}

	public Dictionary<string, PrefabThemeInfo> BackgroundThemesDictionary
	{
		get
		{
			Dictionary<string, PrefabThemeInfo> dictionary = new Dictionary<string, PrefabThemeInfo>();
			foreach (GameObject gameObject in this.GameObjectList)
			{
				PrefabThemeDefinition themeDefinition = gameObject.GetComponent<PrefabThemeDefinition>();
				if (themeDefinition != null)
				{
					// When names repeat, the last object wins here, while BackgroundThemeNames
					// lists every duplicate.
					dictionary[themeDefinition.ThemeName] = new PrefabThemeInfo(themeDefinition);
				}
			}
			return dictionary;
		}
	}

	public List<string> SoundThemeNames
	{
		get
		{
			List<string> list = new List<string>();
			foreach (SoundThemeData soundThemeData in this.SoundThemes)
			{
				list.Add(soundThemeData.ThemeName);
			}
			return list;
		}
	}

	public Dictionary<string, SoundTheme> SoundThemesDictionary
	{
		get
		{
			Dictionary<string, SoundTheme> dictionary = new Dictionary<string, SoundTheme>();
			foreach (SoundThemeData soundThemeData in this.SoundThemes)
			{
				dictionary[soundThemeData.ThemeName] = new SoundTheme(soundThemeData);
			}
			return dictionary;
		}
	}

	public PrefabThemeDefinition GetDefaultBackgroundTheme()
	{
		foreach (GameObject gameObject in this.GameObjectList)
		{
			PrefabThemeDefinition themeDefinition = gameObject.GetComponent<PrefabThemeDefinition>();
			if (themeDefinition != null)
			{
				// The match is a case-insensitive substring test, so "MyDefaultCave" also counts;
				// the first match in list order is returned.
				if (themeDefinition.ThemeName.ToLower().Contains("default"))
				{
					return themeDefinition;
				}
			}
		}
		return null;
	}

	public PrefabThemeDefinition GetBackgroundTheme(string name)
	{
		foreach (GameObject gameObject in this.GameObjectList)
		{
			PrefabThemeDefinition themeDefinition = gameObject.GetComponent<PrefabThemeDefinition>();
			if (themeDefinition != null)
			{
				// Unlike the default search, this compares exact, case-sensitive names.
				if (themeDefinition.ThemeName == name)
				{
					return themeDefinition;
				}
			}
		}
		return null;
	}

	public SoundThemeData GetDefaultSoundTheme()
	{
		foreach (SoundThemeData soundThemeData in this.SoundThemes)
		{
			if (soundThemeData.ThemeName.ToLower().Contains("default"))
			{
				return soundThemeData;
			}
		}
		return null;
	}

	public SoundThemeData GetSoundTheme(string name)
	{
		foreach (SoundThemeData soundThemeData in this.SoundThemes)
		{
			if (soundThemeData.ThemeName == name)
			{
				return soundThemeData;
			}
		}
		return null;
	}

	public List<string> ThemeNames
	{
		get
		{
			// Unlike BackgroundThemeNames, this lists every object, with or without a
			// PrefabThemeDefinition, and takes names from the GameObject name instead of the
			// definition.
			List<string> list = new List<string>();
			foreach (GameObject gameObject in this.GameObjectList)
			{
				string text = gameObject.name;
				text = text.Replace("THM_BG_", string.Empty);
				list.Add(text);
			}
			return list;
		}
	}

	public GameObject GetThemeGO(string themeName)
	{
		foreach (GameObject gameObject in this.GameObjectList)
		{
			string text = gameObject.name;
			text = text.Replace("THM_BG_", string.Empty);
			if (text == themeName)
			{
				return gameObject;
			}
		}
		Debug.LogError("Theme GameObject not found! '" + themeName + "'");
		return null;
	}

	public void SetFogForThemeInUnity(string themeName)
	{
		GameObject themeGO = this.GetThemeGO(themeName);
		if (themeGO != null)
		{
			PrefabThemeDefinition themeDefinition = themeGO.GetComponent<PrefabThemeDefinition>();
			if (themeDefinition != null)
			{
				SetFog.Apply(themeDefinition.ThemeFogColor, themeDefinition.ThemeFogNearDistance, themeDefinition.ThemeFogFarDistance, FogMode.Linear);
				return;
			}
			Debug.LogError("PrefabThemeDefinition not found");
		}
		// This is reached both when the theme object is missing and after the missing-definition
		// error, so that second case logs two messages.
		Debug.LogWarning("SetFogForThemeInUnity: Theme not found:" + themeName);
	}

	/// <summary>
	/// Serialized sound theme entries that the name lookups and the default search scan.
	/// </summary>
	public List<SoundThemeData> SoundThemes;
}
