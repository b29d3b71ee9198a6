/*
 * Plays voice-over clips from asset bundles and lowers other audio while one plays. A clip is
 * fetched in two steps: DownloadVO looks up a bundle named from a context and an id, downloads it
 * while a loading popup is shown, and reports back through the caller's callback. PlayVO then
 * takes the loaded bundle's VoiceOver component and plays its clip on the attached AudioSource.
 * Each frame, Update moves the shared GameFlow.VOVolumeAdjustment toward one ratio while a clip
 * plays and back to another when it stops. Turning voice-overs off or changing level stops the
 * current clip.
 */
using UnityEngine;

// The controller registers itself on GameFlow.VoiceOverController and is moved under the permanent manager folder,
// so it survives level changes and is accessible from anywhere

[RequireComponent(typeof(AudioSource))]
public class VoiceOverController : MonoBehaviour
{ 
    // Region of inspector

    #region Inspector

    public float VolumeRatioWhenVOOn = 0.3f;
    public float VolumeRatioWhenVOOff = 1.0f;
    public float VolumeFadingTime = 1.0f;

    #endregion

    // class of local enum/structures/classes used by the class

	#region Local Enum/Structures/Classes

    // Contexts of Voice Overs
    public enum VOContext
    { 
        diag,
        comp,
        tuto,
        // unusable, here to insure local enum usage
        NoContext
    }

    /// <summary>
    /// Carries the caller's callback and its data through the download manager, which only hands
    /// one data object back to VODoneDownloading.
    /// </summary>
    private class DownloadDoneCBInfo
    {
        public AssetBundleDownloadManager.OnPrefabReadyToInstantiateDelegate FunctionToCB;
        public object DataToSend;
        public DownloadDoneCBInfo(AssetBundleDownloadManager.OnPrefabReadyToInstantiateDelegate functionToCB, object dataToSend)
        {
            FunctionToCB = functionToCB;
            DataToSend = dataToSend;
        }    
    }
	#endregion
	
    #region MonoBehaviours

    private void Awake()
    {
        // Accessible from anywhere
        gameObject.transform.parent = RoomManager.GetPermanentManagerFolder().transform;
        GameFlow.VoiceOverController = this;
        GameFlow.VOOffChanged += VOOffChanged;
        GameFlow.OnChangeLevel += OnChangeLevel; 
    }

    // Called when destroyed
    private void OnDestroy()
    {
        // Undoes every registration made in Awake so GameFlow keeps no reference to a destroyed
        // controller.
        StopCurrentVO();
        GameFlow.VoiceOverController = null;
        GameFlow.VOOffChanged -= VOOffChanged;
        GameFlow.OnChangeLevel -= OnChangeLevel; 
    }   
    
    private void VOOffChanged()
    {
        if (GameFlow.VOOff)
        {
            StopCurrentVO();
        }
    }

    private void OnChangeLevel()
    {
        StopCurrentVO();
    }

	#endregion
    
	#region public methods

    /// <summary>
    /// The callback is always invoked: with a null prefab name when voice-overs are off or the
    /// bundle is unknown, otherwise once the download finishes.
    /// </summary>
    public void DownloadVO(VOContext context, int VOId, AssetBundleDownloadManager.OnPrefabReadyToInstantiateDelegate voDownloadedCB, object data = null)
    {
        if (!GameFlow.VOOff)
        {         
            string bundleName = GetVOBundleName(context, VOId);
            AssetInfo targetInfo = null;
            
            // The key comes from GetVOBundleName, so context tuto with id 5 looks up "tuto_5".
            if (GameFlow.SceneData.LevelData.PrefabLibs.AssetObjects.TryGetValue(bundleName, out targetInfo))
            {
                // As we want to play voice overs at a specific moment (when closing a popup for example),
                // we force a popup if the user can't download the VO
                GameFlow.HUDWindow.WaitingForVO = true;
                GameFlow.HUDWindow.OpenLoadingTimer(true);
                GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(VODoneDownloading,
                    new DownloadDoneCBInfo(voDownloadedCB, data), bundleName, false);
            }
            else
            {
                Debug.LogWarning("DownloadVO : The bundle of the Voice Over with this name could not be found: " + bundleName);
            
                // Calls back right away so the caller's flow continues without the clip.
                voDownloadedCB(null, data);
            }
        }
        else
        {
            voDownloadedCB(null, data);
        }
    }

