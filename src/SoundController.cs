using System;
using System.Collections.Generic;
using A2m.Server;
using UnityEngine;

/// <summary>
/// The sound controller is used to play a sound from the SoundBank when we want to play a specific sound.
/// It will find the object in the pool with the specific name and play the sound.
/// We can call the function PlaySound from other scripts to play a specific sound.
/// </summary>
[AddComponentMenu("Audio/SoundController")]
public class SoundController : MonoBehaviour, IPrefabDependencies
{
    /// <summary>
    /// The struct holds the info for the queued sounds
    /// </summary>
    public struct QueueSoundInfo
    {
        public string SoundName;
        public Transform ParentTransform;
        public int AnimationID;
        public bool ParentToTransform;
        public float PitchModifier;
        public float TimeCreated;

        public QueueSoundInfo(string soundName, Transform parentTransform, int animationID, bool parentToTransform, float pitchModifier)
        {
            SoundName = soundName;
            ParentTransform = parentTransform;
            AnimationID = animationID;
            ParentToTransform = parentToTransform;
            PitchModifier = pitchModifier;
            // Stamped at creation; Update replays a queued sound once this time is no later than
            // the current time plus 0.2 seconds, so every queued entry qualifies.
            TimeCreated = Time.time;
        }
    }

#pragma warning disable 0649
    public bool PoolPrioritaryOwner;
    private GameObject _cam;
    private FollowCam _followCam;
    private bool _poolingSystemCompleted;
    private bool _followCamFound;
    public List<string> SoundName = new List<string>();
    public bool PlayOnlyInFOV = true;
    private List<SoundStructure> _audioPlayingList = new List<SoundStructure>();
    private Dictionary<string, string> _soundInterpeter = new Dictionary< string, string >();
    private List<string> _requestedSoundName = new List<string>();
    private List<QueueSoundInfo> _queuedSoundList = new List<QueueSoundInfo>();
#pragma warning restore 0649
    private static bool _debugging = false;

    public OnDependenciesLoaded OnDependenciesLoaded { get; set; }

