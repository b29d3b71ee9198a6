/*
 * Serializable record linking a server tribe type to its male and female textures and the box,
 * button and background that display it.
 */
using UnityEngine;

[System.Serializable]
public class TribeInfo
{
	public A2m.Server.TribeType tribe;
	public UIBaseComponent box;
	public Texture2D maleTexture;
	public Texture2D femaleTexture;
	public UIButton button;
	public UIBaseComponent background;
}
