using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Furniture data for the housing editor, with a see-through mode that swaps every material for the
/// editor's invisible material.
/// </summary>
public class HouseObject : MonoBehaviour
{
    public enum HouseObjectCategory
    {
        None,
        Appliance,
        Bouncer,
        Deco,
        Electronic,
        Event,
        Furniture,
        Light,
        Nick,
        Paintable,
        Pet,
        Plant,
        Trophee,
    };

    public enum HouseObjectLocationType
    {
        All,
        Floor,
        Walkway,
        InteractiveZone,
        BackWall,
        SideWall,
        RightWall,
        Ground,
        Ceiling,
        LeftWall,
        Roof,
    };

    public HouseObjectCategory ObjectCategory;
    public HouseObjectLocationType LocationType;
    public HouseRoomTheme Theme;          // which theme is this object for, if any
    public bool IsThemeDefault;     // is this object a considered a default themed object
    public bool IsStackable;        // can this object be stacked on top of other objects
    public bool IsStackBase;        // does this object allow other objects to be stacked on top of it
    public float RotationIncrement; // controls the rotation step when rotating in edit mode
    public bool IsPremium;          // If true, allows purchasing this is considered 'exclusive' content
    public Texture2D Icon;  // icon to display in the HUD
    public string PrefabName;

    private Renderer[] _objectRenderers;
    private Dictionary<Renderer, Material[]> _originalMaterials = new Dictionary<Renderer, Material[]>();

    void Awake()
    {
        _objectRenderers = GetComponentsInChildren<Renderer>();

        foreach (Renderer renderer in _objectRenderers)
        {
            // Snapshot of each renderer's material instances, taken before any swap, so the
            // originals can be restored later.
            _originalMaterials.Add(renderer, (Material[])renderer.materials.Clone());
        }
    }

    public void SetTransparent(bool enable)
    {
        foreach (Renderer renderer in _objectRenderers)
        {
            if (enable)
            {
                // One invisible material per slot, keeping the renderer's material count
                // unchanged.
                Material[] invisibleMaterials = new Material[renderer.materials.Length];
                for (int i = 0; i < renderer.materials.Length; i++)
                {
                    invisibleMaterials[i] = GameFlow.HousingEditor.InvisibleItemMaterial;
                }
                renderer.materials = invisibleMaterials;
            }
            else
            {
                // Assigns the full original array on each pass; one assignment restores the
                // renderer.
                for (int i = 0; i < renderer.materials.Length; i++)
                {
                    renderer.materials = _originalMaterials[renderer];
                }
            }
        }
    }

    void Update()
    {
    }
}
