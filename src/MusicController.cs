/*
 * Plays music through one AudioSource shared by three prioritized channels, each held as a
 * MusicElement in _musics and indexed by its MusicChannelType value. StartDownload requests the
 * clip bundles, and OnPrefabReadyToInstanciate fills the clip fields as each one arrives. Update
 * polls SetInitialMusic until a background clip exists, then runs UpdateMusic every frame.
 * Starting a higher-indexed channel pauses the current one and saves its position, while stopping
 * the current channel resumes the highest paused channel below it. _currentPlayingChannel names
 * the channel whose clip the AudioSource holds, so only one channel is audible at a time.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Per-channel playback state; Pause and PausedTime let a channel that was pre-empted resume from
/// where it stopped.
/// </summary>
public class MusicElement
{
	public MusicDefines.MusicChannelType	Channel;
	public AudioClip						Clip;
	public MusicDefines.MusicPlayMode		PlayMode;
	public MusicDefines.PlayingPriority		PlayPriority;
	public bool								Pause;
	public float							PausedTime;
	
	public MusicElement(MusicDefines.MusicChannelType channel)
	{
		Channel = channel;
	}
	
	public virtual void Update()
	{}
	
	/// <summary>
	/// Returns the channel to empty with Lowest priority, so the next PlayMusic on it passes the
	/// priority check for any request at or above Lowest.
	/// </summary>
	public virtual void Reset()
	{
		Clip = null;
		Pause = false;
		PausedTime = 0.0f;
		PlayMode = MusicDefines.MusicPlayMode.Once;
		PlayPriority = MusicDefines.PlayingPriority.Lowest;
	}
	
	/// <summary>
	/// Clears the pause state, so a newly set clip starts from time zero when PlayChannel runs.
	/// </summary>
	public virtual void SetMusic(AudioClip clip, MusicDefines.MusicPlayMode mode, MusicDefines.PlayingPriority playPriority)
	{
		Clip = clip;
		PlayMode = mode;
		PlayPriority = playPriority;
		Pause = false;
		PausedTime = 0.0f;
	}
}

[RequireComponent(typeof(AudioSource))]
public class MusicController : MonoBehaviour 
{
	public AudioClip			MusicTheme;
	public AudioClip[]			MusicAmbient;
	public AudioClip			MusicBattle;
	public AudioClip			MusicBattleEndLose;
	public AudioClip			MusicBattleEndVictory;
	public AudioClip			MusicLevelUp;
	public int					WaitTime;
	/// <summary>
	/// Names recorded by StartDownload; the download callback compares each arriving asset name
	/// against them.
	/// </summary>
	private string				_musicThemeFilename = string.Empty;
	private string[]			_musicAmbientFilename;
	private string				_musicBattleFilename = string.Empty;
	private string				_musicBattleEndVictoryFilename = string.Empty;
	private string				_musicBattleEndLoseFilename = string.Empty;
	private int					_indexMusicAmbient;
	private MusicElement[]		_musics;
	private int					_currentPlayingChannel;
	private bool				_soundInitialized;

	/// <summary>
	/// Captured from the AudioSource in Awake; Update scales it each frame by the global volume
	/// adjustment.
	/// </summary>
	private float				_defaultVolume = 1f;
	public bool					autoAdjustMusicVolume = true;		// flag for things like music plugin, False turns off volume adjust

	private void Awake()
	{
		audio.Stop();
		audio.clip = null;
		audio.mute = GameFlow.MusicOff;
		_defaultVolume = audio.volume;
		
		// Three fixed channel slots; every MusicChannelType passed to this class must cast to 0, 1
		// or 2 to index them.
		_musics = new MusicElement[3];
		for (int i = 0; i < 3; i++)
		{
			_musics[i] = new MusicElement((MusicDefines.MusicChannelType)i);
		}

		GameFlow.MusicOffChanged += MusicOffChanged;
	}

	private void OnDestroy()
	{
		GameFlow.MusicOffChanged -= MusicOffChanged;
	}

	private void MusicOffChanged()
	{
		if(audio != null)
		{
			audio.mute = GameFlow.MusicOff;
		}
	}

	// download files for music and sfx
	public void StartDownload(string musicThemeFilename, string[] musicAmbientFilename, string musicBattleFilename,
		                      string  musicBattleEndVictoryFilename, string musicBattleEndLoseFilename)
	{
		List<string> musicNamesToDownload = new List<string>();

		_musicThemeFilename = musicThemeFilename;
		_musicAmbientFilename = musicAmbientFilename;
		_musicBattleFilename = musicBattleFilename;
		_musicBattleEndVictoryFilename = musicBattleEndVictoryFilename;
		_musicBattleEndLoseFilename = musicBattleEndLoseFilename;
		
		// Sized to the ambient names so the callback can place each clip at the same index as its
		// name; slots stay null until their bundle arrives.
		MusicAmbient = new AudioClip[musicAmbientFilename.Length];

		// Names are deduplicated, so a clip used in two roles is downloaded once and the callback
		// assigns it to every matching field.
		UpdateListToDownload(ref musicNamesToDownload, _musicThemeFilename);
		foreach (string musicName in _musicAmbientFilename)
		{
			UpdateListToDownload(ref musicNamesToDownload, musicName);
		}
		UpdateListToDownload(ref musicNamesToDownload, _musicBattleFilename);
		UpdateListToDownload(ref musicNamesToDownload, _musicBattleEndVictoryFilename);
		UpdateListToDownload(ref musicNamesToDownload, _musicBattleEndLoseFilename);
		
		GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfTheseBundles(OnPrefabReadyToInstanciate, null, musicNamesToDownload, false);
	}

	private void UpdateListToDownload(ref List<string> musicNamesToDownload, string musicFilename)
	{
		if (!string.IsNullOrEmpty(musicFilename) && !musicNamesToDownload.Contains(musicFilename))
		{
			musicNamesToDownload.Add(musicFilename);
		}
	}
	
	private void Update()
	{
		// Clips arrive asynchronously, so initialization is retried every frame until
		// SetInitialMusic finds a background clip.
		if (!_soundInitialized)
			SetInitialMusic();
		else
			UpdateMusic();

		// adjust music, ingnore if off, autoAdjustMusicVolume = false - for music plugin
		if (autoAdjustMusicVolume && audio != null)
		{
			// For example, a default volume of 0.8 with an adjustment of 0.5 gives 0.4; this runs
			// every frame and overrides any volume set by PlayMusic or PlayChannel.
			audio.volume = _defaultVolume * GameFlow.VOVolumeAdjustment;
		}
	}
	
	private void SetInitialMusic()
	{
		// The theme takes precedence over ambient music; channel 0 is replaced with an element
		// built from whichever is available.
		if (MusicTheme != null)
		{
			ThemeMusicElement element = new ThemeMusicElement(MusicTheme, WaitTime);
			_musics[0] = element;
		}
		else if (MusicAmbient != null && _indexMusicAmbient < MusicAmbient.Length && MusicAmbient[_indexMusicAmbient] != null)
		{
			AmbientMusicElement element = new AmbientMusicElement(MusicAmbient, _indexMusicAmbient, WaitTime);
			_musics[0] = element;
		}
		

		// If neither clip has downloaded yet, channel 0 keeps an empty clip and the next frame
		// tries again.
		if (_musics[0].Clip != null)
		{
			_soundInitialized = true;
			PlayMusic(MusicDefines.MusicChannelType.Background);
		}
	}
	
	private void UpdateMusic()
	{
		// A Once track that has ended on its own, not by pausing, is stopped so lower
		// channels resume.
		if (_musics[_currentPlayingChannel].PlayMode == MusicDefines.MusicPlayMode.Once && !audio.isPlaying && !_musics[_currentPlayingChannel].Pause)
		{
			StopMusic((MusicDefines.MusicChannelType)(_currentPlayingChannel));
		}
		
		foreach (MusicElement element in _musics)
		{
			element.Update();
		}
	}

	
	/// <summary>
	/// Event music is looked up by name in the shared MusicBank; names it does not hold are
	/// ignored.
	/// </summary>
	public void PlayEventMusic(string eventMusicName, MusicDefines.PlayingPriority priority)
	{    	
		AudioClip eventMusic = GameFlow.MusicBank.GetMusic(eventMusicName);

		if (eventMusic != null)
		{
			PlayMusic(eventMusic, MusicDefines.MusicPlayMode.Once, MusicDefines.MusicChannelType.Event, priority);
		}
	}
	
	public void PlayBattleMusic()
	{
		if (MusicBattle != null)
		{
			PlayMusic(MusicBattle, MusicDefines.MusicPlayMode.Loop, MusicDefines.MusicChannelType.Contextual, MusicDefines.PlayingPriority.Lowest);
		}
	}
	
	public void PlayBattleEndMusic(bool victory, MusicDefines.MusicPlayMode mode, MusicDefines.PlayingPriority priority)
	{
		if (((MusicBattleEndVictory != null) && victory) || ((MusicBattleEndLose != null) && !victory))
		{
			if (!victory)
			{
				PlayMusic(MusicBattleEndLose, mode, MusicDefines.MusicChannelType.Event, priority);
			}
			else
			{
				PlayMusic(MusicBattleEndVictory, mode, MusicDefines.MusicChannelType.Event, priority);
			}
		}
	}
	
	public void StartAmbiance()
	{
		// Replaces channel 0 with an ambient element and plays the Background channel, whatever
		// channel 0 held before.
		if (MusicAmbient != null && _indexMusicAmbient < MusicAmbient.Length && MusicAmbient[_indexMusicAmbient] != null)
		{
			AmbientMusicElement element = new AmbientMusicElement(MusicAmbient, _indexMusicAmbient, WaitTime);
			_musics[0] = element;

			PlayMusic(MusicDefines.MusicChannelType.Background);
		}
	}
	
	/// <summary>
	/// Replays a channel's stored clip, mode and priority; since SetMusic clears PausedTime,
	/// playback restarts from the beginning, and the source volume is then capped at 0.5 unless
	/// clampVolume is false.
	/// </summary>
	public void PlayMusic(MusicDefines.MusicChannelType type, bool clampVolume = true)
	{
		PlayMusic(_musics[(int)type].Clip, _musics[(int)type].PlayMode, type, _musics[(int)type].PlayPriority);

		AudioSource audioSource = transform.GetComponent<AudioSource>();
		if (clampVolume && audioSource.volume > 0.5f)
		{
			audioSource.volume = 0.5f;
		}
	}

	public void PlayMusic(AudioClip clip, MusicDefines.MusicPlayMode mode, MusicDefines.MusicChannelType type, MusicDefines.PlayingPriority priority, float volume = 0.0f)
	{
		// A request below the priority already stored on the target channel is dropped, and an
		// equal priority replaces the clip. Other channels are adjusted before SetMusic overwrites
		// the target.
		if (priority >= _musics[(int)type].PlayPriority)
		{
			HandlePlayingChannels((int)type, priority);
			
			_musics[(int)type].SetMusic(clip, mode, priority);
			_currentPlayingChannel = (int)type;
			PlayChannel(volume);
		}
	}
	
	public AudioClip GetAudioClipPlayingOnChannel(MusicDefines.MusicChannelType type)
	{
		MusicElement musicElement = _musics[(int)type];
		if (musicElement != null && !musicElement.Pause && (musicElement.Clip != null))
		{
			return musicElement.Clip;
		}
		
		return null;
	}
	
	private void PlayChannel(float volume = 0.0f)
	{
		audio.clip = _musics[_currentPlayingChannel].Clip;
		// Non-stereo clips only produce a log message; the clip still plays.
		if ((audio.clip != null) && (audio.clip.channels != 2))
		{
			Debug.Log("Audio clip " + audio.clip.name + " has " + audio.clip.channels + ", is it exported correctly (not 3D)");
		}
		audio.loop = (_musics[_currentPlayingChannel].PlayMode == MusicDefines.MusicPlayMode.Loop);
		// Resumes from the saved position; for a freshly set clip SetMusic has made this zero.
		audio.time = _musics[_currentPlayingChannel].PausedTime;
		// A volume of zero means keep the current source volume, so zero itself cannot be
		// requested through this parameter.
		if (volume != 0.0f)
		{
			audio.volume = volume;
		}
		audio.Play();
	}
	
	private void HandlePlayingChannels(int channelIndex, MusicDefines.PlayingPriority priority)
	{
		try{
			// Moving to a higher channel pauses the current one and remembers its position; moving
			// to a lower channel clears that channel and all above it; the same channel needs no
			// change.
			if (channelIndex > _currentPlayingChannel)
			{
				if (!_musics[_currentPlayingChannel].Pause)
				{
					if (audio.isPlaying)
					{
						_musics[_currentPlayingChannel].PausedTime = audio.time;
					}
                    else if(audio != null  && audio.clip != null)
                    {
                        // A track that has already finished records its full length, so resuming
                        // it starts at its end.
                        _musics[_currentPlayingChannel].PausedTime = audio.clip.length;
                    }
                    else
                    {
                        Debug.LogError("Attempt to use audio with clip set to null: " + audio);
                    }
					
					_musics[_currentPlayingChannel].Pause = true;
				}
			}
			else if (channelIndex < _currentPlayingChannel)
			{
				// Example: starting channel 0 while channel 2 plays resets channels 0, 1 and 2, so
				// no paused track above it is left to resume.
				for (int i = channelIndex; i < _musics.Length; i++)
				{
					_musics[i].Reset();
				}
			}
		}
		catch (System.Exception e){
			Debug.LogError("Error occured trying to play/stop/pause music: " + e.Message + " " + audio);
			Debug.LogError(e);
		}
	}

	static AudioSource[] _audioSourcesForNewbZone;

	/// <summary>
	/// Applies GameFlow.NewbZoneMusicOff to the music, SFX and VO settings alike, then has the
	/// manager broadcast the change.
	/// </summary>
	public static void PauseAllMusicInNewbZone()
	{
		GameFlow.MusicOff = GameFlow.NewbZoneMusicOff;
		GameFlow.SFXOff = GameFlow.NewbZoneMusicOff;
		GameFlow.VOOff = GameFlow.NewbZoneMusicOff;
		GameFlow.Manager.NotifySettingsChanges();
	}

	public void PauseMusic(MusicDefines.MusicChannelType type, bool pause)
	{
		// The flag is set on any channel, but the source is only stopped or restarted when that
		// channel is the one currently playing.
		_musics[(int)type].Pause = pause;
		if ((int)type == _currentPlayingChannel)
		{
			if (pause)
			{
				_musics[(int)type].PausedTime = audio.time;
				audio.Stop();
			}
			else
			{
				PlayChannel();
			}
		}
	}
	
	private void RestorePreviousChannel()
	{
		_currentPlayingChannel = 0;
		// Scans from the highest channel down, so the highest paused clip resumes; if none
		// qualifies, the current channel falls back to 0 and nothing plays.
		for (int i = _musics.Length-1; i >= 0; i--)
		{
			if (_musics[i].Clip != null && _musics[i].Pause)
			{
				_currentPlayingChannel = i;
				PauseMusic((MusicDefines.MusicChannelType)i, false);
				break;
			}
		}
	}
	
	public void StopMusic(MusicDefines.MusicChannelType type)
	{
		// Reset drops the clip and priority even when this channel is not the current one, so a
		// paused channel stopped here is not resumed later.
		_musics[(int)type].Reset();
		if (_currentPlayingChannel == (int)type)
		{
			audio.Stop();
			
			// Channel 0 has nothing beneath it to resume.
			if (_currentPlayingChannel > 0)
			{
				RestorePreviousChannel();
			}
		}
	}
	

	/// <summary>
	/// Each arriving asset is checked against every stored name, not only the first match, so one
	/// bundle can fill several fields or ambient slots.
	/// </summary>
	private void OnPrefabReadyToInstanciate(string assetName, object data)
	{
		{
			if (assetName == _musicThemeFilename)
			{
				MusicTheme = (AudioClip)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(assetName);
			}
			
			for (int i = 0; i < _musicAmbientFilename.Length; i++)
			{
				if (assetName == _musicAmbientFilename[i])
				{
					MusicAmbient[i] = (AudioClip)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(assetName);
				}
			}

			if (assetName == _musicBattleFilename)
			{
				MusicBattle = (AudioClip)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(assetName);
			}

			if (assetName == _musicBattleEndVictoryFilename)
			{
				MusicBattleEndVictory = (AudioClip)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(assetName);
			}

			if (assetName == _musicBattleEndLoseFilename)
			{
				MusicBattleEndLose = (AudioClip)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(assetName);
			}	
		} 
	}

	private void OnApplicationQuit()
	{
		audio.Stop();	
		Destroy(gameObject);
	}
	
	public string GetCurrentMusic()
	{
		return (_musics[_currentPlayingChannel].Clip != null) ? _musics[_currentPlayingChannel].Clip.name : string.Empty;
	}

	public float GetCurrentMusicTime()
	{
		// Returns -1 when the source is not playing.
		return audio.isPlaying ? audio.time : -1;
	}
}
