/*
 * Records the starting colour of each fadeable material under this object so those colours can
 * later be darkened toward black and brought back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;


public class MinigamePlaneController : MonoBehaviour
{
    public List<Transform> BlacklistedFadeObjects;

    private Dictionary<Material, Color> _materialColorValues = new Dictionary<Material, Color>();


    public virtual void Start()
    {
        var allMeshChildren = gameObject.GetComponentsInChildren<MeshRenderer>();

        foreach (var mesh in allMeshChildren)
        {
            // BlacklistedFadeObjects must be assigned, and only renderers on a listed transform
            // itself are skipped, not its children.
            if (mesh.material.HasProperty("_Color") && !BlacklistedFadeObjects.Contains(mesh.transform))
            {
                _materialColorValues.Add(mesh.material, mesh.material.color);
            }
        }
    }

    public void Fade(float ratio)
    {
        // A ratio of 0 gives black, 1 the recorded colour and 0.5 a colour halfway between.
        ratio = Mathf.Clamp(ratio, 0f, 1f);

        foreach (var item in _materialColorValues)
        {
            item.Key.color = Color.Lerp(Color.black, item.Value, ratio);
        }
    }
}
