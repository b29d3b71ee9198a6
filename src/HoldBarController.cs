using UnityEngine;

/// <summary>
/// A HoldBarController allows an avatar to hold onto a bar.
/// </summary>
[AddComponentMenu("GameObjects/HoldBars/HoldBarController")]
public class HoldBarController : MonoBehaviour
{
    /// <summary>
    /// Only a flag is stored; whoever grabs or lets go of the bar must set and clear it through
    /// SetInUse.
    /// </summary>
    private bool _inUse;

    public void SetInUse(bool use)
    {
        _inUse = use;
    }

    public bool IsInUse()
    {
        return _inUse;
    }
}
