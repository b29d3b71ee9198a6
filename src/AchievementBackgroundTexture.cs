/*
 * Pairs normal and expanded background textures, one entry per completion status.
 */
using System;
using UnityEngine;

[Serializable]
public class AchievementBackgroundTexture
{
	public Texture2D ExpandedTexture;
	public Texture2D NormalTexture;
}
