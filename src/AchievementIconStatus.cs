/*
 * Holds two textures that callers swap between for active and inactive looks.
 */
using UnityEngine;

public class AchievementIconStatus : MonoBehaviour 
{
	public Texture2D IconActive;

	public Texture2D IconInActive;
}