    /// <summary>
    /// Closes the loading popup opened in DownloadVO before handing the prefab name and the
    /// original data to the caller's callback.
    /// </summary>
    private void VODoneDownloading(string prefabName, object data)
    {
        GameFlow.HUDWindow.WaitingForVO = false;
        GameFlow.HUDWindow.OpenLoadingTimer(false);

        if (data != null)
        {
            // Data that is not a DownloadDoneCBInfo is ignored, and no callback runs.
            DownloadDoneCBInfo DataDL = data as DownloadDoneCBInfo;
            if (DataDL != null && DataDL.FunctionToCB != null)
            {
                DataDL.FunctionToCB(prefabName, DataDL.DataToSend);
            }
        }
    }
    
    // Play the VO with the specified bundle name, which must already be loaded by the asset bundle download manager; returns the clip length, or -1 if nothing was played
    public float PlayVO(string VOBundleName)
    {
        // Stays -1 on every path that plays nothing, including when voice-overs are off.
        float clipLength = -1f;

        if (!GameFlow.VOOff)
        {
            if (!string.IsNullOrEmpty(VOBundleName))
            { 
                GameObject VOBundleHandle = (GameObject)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(VOBundleName);
                if (VOBundleHandle != null)
                {
                    VoiceOver vo = VOBundleHandle.GetComponent<VoiceOver>();
                    if (vo != null && audio != null)
                    {
                        if (vo.VOAudioClip != null)
                        {
                            // Stops any clip already playing so only one voice-over is heard at a
                            // time.
                            StopCurrentVO();
                            
                            clipLength = vo.VOAudioClip.length;
                            audio.clip = vo.VOAudioClip;
                            // A pan level of 0 plays the clip as 2D sound, at the same volume
                            // wherever the listener is.
                            audio.panLevel = 0f;
                            audio.Play();
                        }
                    } 
                    else
                    {
                        Debug.LogWarning("PlayVO : The bundle of the Voice Over with this name is not a VoiceOver: " + VOBundleName);
                    }                   
                }
                else
                {
                    Debug.LogWarning("PlayVO : The bundle of the Voice Over with this name could not be found in the scene: " + VOBundleName);
                }
            }
			else
			{
				Debug.LogWarning("PlayVO : Cannot play a Bundle with a name that is null or empty");
			}
        }
        return clipLength;
    }

    private string GetVOBundleName(VOContext context, int id)
    {
        // The enum's name is used as text, so comp with id 12 becomes "comp_12".
        return string.Format("{0}_{1}", context, id);
    }

    public void StopCurrentVO()
    {
        if (audio != null)
        {
            audio.Stop();
        }
    }

    private void Update()
    {
        if (audio != null)
        {
            if (audio.isPlaying)
            {
                // Each frame the ratio moves by deltaTime / VolumeFadingTime; with the defaults it
                // falls from 1.0 to 0.3 in about 0.7 seconds, and the Max keeps it from going
                // below VolumeRatioWhenVOOn.
                if (GameFlow.VOVolumeAdjustment != VolumeRatioWhenVOOn)
                {
                    GameFlow.VOVolumeAdjustment = Mathf.Max(GameFlow.VOVolumeAdjustment - (Time.deltaTime / VolumeFadingTime), VolumeRatioWhenVOOn);
                }
            }
            else
            {
                // Rises back toward VolumeRatioWhenVOOff at the same rate, and the Min keeps it
                // from overshooting.
                if (GameFlow.VOVolumeAdjustment != VolumeRatioWhenVOOff)
                {
                    GameFlow.VOVolumeAdjustment = Mathf.Min(GameFlow.VOVolumeAdjustment + (Time.deltaTime / VolumeFadingTime), VolumeRatioWhenVOOff);
                }
            }
        }
        else
        {
            // With no AudioSource, the ratio is set straight to the off value with no fade.
            GameFlow.VOVolumeAdjustment = VolumeRatioWhenVOOff;
        }
    }
	#endregion
}
