/*
 * Holds a hotkey index set in the inspector; Awake does nothing.
 */
using UnityEngine;

[AddComponentMenu("UI/HUD/Windows/Others/UIDragObject")]
public class UIDragObject : MonoBehaviour
{
    public int HotkeyIndex = 0;


    private void Awake()
    {
    }
}
