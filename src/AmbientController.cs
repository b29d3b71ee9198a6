/*
 * Plays this AudioSource's ambient clip while the player's avatar is above water. The clip arrives
 * through the download callback, and GameFlow events supply the avatar physics and the SFX mute
 * state. Update waits for the avatar physics, the player controller and a clip. It then starts
 * playback once, stops on entering water, restarts on leaving it, and rescales the volume each
 * frame while playing.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AmbientController : MonoBehaviour, IPrefabDownloader
{
	private AvatarPhysic _avatarPhys;
    private bool _soundStarted;
    private float _defaultVolume;
    private bool _playing;
    private bool _underwater;

    #region STD_UNITY_FUNCTIONS

    #region IPrefabDownloader
    void IPrefabDownloader.OnPrefabReadyToInstanciate(string assetName)
    {
        // Only the downloaded asset whose name matches this AudioSource's name becomes the clip;
        // other downloads are ignored.
        if (assetName == audio.name)
        {
            audio.clip = (AudioClip) GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(assetName);
        }
    }

    void IPrefabDownloader.OnPrefabsDownloadComplete()
    {
        
    }
    #endregion

    public void Awake()
    {
		audio.clip = null;
		audio.mute = GameFlow.SFXOff;
		// These handlers are removed again in OnDestroy so they don't stay attached after this
		// component is gone.
		GameFlow.PlayerInstantiated += PlayerInstantiated;
        GameFlow.SFXOffChanged += SFXOffChanged;
    }

    private void OnDestroy()
    {
        GameFlow.PlayerInstantiated -= PlayerInstantiated;
        GameFlow.SFXOffChanged -= SFXOffChanged;
    }

    private void PlayerInstantiated(bool isIntantiated)
    {
        if (isIntantiated)
        {
            AvatarController avatarCtrl = GameFlow.Player.GetComponent<AvatarController>();

            if (avatarCtrl != null)
            {
                // If the player has no AvatarController, _avatarPhys keeps its previous value.
                _avatarPhys = avatarCtrl.AvatarPhys;
            }
        }
        else
        {
            _avatarPhys = null;
        }
    }

    private void SFXOffChanged()
    {
        if (audio != null)
        {
            audio.mute = GameFlow.SFXOff;
        }
    }

	public void Start(){
	}

    private bool IsUnderwater()
    {
        return _avatarPhys != null ? _avatarPhys.IsUnderwater : false;
    }

    private void UpdateVolume()
    {
        // Starting at 0 means an empty map, or one with only non-positive scales, leaves full
        // volume. Example: _defaultVolume 0.8, largest scale 0.25 and VOVolumeAdjustment 1 give
        // 0.8 × 0.75 × 1 = 0.6.
        float maxVolumeScale = 0.0f;
        foreach (float localAmbientScale in GameFlow.PlayerController.LocalAmbientCloseScales.Values)
        {
            if (localAmbientScale > maxVolumeScale)
            {
                maxVolumeScale = localAmbientScale;
            }
        }

        audio.volume = _defaultVolume * (1.0f - maxVolumeScale) * GameFlow.VOVolumeAdjustment;
    }

    public void Update()
    {
        if (FindPlayer())
        {
            if (audio.clip != null)
            {
                if (!_soundStarted)
                {
                    _soundStarted = true;
                    // Whatever volume the AudioSource has before the first play becomes the base
                    // that UpdateVolume scales.
                    _defaultVolume = audio.volume;
                    UpdateVolume();
                    audio.Play();
                    _playing = true;
                }
                if (IsUnderwater() && !_underwater)
                {
                    _underwater = true;

                    audio.Stop();
                    // The base volume is restored before leaving the water state. Leaving the
                    // water reads audio.volume again as the base, so this keeps the base from
                    // shrinking with each dive.
                    audio.volume = _defaultVolume;
                    _playing = false;
                }
                else if (!IsUnderwater() && _underwater)
                {
                    _underwater = false;
                    _defaultVolume = audio.volume;
                    UpdateVolume();
                    audio.Play();
                    _playing = true;
                }
                if (_playing)
                {
                    UpdateVolume();
                }
            }
        }
    }

    private bool FindPlayer()
    {
        return _avatarPhys != null && GameFlow.PlayerController != null;
    }

    private void OnApplicationQuit()
    {
        audio.Stop();
        Destroy(gameObject);
    }

    #endregion
}
