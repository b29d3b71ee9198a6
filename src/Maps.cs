/*
 * Holds two inspector-assigned texture arrays, one for maps and one for paths.
 */
using UnityEngine;

public class Maps : MonoBehaviour 
{
	public Texture2D[] MapTextures;
	public Texture2D[] PathTextures;
}
