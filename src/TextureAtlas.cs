/*
 * Holds an atlas texture and its named zones, each with a rectangle and a material, and looks up a
 * zone's material by name.
 */
using UnityEngine;
using System.Collections.Generic;

public class TextureAtlas : MonoBehaviour
{
	public Shader Shader;
	public Texture2D Texture;
	public Material Material;
	public List<TextureInAtlas> TextureZones;
	
	/// <summary>
	/// Returns the material of the first zone whose name matches exactly, or null if none does.
	/// </summary>
	public Material GetMaterialForZone(string name)
	{
		foreach (TextureInAtlas tai in TextureZones) 
		{
			if (tai.Name==name)
				return tai.Material;  
		}
		return null;  
	}
	
	[System.Serializable]
	public class TextureInAtlas
	{
		public string Name;
		public Rect Rect;
		public Material Material;
		
		public TextureInAtlas(string name, Rect rect, Material material)
		{
			Name = name;
			Rect = rect;
			Material = material;
		}
	}
}
