/*
 * Registers the listed sound names with the sound bank at start. It then polls every frame until
 * each name resolves to a sound object, requesting pool instances for each sound it finds.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Audio/GenericSoundController")]
public class GenericSoundController : MonoBehaviour
{
    private bool _poolingSystemCompleted = false;
    public List<string> SoundName = new List<string>();

    void Start()
    {
        GameFlow.SoundBank.AddSound(SoundName, false);
    }

    void Update()
    {
        // The flag ends true only after a pass in which no name returned null; a miss stops the
        // pass and the check runs again next frame.
        if (!_poolingSystemCompleted && SoundName.Count > 0)
        {
            foreach (string sound in SoundName)
            {
                GameObject soundObject = GameFlow.SoundBank.GetSound(sound);
                if (soundObject == null)
                {
                    _poolingSystemCompleted = false;
                    break;
                }
                else
                {
                    _poolingSystemCompleted = true;
                    SoundScript soundScript = soundObject.gameObject.GetComponent<SoundScript>();
                    // A PoolMaxInstance of 0 is written back as 1 on the sound's SoundScript
                    // before instances are requested.
                    soundScript.PoolMaxInstance = soundScript.PoolMaxInstance == 0 ? 1 : soundScript.PoolMaxInstance;
                    GameFlow.PoolManager.RequestInstance(soundObject, gameObject, soundScript.PoolMaxInstance);
                }
            }
        }
    }
}
