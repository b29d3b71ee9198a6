/*
 * Caches sound prefabs by name, loading each on first request through the asset-bundle download
 * manager and storing it when the download callback fires. GetSound both requests a missing sound
 * and returns what is cached, so it yields null until that download completes. The instance
 * registers itself as GameFlow.SoundBank while enabled.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class SoundCallBack
{
	public string				AnimationName;
	public List<string>			CallBackNames;
}

public class SoundBank : MonoBehaviour 
{
	private Dictionary<string, GameObject> _gameSoundClip = new Dictionary<string,GameObject>();
	
	private void Awake()
	{
		GameFlow.SoundBank = this;

		this.gameObject.transform.parent = RoomManager.GetPermanentBankFolder().transform;
	}
	
	private void OnEnable()
	{
		GameFlow.SoundBank = this;
	}
	
	private void OnDisable()
	{
		GameFlow.SoundBank = null;
	}	
	
	/// <summary>
	/// A destroyed Unity object compares equal to null, so such entries are dropped and the sound
	/// can be downloaded again.
	/// </summary>
	private void ClearUnloadedSound(string soundName)
	{
		if ( _gameSoundClip.ContainsKey(soundName) && (_gameSoundClip[soundName] == null))
		{ 
			_gameSoundClip.Remove(soundName);
			
		}		
	}
	
	public void AddSound(List<string> soundNames, bool persistent) 
	{
		foreach (string sound in soundNames)
		{	
			AddSound(sound, persistent);
		}
	}
	
	public void AddSound(string soundName, bool persistent) 
	{
		ClearUnloadedSound(soundName);
		
		if (!string.IsNullOrEmpty(soundName) && !_gameSoundClip.ContainsKey(soundName))
		{

			GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnPrefabReadyToInstanciate, null, soundName, persistent);
			


		}				
	}
	
	public GameObject GetSound(string soundName)
	{
		AddSound(soundName, false);
		
		return _gameSoundClip.ContainsKey(soundName) ? _gameSoundClip[soundName] : null;
	}
	
	private void OnPrefabReadyToInstanciate(string prefabName, object data)
	{
		GameObject newObject = (GameObject)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(prefabName);

		
		// Overwrites an existing entry, so a repeated download replaces the cached object.
		if (_gameSoundClip.ContainsKey(prefabName) == false)
			_gameSoundClip.Add(prefabName, newObject);
		else
			_gameSoundClip[prefabName] = newObject;	
	
	}
	
}
