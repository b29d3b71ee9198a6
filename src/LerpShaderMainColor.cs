/*
 * Blends the main color of selected materials, and optionally the scene fog color, between two
 * colors according to the scene camera's x position. Awake collects, once, the materials under
 * ChildrenToInterpolateColor whose shader name contains ShaderName. Update computes a 0 to 1
 * factor from where the camera sits between XBeginFade and XEndFade and writes the blended color
 * to each collected material's _Color.
 */
using System.Collections.Generic;

using UnityEngine;

public class LerpShaderMainColor : MonoBehaviour
{
    public bool AlsoLerpFog;

    public Color FogColor0;
    public Color FogColor1;

    public Color Maincolor0;
    public Color Maincolor1;
    private float _lerpFactor;
    public string ShaderName = "Nature/Vegetation Two Pass unlit";
    public float XBeginFade;
    public float XEndFade;
    public List<GameObject> ChildrenToInterpolateColor;

    private List<Material> _materials;

    private void Awake()
    {
        // The list is built only here, so renderers or children added later are not affected.
        _materials = GetListOfMaterialsWithName(ShaderName);
    }

    // Update is called once per frame
    void Update()
    {
        if (GameFlow.SceneCamera != null)
        {
            var camPosition = GameFlow.SceneCamera.transform.position.x;

            var intervalLength = XEndFade - XBeginFade;
            // With XBeginFade 10 and XEndFade 30, camera x 20 gives 0.5, and x 5 gives -0.25,
            // which is clamped to 0 below.
            var lerpFactor = (camPosition - XBeginFade)/intervalLength;

            if (lerpFactor < 0) lerpFactor = 0;
            else if (lerpFactor > 1) lerpFactor = 1;

            _lerpFactor = lerpFactor;

            var c = GetInterpolatedColor(_lerpFactor, Maincolor0, Maincolor1);
            // Alpha is forced opaque; the fog color keeps its blended alpha.
            c.a = 1;

            foreach(var material1 in _materials)
            {
                material1.SetColor("_Color", c);
            }

            if (AlsoLerpFog)
            {
                var c2 = GetInterpolatedColor(_lerpFactor, FogColor0, FogColor1);
                RenderSettings.fogColor = c2;
            }
        }
    }

    private Color GetInterpolatedColor(float factor, Color color0, Color color1)
    {
        Color c = color0*(1 - factor) + color1*factor;

        return c;
    }

    private List<Material> GetListOfMaterialsWithName(string shaderName)
    {
        var returnedMaterials = new List<Material>();
        foreach (var child in ChildrenToInterpolateColor)
        {
            var meshFilters = child.GetComponents<MeshFilter>();
            foreach (var meshFilter in meshFilters)
            {
                if ((meshFilter != null) && (meshFilter.renderer != null) && (meshFilter.renderer.materials != null))
                {
                    foreach (var material in meshFilter.renderer.materials)
                    {
                        // Matches by substring, so any shader whose name contains ShaderName
                        // qualifies.
                        if (material.shader != null && material.shader.name.Contains(ShaderName))
                        {
                            returnedMaterials.Add(material);
                        }
                    }
                }
            }
        }

        return returnedMaterials;
    }
}
