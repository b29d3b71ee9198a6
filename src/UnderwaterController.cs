/*
 * Plays this object's AudioSource while the player's avatar is underwater and stops it on
 * surfacing. The clip arrives through the prefab download callback. The avatar physics reference
 * is taken from the PlayerInstantiated event. Mute follows the global SFX-off setting. Update does
 * nothing to playback until both the clip and the player are present.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class UnderwaterController : MonoBehaviour, IPrefabDownloader
{
    private AvatarPhysic _avatarPhys;

    private bool _underwater = false;
    private float _defaultVolume = 1.0f;
    // need to redefine the interface implementation - even if it doesn't add any functionality as its the script of the prefab 
    // (notify me when te prefab is loaded)
    void IPrefabDownloader.OnPrefabReadyToInstanciate(string assetName)
    {
        // The clip is only taken when the downloaded asset's name matches this object's name, so
        // other downloads are ignored.
        if (assetName == audio.name)
        {
			audio.clip = (AudioClip)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(assetName);
        }
    }
    void IPrefabDownloader.OnPrefabsDownloadComplete() { }

    public void Awake()
    {
        audio.clip = null;
        audio.mute = GameFlow.SFXOff;
        // The inspector volume is stored as the base that Update scales each frame.
        _defaultVolume = audio.volume;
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
            AvatarController aController = GameFlow.Player.GetComponent<AvatarController>();
            if (aController != null)
            {
                _avatarPhys = aController.AvatarPhys;
            }
        }
        else
        {
            _avatarPhys = null;
        }
    }

    private void SFXOffChanged()
    {
        if (null != audio)
        {
            audio.mute = GameFlow.SFXOff;
        }
    }

    private bool IsUnderwater()
    {
        return FindPlayer() ? _avatarPhys.IsUnderwater : false;
    }

    public void Update()
    {
        if (FindPlayer() && audio.clip != null)
        {
            // The _underwater flag detects the transitions, so Play and Stop are called only on
            // entering and leaving water rather than every frame.
            if (IsUnderwater() && !_underwater)
            {
                _underwater = true;
                audio.Play();
            }
            else if (!IsUnderwater() && _underwater)
            {
                _underwater = false;
                audio.Stop();
            }
        }
        if (null != audio)
        {
            // The volume is reapplied every frame so changes to VOVolumeAdjustment take effect
            // immediately, even with no clip or player.
            audio.volume = _defaultVolume * GameFlow.VOVolumeAdjustment;
        }
    }

    private bool FindPlayer()
    {
        // Having a player here only means the avatar physics reference has been set.
        return !(_avatarPhys == null);
    }

    void OnApplicationQuit()
    {
        audio.Stop();
        Destroy(gameObject);
    }
}
