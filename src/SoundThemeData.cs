/*
 * Serializable copy of one sound theme that holds clip names as strings, plus a wait time and
 * three volumes; SoundThemeDefinition.GetSoundThemeData fills it.
 */
using System;
using UnityEngine;

[Serializable]
public class SoundThemeData
{
	public string ThemeName;
	public string AmbientSound;
	public string UnderwaterAmbientSound;
	public string MusicTheme;
	public string[] MusicAmbient;
	public string MusicBattle;
	public string MusicBattleEndVictory;
	public string MusicBattleEndLose;
	public int WaitTime;
	public float VolumeAmbientSound;
	public float VolumeUnderwaterSound;
	public float VolumeMusic;
}
