/*
 * Attaches a theme name string to a game object.
 */
using UnityEngine;

public class LevelThemeName : MonoBehaviour
{
	public string ThemeName;
}
