using UnityEngine;

/// <summary>
/// It's a tool to play a sound on the collision. The list of sounds is in the
/// SoundController.cs
/// </summary>
[AddComponentMenu("Audio/TriggerTool")]
[RequireComponent(typeof(BoxCollider))]
public class SoundTriggerTool : MonoBehaviour
{
    public string SoundPrefabName;

    private SoundController _soundController;

    private void Start()
    {
        var box = GetComponent<BoxCollider>();
        // The trigger flag is set from code, so the collider never blocks movement even if the
        // prefab leaves it unset.
        box.isTrigger = true;
        _soundController = GetComponent<SoundController>();
    }

    /// <summary>
    /// on the collision we play a sound defined in the soundController script
    /// </summary>
    /// <param name="hit"></param>
    private void OnTriggerEnter(Collider hit)
    {
        if (_soundController != null)
        {
            // Plays on every entry by any collider, at this object's position, and goes silent if
            // there is no SoundController on the same object.
            _soundController.PlaySound(SoundPrefabName, transform, -1, true, 1);
        }
    }
}
