using UnityEngine;

/// <summary>
/// Empty component with no members; adding it gives a GameObject this component type and nothing
/// else.
/// </summary>
public class UISet : MonoBehaviour 
{
}
