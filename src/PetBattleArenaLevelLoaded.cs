/*
 * Links the pet battle arena scene to global game state. It registers its camera and hands audio
 * to the follow camera's listener while the arena exists. It polls the user's pet selection every
 * frame and sends the start-battle request once the level is loaded and ready.
 */
using UnityEngine;

public class PetBattleArenaLevelLoaded : DataComponentAccessor 
{
    void Awake()
    {
        GameGlobals.PetBattleArena.PetArenaLevelCamera = this.camera;
    }


    // Use this for initialization
    void Start ()
    {
        GameFlow.OnLevelLoadedAndReady += OnLevelLoadedAndReady;
        SetPetBattleArenaAudioListener(true);
    }


    /// <summary>
    /// One-shot handler: it unsubscribes before sending, so the start request goes out once.
    /// </summary>
    void OnLevelLoadedAndReady(string levelName)
    {
        GameFlow.OnLevelLoadedAndReady -= OnLevelLoadedAndReady;

        GameGlobals.PetBattleHandler.SendStartBattle(GameFlow.PlayerController.CharacterName);
    }
	
	// Update is called once per frame
	void Update () 
    {
        GameGlobals.PetBattleArena.CheckUserPetSelection();
    }

    void OnDestroy()
    {
        // Also unsubscribes here in case the level never became ready; removing a handler that is
        // not subscribed does nothing.
        GameFlow.OnLevelLoadedAndReady -= OnLevelLoadedAndReady;

        SetPetBattleArenaAudioListener(false);
        GameGlobals.PetBattleArena.PetArenaLevelCamera = null;
    }

    /// <summary>
    /// Passing true silences every AudioListenerController and its AudioListener, stops automatic
    /// music volume adjustment and enables the follow camera's listener; false reverses each of
    /// these.
    /// </summary>
    private void SetPetBattleArenaAudioListener(bool isEnabled)
    {
        AudioListenerController[] allAudioController = (AudioListenerController[]) UnityEngine.Object.FindObjectsOfType(typeof(AudioListenerController));
        foreach (AudioListenerController audioController in allAudioController)
        {
            Debug.Log("listener on " + audioController.gameObject.name);
            audioController.enabled = !isEnabled; 
                        
            AudioListener audioListener = audioController.GetComponent<AudioListener>();
            if (audioListener != null)
            {
                audioListener.enabled = !isEnabled;
            }

        }

        if (GameFlow.MusicController != null)
        {
            GameFlow.MusicController.autoAdjustMusicVolume = !isEnabled;
        }
    

        AudioListener petListener = GameFlow.CameraManager.GetFollowCamGO().GetComponent<AudioListener>();
        if (petListener != null)
        {
            petListener.enabled = isEnabled;
            petListener.active = true;
        }
        
        
    }
}