    private void OnDisable()
    {
        // Looping sounds go first so that they fade out instead of being dropped from the list
        // while still playing.
        RemoveLoopingSounds();
        // Each sound this controller requested from the pool is released as an owner, so the pool
        // no longer counts it as a user of those instances.
        foreach (string name in _requestedSoundName)
        {
            if (gameObject != null && GameFlow.PoolManager != null)
            {
                GameFlow.PoolManager.RemoveOwnerFromList(name);                
            }
        }
        _audioPlayingList.Clear();
    }
    private void Awake()
    {
        _followCam = null;
        _followCamFound = false;

        for (int i = 0; i < _requestedSoundName.Count; ++i)
        {
            _requestedSoundName[i] = _requestedSoundName[i].Trim();
        }
        
    }
    private void Start()
    {
        if (_debugging)
        {
            GameFlow.LogWarning("SoundController Start()" + gameObject.name);
        }
        // All inspector sound names are registered with the SoundBank up front; Update then polls
        // until each one can be requested from the pool.
        GameFlow.SoundBank.AddSound(SoundName, false);
        // With nothing to download, the dependency callback fires at once, because Update only
        // checks completion while SoundName is non-empty.
        if (SoundName.Count == 0)
        {
            PoolingSystemCompleted();
            _poolingSystemCompleted = true;
        }

        _followCam = null;
        _followCamFound = false;

        FindCam();
    }
    private void Update()
    {
        //If the follow camera is now ready
        FindCam();

        //If the dependencies hasn't already been downloaded and there are sound to download
        if(!_poolingSystemCompleted && SoundName.Count > 0)
        {
            //Go through it sound and try
            foreach (string soundName in SoundName)
            {
                // Empty entries are skipped. The first name the SoundBank can't supply yet stops
                // the pass, and the list is retried next frame, skipping the names that were
                // already requested.
                if (!string.IsNullOrEmpty(soundName) && !_requestedSoundName.Contains(soundName) && !RequestSound(soundName))
                {
                    _poolingSystemCompleted = false;
                    break;
                }
                _poolingSystemCompleted = true;
            }

            if (_poolingSystemCompleted)
            {
                PoolingSystemCompleted();

                //Check if any queue sound can be played and play them
                for (int i = _queuedSoundList.Count - 1; i >= 0; --i)
                {
                    if (_queuedSoundList[i].TimeCreated <= Time.time + 0.2f)
                    {
                        PlaySound(_queuedSoundList[i].SoundName, _queuedSoundList[i].ParentTransform, _queuedSoundList[i].AnimationID, _queuedSoundList[i].ParentToTransform, _queuedSoundList[i].PitchModifier);
                        _queuedSoundList.RemoveAt(i);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds a fx to the list of sound of the sound controller.
    /// </summary>
    /// <param name="inGameName"></param>
    /// <param name="prefabName"></param>
    public void AddInterpretedFx(string inGameName, string prefabName)
    {
        if (!_soundInterpeter.ContainsKey(inGameName))
        {
            _soundInterpeter.Add(inGameName, prefabName);

            // Requesting immediately registers the prefab in the pool, so later PlaySound calls
            // using the in-game name can find an instance.
            RequestSound(prefabName);
        }
        else
        {
            // A duplicate key is rejected and the first mapping is kept.
            Debug.LogError("Fx with the same key already in sound controller");            
        }
    }

    /// <summary>
    /// Return the interpreted name of the sound
    /// </summary>
    /// <param name="interpretedName"></param>
    /// <returns></returns>
    public string GetInterpretedFx(string interpretedName)
    {
        if (_soundInterpeter.ContainsKey(interpretedName))
        {
            return _soundInterpeter[interpretedName];
        }
        // Unknown names give an empty string, not null.
        return string.Empty;
    }

    public void AddInterpretedFx(string inGameName, GameObject prefabGO)
    {
        if (prefabGO != null)
        {
            if (!_soundInterpeter.ContainsKey(inGameName))
            {
                _soundInterpeter.Add(inGameName, prefabGO.name);
                RequestSound(prefabGO);
            }
            else
            {
                Debug.LogError("Fx with the same key already in sound controller");
            }
        }
    }

    /// <summary>
    /// Load the sound with sound bank.
    /// </summary>
    /// <param name="nameSound"></param>
    /// <returns></returns>
    private bool RequestSound(string nameSound)
    {
        if (GameFlow.SoundBank != null)
        {
            return RequestSound(GameFlow.SoundBank.GetSound(nameSound));
        }
        return false;
    }

    private bool RequestSound(GameObject soundGO)
    {
        return DoRequestSound(soundGO);        
    }

    private bool DoRequestSound(GameObject clip)
    {
        if (clip != null)
        {
            SoundScript sScript = clip.GetComponent<SoundScript>();
            // A pool size of 0 is treated as 1 so that at least one instance is requested.
            sScript.PoolMaxInstance = sScript.PoolMaxInstance == 0 ? 1 : sScript.PoolMaxInstance;
            GameFlow.PoolManager.RequestInstance(clip, gameObject, sScript.PoolMaxInstance);

            string soundName = clip.name;
            // PlayFromStart sounds begin at request time, attached to this controller's transform.
            if (sScript.PlayFromStart)
            {
                PlaySound(soundName, transform, -1, true, 1f);
            }

            if (!_requestedSoundName.Contains(soundName))
            {
                _requestedSoundName.Add(soundName);
            }
            return true;
        }
        return false;
    }

    private void PoolingSystemCompleted()
    {
        if (OnDependenciesLoaded != null)
        {
            OnDependenciesLoaded(this);
            OnDependenciesLoaded = null;
        }
    }


    /// <summary>
    /// Finds if this controller has the sound effect in its list.
    /// </summary>
    /// <param name="soundName">Name of the sound in the list of sounds</param>
    /// <returns>True or false if the SoundController has the sound (prefab) in its list</returns>
    public bool HasSfx(string soundName)
    {
        if (_soundInterpeter.ContainsKey(soundName))
        {
            // The in-game name is mapped to its prefab name before the lookup, since
            // _requestedSoundName stores prefab names.
            soundName = _soundInterpeter[soundName];
        }
        
        return _requestedSoundName.Contains(soundName);
    }

    /// <summary>
    /// Play a sound to the default volume
    /// </summary>
    /// <param name="soundName"></param>
    /// <param name="parentTransform">Parent we want to spawn the sound to. Use null if we don't want it to be parenting</param>
    /// <param name="animationID"></param>
    /// <param name="parentToTransform">Do we want the object to move with the parent or not</param>
    /// <param name="pitchModifier"></param>
    /// <returns>The sound script of the object that will play the sound</returns>
    public SoundScript PlaySound(string soundName, Transform parentTransform, int animationID, bool parentToTransform, float pitchModifier, bool forcePlayOnlyOnCamera)
    {
        // The parentToTransform argument is ignored; parenting happens exactly when
        // parentTransform is non-null.
        return PlaySoundBySoundName(soundName, parentTransform, animationID, null != parentTransform, pitchModifier, forcePlayOnlyOnCamera, -1);
    }

    /// <summary>
    /// Play a sound to the default volume
    /// </summary>
    /// <param name="soundName"></param>
    /// <param name="parentTransform">Parent we want to spawn the sound to. Use null if we don't want it to be parenting</param>
    /// <param name="animationID"></param>
    /// <param name="parentToTransform">Do we want the object to move with the parent or not</param>
    /// <param name="pitchModifier"></param>
    /// <returns>The sound script of the object that will play the sound</returns>
    public SoundScript PlaySound(string soundName, Transform parentTransform = null, int animationID = -1, bool parentToTransform = true, float pitchModifier = 1f)
    {
        // This overload always applies the camera field-of-view check.
        return PlaySoundBySoundName(soundName, parentTransform, animationID, null != parentTransform, pitchModifier, true, -1);
    }

    /// <summary>
    /// Play a sound with a custom volume
    /// </summary>
    /// <param name="soundName"></param>
    /// <param name="parentTransform">Parent we want to spawn the sound to. Use null if we don't want it to be parenting</param>
    /// <param name="animationID"></param>
    /// <param name="parentToTransform">Do we want the object to move with the parent or not</param>
    /// <param name="pitchModifier"></param>
    /// <param name="volume">Custom volume</param>
    /// <returns>The sound script of the object that will play the sound</returns>
    public SoundScript PlaySound(string soundName, Transform parentTransform, int animationID, bool parentToTransform, float pitchModifier, float volume)
    {
        return PlaySoundBySoundName(soundName, parentTransform, animationID, null != parentTransform, pitchModifier, true, volume);
    }

    private SoundScript PlaySoundBySoundName(string soundName, Transform parentTransform, int animationID, bool parentToTransform, float pitchModifier, bool forcePlayOnlyOnCamera, float volume)
    {
        if (string.IsNullOrEmpty(soundName))
        {
            return null;
        }

        // If the sound need to be played only if it's in field of view, and if there is a camera opened, and if "forcePlayOnlyOnCamera" is true, we check if this sound is on the camera field of view
        if (PlayOnlyInFOV && FindCam() && forcePlayOnlyOnCamera)
        {
            if (parentTransform != null)
            {
                // A parented sound is culled by its parent's position; otherwise this controller's
                // own position is used.
                if (!_followCam.InCamFOV(parentTransform.position))
                {
                    return null;
                }
            }
            else if (!_followCam.InCamFOV(transform.position))
            {
                return null;
            }
        }

        if (_soundInterpeter.ContainsKey(soundName))
        {
            soundName = _soundInterpeter[soundName];
        }

        string saveSoundName = soundName;
        // Pool lookups use the lowercase name, while the playing list and SoundBank lookups keep
        // the original case in saveSoundName.
        soundName = soundName.ToLower();
        SoundScript soundScript = null;
        if (GameFlow.PoolManager != null)
        {
            soundScript = (SoundScript)GameFlow.PoolManager.RequestPoolInstance(soundName, transform, parentToTransform, parentTransform);
        }
        else
        {
			GameFlow.LogWarning(gameObject.name + " trying to play " + soundName + " but Pool Manager is null");
        }

        if (soundScript == null)
        {
            //Dynamic sounds with priority
            if (PoolPrioritaryOwner)
            {
                GameObject soundToPlay = GameFlow.SoundBank.GetSound(saveSoundName);
                if (soundToPlay != null)
                {
                    GameObject tempObj = (GameObject)Instantiate(soundToPlay);
                    soundScript = tempObj.GetComponent<SoundScript>();
                    // Without a parent, the sound is placed at this controller's position.
                    tempObj.transform.position = parentTransform != null ? parentTransform.position : transform.position;

                    if (parentToTransform)
                    {
                        tempObj.transform.parent = parentTransform;
                    }
                    soundScript.SetToDynamicInstance();
                }
                else
                {
                    GameFlow.Log("The sound " + soundName + " wasn't found in the SoundBank");
                }

            }
            //If the pool hasn't been completed, queue up this sound so that we can play it later
            else if (!_poolingSystemCompleted)
            {
                //Check if the sound has already been waiting to play
                bool existSoundInfo = false;
                foreach (QueueSoundInfo soundInfo in _queuedSoundList)
                {
                    if (soundInfo.SoundName == saveSoundName)
                    {
                        existSoundInfo = true;
                        break;
                    }
                }

                //the sound isn't queued already, let's queue it up
                if (!existSoundInfo)
                {
                    _queuedSoundList.Add(new QueueSoundInfo(saveSoundName, parentTransform, animationID, parentToTransform, pitchModifier));
                }
            }
        }

        if (soundScript != null)
        {
            soundScript.SetSoundController(this);
            soundScript.PitchModifier = pitchModifier;
            // A volume of -1 leaves the clip's default volume and the global adjustment in effect.
            if (volume != -1)//-1 is the default audio volume
            {
                soundScript.ForceSetAudioVolume(volume);
            }

            SoundStructure structure = new SoundStructure();
            structure.Sound = soundScript.gameObject;
            structure.AnimationID = animationID;
            structure.SoundName = saveSoundName;
            structure.Looping = soundScript.IsLooping();
            _audioPlayingList.Add(structure);

            // Activate runs last so that the pitch modifier and controller are already set when
            // the clip and pitch are chosen.
            soundScript.Activate();
        }

        return soundScript;
    }

    /// <summary>
    /// Deletes the finished sound.
    /// </summary>
    /// <param name="soundID">Sound ID.</param>
    public void DeleteFinishedSound(int soundID)
    {
        for (int i = _audioPlayingList.Count - 1; i >= 0; --i)
        {
            if (_audioPlayingList[i].Sound.GetInstanceID() == soundID)
            {
                SoundScript sound = _audioPlayingList[i].Sound.GetComponent<SoundScript>();
                sound.Deactivate();
                _audioPlayingList.Remove(_audioPlayingList[i]);
                break;
            }
        }
    }

    private void StopSoundByPlayingIndex(int index)
    {
        if (index >= 0 && index < _audioPlayingList.Count)
        {
            SoundScript soundScript = _audioPlayingList[index].Sound == null ? null : _audioPlayingList[index].Sound.GetComponent<SoundScript>();
            if (soundScript != null)
            {
                if (soundScript.IsLooping())
                {
                    //Do not deactivate the instance, otherwise OnDestroy() won't cut the source. The coroutine will deactivate it later
                    soundScript.FadeOutSound();
                }
                else
                {
                    soundScript.Deactivate();
                }
            }

            // The entry is removed even when its object is already destroyed, which also prunes
            // stale entries.
            _audioPlayingList.Remove(_audioPlayingList[index]);
        }
    }

    /// <summary>
    /// Stops all the killable sounds
    /// </summary>
    public void StopAllSound()
    {
        // Iterates backwards because StopSoundByPlayingIndex removes the current entry.
        for (int i = _audioPlayingList.Count - 1; i >= 0; --i)
        {
            if (_audioPlayingList[i].Sound != null)
            {
                SoundScript sound = _audioPlayingList[i].Sound.GetComponent<SoundScript>();
                if (sound.Killable)
                {
                    StopSoundByPlayingIndex(i);
                }
            }
        }
    }

    public void RemoveLoopingSounds()
    {
        for (int i = _audioPlayingList.Count - 1; i >= 0; --i)
        {
            if (_audioPlayingList[i].Sound != null)
            {
                SoundScript sound = _audioPlayingList[i].Sound.GetComponent<SoundScript>();
                if (sound.IsLooping())
                {
                    StopSoundByPlayingIndex(i);
                }
            }
        }
    }

    public void StopLoopingSoundByAnimID(int animationID)
    {
        for (int i = _audioPlayingList.Count - 1; i >= 0; --i)
        {
            if (_audioPlayingList[i].AnimationID == animationID && _audioPlayingList[i].Looping)
            {
                StopSoundByPlayingIndex(i);
            }
        }
    }

    public void StopSoundByAnimID(int animationID)
    {
        for (int i = _audioPlayingList.Count - 1; i >= 0; --i)
        {
            if (_audioPlayingList[i].AnimationID == animationID)
            {
                StopSoundByPlayingIndex(i);
            }
        }
    }

    /// <summary>
    /// Stops the sound by name.
    /// </summary>
    /// <param name="soundName"></param>
    public void StopSoundByName(string soundName)
    {
        if (!string.IsNullOrEmpty(soundName))
        {
            for (int i = _audioPlayingList.Count - 1; i >= 0; --i)
            {
                if (_audioPlayingList[i].SoundName == soundName)
                {
                    StopSoundByPlayingIndex(i);
                }
            }
        }
    }

    /// <summary>
    /// Is a sound playing?
    /// </summary>
    /// <param name="soundName">Sound name</param>
    /// <returns></returns>
    public bool IsSoundPlaying(string soundName)
    {
        for (int i = _audioPlayingList.Count - 1; i >= 0; --i)
        {
            if (_audioPlayingList[i].SoundName == soundName)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Checks if a clip with this name and animation is already in the playing list
    /// </summary>
    /// <param name="soundName"></param>
    /// <param name="animationID"></param>
    /// <returns></returns>
    private bool IsInstantiate(string soundName, int animationID)
    {
        foreach (SoundStructure struc in _audioPlayingList)
        {
            // Names are compared without regard to case, and the animation ID must also match.
            if (struc.Sound != null && struc.Sound.name.ToLower() == soundName.ToLower() && struc.AnimationID == animationID)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Make sure we have find the camera if we need it
    /// </summary>
    /// <returns>True if the camera is found</returns>
    private bool FindCam()
    {
        if (_followCamFound)
        {
            return true;
        }

        if (_debugging)
        {
            GameFlow.Log("SoundController FindCam() GameFlow.FollowCamObject)");
        }
        
        _cam = GameFlow.FollowCamObject;

        if (_cam != null)
        {
            _followCam = _cam.GetComponent<FollowCam>();
            _followCamFound = true;
        }
        else
        {
            _followCamFound = false;
        }

        // Returns true only on calls after the camera has been found, never on the call that finds
        // it.
        return false;
    }

    public void AddSoundBank(string name)
    {
        GameFlow.SoundBank.AddSound(name, false);
    }

    public void AddSoundBank(List<string> names)
    {
        GameFlow.SoundBank.AddSound(names, false);
    }

    public string ContainsSoundName(String aName)
    {
        foreach (String name in SoundName)
        {
            // Matches by substring and returns the first inspector name containing aName.
            if (name.Contains(aName))
            {
                return name;
            }
        }

        return null;
    }

	public Dictionary<IPrefabDependenciesDefines.PrefabDependencyType, List<string>> GetPrefabDependencies()
    {
		Dictionary<IPrefabDependenciesDefines.PrefabDependencyType, List<string>> dependencies = new Dictionary<IPrefabDependenciesDefines.PrefabDependencyType, List<string>>();
		List<string> soundNames = new List<string>();
		soundNames.AddRange(SoundName);
		// Only SoundName entries are reported; interpreted fx added at runtime are not.
		dependencies.Add(IPrefabDependenciesDefines.PrefabDependencyType.Sound, AssetBundleDownloadManager.FilterOutEmptyStrings(soundNames));
		return dependencies;
    }

    public bool IsWaiting()
    {
        return false;
    }

    public GameObject GetOwner()
    {
        return gameObject;
    }
}
