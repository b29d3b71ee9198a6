/*
 * Serializable color entry: a texture, an RGB color and a name that starts empty rather than null.
 */
using UnityEngine;

[System.Serializable]
public class MonkeyColor
{
	public Texture2D TextureColor;
	public Color RGBColor;
	public string NameColor = string.Empty;	
}
