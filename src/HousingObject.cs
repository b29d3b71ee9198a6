/*
 * Caches each child renderer's material array in Awake so SetTransparent can swap every material
 * for the housing editor's invisible material and later put the originals back. It also stores the
 * AnchorPoint the object is attached to, through plain get and set methods.
 */
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// NOTE: and END user can't create these...this is a slave object. it only spawns when the housing scene opens
/// </summary>
public class HousingObject : MonoBehaviour
{
	public HousingObjectDefines.HousingObjectCategory ObjectCategory;
	public bool IsPremium;
	public Texture2D Icon;
	public string PrefabName;

	private Renderer[] _objectRenderers;
	private AnchorPoint _anchor;
	/// <summary>
	/// Keyed by renderer, so restoring works only for renderers found when Awake ran.
	/// </summary>
	Dictionary<Renderer,Material[]> _originalMaterials = new Dictionary<Renderer,Material[]>();

	protected void Awake()
	{
		_objectRenderers = GetComponentsInChildren<Renderer>();
		foreach (Renderer renderer in _objectRenderers)
			_originalMaterials.Add(renderer, (Material[]) renderer.materials.Clone());
	}

	public AnchorPoint GetAnchor()
	{
		return _anchor;
	}

	public void SetAnchor(AnchorPoint anchor)
	{
		_anchor = anchor;
	}

	public void SetTransparent(bool enable)
	{
		foreach (Renderer renderer in _objectRenderers)
		{
			if (enable)
			{
				// A new array the size of the current one is filled entirely with the invisible
				// material, keeping the slot count unchanged.
				Material[] materials = new Material[renderer.materials.Length];
				for (int i = 0; i < renderer.materials.Length; i++)
					materials[i] = GameFlow.HousingEditor.InvisibleItemMaterial;
				renderer.materials = materials;
			}
			else
			{
				for (var i = 0; i < renderer.materials.Length; i++)
					renderer.materials = _originalMaterials[renderer];
			}
		}
	}

	private void Update()
	{

	}
}
