/*
 * Holds sound settings for 18 themes as parallel arrays indexed by theme number, plus three
 * volumes that every theme shares. GetSoundTheme turns one index into a SoundTheme built from clip
 * names. FillSoundThemeDef copies the clip references themselves into a SoundThemeDefinition
 * component. Both produce nothing for an index outside ThemeSoundNames.
 */
using UnityEngine;

public class PrefabThemeSoundDefinitions : MonoBehaviour
{
    /// <summary>
    /// Length of every per-theme array; it matches the 18 names in ThemeSoundNames.
    /// </summary>
    private const int _count = 18;

    /// <summary>
    /// Index 7, which is "Crossroad Highway" in ThemeSoundNames.
    /// </summary>
    public int DefaultThemeSound = 7;
    public float VolumeAmbientSound = 0.25f;
    public float VolumeUnderwaterSound = 0.25f;
    public float VolumeMusic = 0.15f;

    public string[] ThemeSoundNames = new string[] 
    {
        "Bone City",
        "Crossroad City",
        "Grease City",
        "Outlaw City",
        "Shadow City",
        "Wild City",
        "Bone Highway",
        "Crossroad Highway",
        "Grease Highway",
        "Outlaw Highway",
        "Shadow Highway",
        "Wild Highway",
        "Bone Trail",
        "Crossroad Trail",
        "Grease Trail",
        "Outlaw Trail",
        "Shadow Trail",
        "Wild Trail"
    };

    public int[] WaitTime = new int[_count];
    public AudioClip[] AmbientSound = new AudioClip[_count];
    public AudioClip[] UnderwaterAmbientSound = new AudioClip[_count];
    public AudioClip[] MusicTheme = new AudioClip[_count];
    public string[] MusicAmbient = new string[_count];
    public AudioClip[] MusicBattle = new AudioClip[_count];
    public AudioClip[] MusicBattleEndVictory = new AudioClip[_count];
    public AudioClip[] MusicBattleEndLose = new AudioClip[_count];
        
    public SoundTheme GetSoundTheme(int i)
    {
        if (i < 0 || i >= ThemeSoundNames.Length)
        {
            return null;
        }

        // An unassigned clip becomes an empty string instead of throwing, so a SoundTheme can
        // still be built for a theme with gaps.
        string ambientClip = AmbientSound[i] ==  null ? string.Empty : AmbientSound[i].name;
        string underwaterAmbientClip = UnderwaterAmbientSound[i] == null ? string.Empty : UnderwaterAmbientSound[i].name;
        string musicClip = MusicTheme[i] == null ? string.Empty : MusicTheme[i].name;
        // MusicAmbient holds comma-separated names: "a,b" becomes {"a", "b"}, and an empty string
        // becomes one empty entry.
        string[] musicAmbiant = MusicAmbient[i].Split(new char[] {','});
        string musicBattle = MusicBattle[i] == null ? string.Empty : MusicBattle[i].name;
        string musicBattleEndVictoryClip = MusicBattleEndVictory[i] == null ? string.Empty : MusicBattleEndVictory[i].name;
        string musicBattleEndLoseClip = MusicBattleEndLose[i] == null ? string.Empty : MusicBattleEndLose[i].name;

        return new SoundTheme(
            ThemeSoundNames[i], 
            ambientClip, 
            underwaterAmbientClip, 
            musicClip, 
            musicAmbiant, 
            musicBattle, 
            musicBattleEndVictoryClip,
            musicBattleEndLoseClip,
            WaitTime[i], 
            VolumeAmbientSound,
            VolumeUnderwaterSound,
            VolumeMusic);
    }

    /// <summary>
    /// Copies clip references and the shared volumes for index i; MusicAmbient and the theme name
    /// are not copied. An out-of-range i leaves scomp unchanged.
    /// </summary>
    public void FillSoundThemeDef(ref SoundThemeDefinition scomp, int i)
    {
        if (i < 0 || i >= ThemeSoundNames.Length)
        {
            return;
        }

        scomp.AmbientSound = AmbientSound[i];
        scomp.UnderwaterAmbientSound = UnderwaterAmbientSound[i];
        scomp.MusicTheme = MusicTheme[i];
        scomp.MusicBattle = MusicBattle[i];
        scomp.MusicBattleEndLose = MusicBattleEndLose[i];
        scomp.MusicBattleEndVictory = MusicBattleEndVictory[i];
        scomp.WaitTime = WaitTime[i];
        scomp.VolumeMusic = VolumeMusic;
        scomp.VolumeAmbientSound = VolumeAmbientSound;
        scomp.VolumeUnderwaterSound = VolumeUnderwaterSound;
	}
}
