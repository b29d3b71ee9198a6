using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Named music lookup, parented under the permanent bank folder and registered globally.
/// </summary>
public class MusicBank : MonoBehaviour 
{
	public AudioClip[]			Musics;

	private Dictionary<string, AudioClip> _musicBank = new Dictionary<string, AudioClip>();

	private void Awake()
	{
		this.gameObject.transform.parent = RoomManager.GetPermanentBankFolder().transform;
	
		// populate the database from the static list
		foreach (AudioClip music in Musics) {
            // Duplicate names keep the first clip found.
            if (!_musicBank.ContainsKey(music.name))
            {
			    _musicBank.Add (music.name, music);
            }
        }
		
		// Cleared after copying; lookups go only through the dictionary.
		Musics = new AudioClip[0];
		
		// Registering the singleton
		GameFlow.MusicBank = this;
	}
	
	// get the music from the database
	
	public AudioClip GetMusic(string musicName)
	{
		if (_musicBank.ContainsKey (musicName))
		{
			
			return _musicBank [musicName];
		}
		
		// Unknown names return null; callers skip playback on null.
		return null;
	}

}
