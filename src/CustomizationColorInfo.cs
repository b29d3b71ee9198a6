/*
 * Serializable pairing of a texture with fur and hair colors.
 */
using UnityEngine;

[System.Serializable]
public class CustomizationColorInfo
{
	public Texture2D texture;
	public Color furColor;
	public Color hairColor;
}
