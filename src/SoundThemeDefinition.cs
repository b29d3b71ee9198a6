/*
 * Holds a sound theme's audio clips and numeric settings on a GameObject and turns them into a
 * SoundThemeData. Each name property returns the assigned clip's name, or an empty string when no
 * clip is set. ThemeName is the GameObject's name with "THM_SND_" removed. GetSoundThemeData reads
 * all of these properties together with WaitTime and the three volumes, so the result carries
 * names rather than clip references.
 */
using System;
using UnityEngine;

public class SoundThemeDefinition : MonoBehaviour
{
	public static string AudioFileExtension = ".ogg";

	public string ThemeName
	{
		get
		{
			// Replace removes "THM_SND_" wherever it occurs in the name, not only at the start;
			// for example, an object named "THM_SND_Forest" gives "Forest".
			return base.gameObject.name.Replace("THM_SND_", string.Empty);
		}
	}

	public string AmbientSoundName
	{
		get
		{
			// Unity's overloaded != treats a destroyed clip as null too, so a missing or destroyed
			// clip gives an empty string instead of throwing.
			if (this.AmbientSound != null)
			{
				return this.AmbientSound.name;
			}
			return string.Empty;
		}
	}

	public string UnderwaterAmbientSoundName
	{
		get
		{
			if (this.UnderwaterAmbientSound != null)
			{
				return this.UnderwaterAmbientSound.name;
			}
			return string.Empty;
		}
	}

	public string MusicThemeName
	{
		get
		{
			if (this.MusicTheme != null)
			{
				return this.MusicTheme.name;
			}
			return string.Empty;
		}
	}

	public string[] MusicAmbientNames
	{
		get
		{
			// The result is exactly as long as MusicAmbient and holds empty strings in slots with
			// no clip, so indices line up with the clip array. MusicAmbient itself must be
			// non-null, because its Length is read directly.
			string[] names = new string[this.MusicAmbient.Length];
			for (int i = 0; i < this.MusicAmbient.Length; i++)
			{
				names[i] = ((!(this.MusicAmbient[i] != null)) ? string.Empty : this.MusicAmbient[i].name);
			}
			return names;
		}
	}

	public string MusicBattleName
	{
		get
		{
			if (this.MusicBattle != null)
			{
				return this.MusicBattle.name;
			}
			return string.Empty;
		}
	}

	public string MusicBattleEndVictoryName
	{
		get
		{
			if (this.MusicBattleEndVictory != null)
			{
				return this.MusicBattleEndVictory.name;
			}
			return string.Empty;
		}
	}

	public string MusicBattleEndLoseName
	{
		get
		{
			if (this.MusicBattleEndLose != null)
			{
				return this.MusicBattleEndLose.name;
			}
			return string.Empty;
		}
	}

	public SoundThemeData GetSoundThemeData()
	{
		return new SoundThemeData
		{
			AmbientSound = this.AmbientSoundName,
			MusicAmbient = this.MusicAmbientNames,
			MusicBattle = this.MusicBattleName,
			MusicBattleEndLose = this.MusicBattleEndLoseName,
			MusicBattleEndVictory = this.MusicBattleEndVictoryName,
			MusicTheme = this.MusicThemeName,
			ThemeName = this.ThemeName,
			UnderwaterAmbientSound = this.UnderwaterAmbientSoundName,
			WaitTime = this.WaitTime,
			VolumeAmbientSound = this.VolumeAmbientSound,
			VolumeMusic = this.VolumeMusic,
			VolumeUnderwaterSound = this.VolumeUnderwaterSound
		};
	}

	public void Awake()
	{
	}

	public AudioClip AmbientSound;

	public AudioClip UnderwaterAmbientSound;

	public AudioClip MusicTheme;

	public AudioClip[] MusicAmbient;

	public AudioClip MusicBattle;

	public AudioClip MusicBattleEndVictory;

	public AudioClip MusicBattleEndLose;

	public int WaitTime;

	public float VolumeAmbientSound;

	public float VolumeUnderwaterSound;

	public float VolumeMusic;
}
