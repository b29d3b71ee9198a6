/*
 * Records the original colors of this object's child materials and darkens them toward black on
 * request. At Start it registers itself as the follow camera's PlaneController and skips
 * blacklisted transforms and materials without _Color.
 */
using System.Collections.Generic;

using UnityEngine;

public class PlaneController : MonoBehaviour
{
    public List<Transform> BlacklistedFadeObjects;
    private Dictionary<Material, Color> _materialColorValues = new Dictionary<Material, Color>();

    // Use this for initialization
    public virtual void Start()
    {
        GameFlow.CameraManager.GetFollowCam().PlaneController = this;

        MeshRenderer[] children = gameObject.GetComponentsInChildren<MeshRenderer>();

        foreach (MeshRenderer child in children)
        {
            if (child.material.HasProperty("_Color") && !BlacklistedFadeObjects.Contains(child.transform))
            {
                _materialColorValues.Add(child.material, child.material.color);
            }
        }
    }

    public void Fade(float ratio)
    {
        ratio = Mathf.Clamp(ratio, 0f, 1f);

        foreach (KeyValuePair<Material, Color> entry in _materialColorValues)
        {
            // Ratio 0 gives black, 1 restores the color recorded at Start, and 0.5 halves each
            // color channel.
            entry.Key.color = Color.Lerp(Color.black, entry.Value, ratio);
        }
    }
}
