/*
 * Attaches a theme sound name string to a game object.
 */
using UnityEngine;

public class LevelThemeSoundName : MonoBehaviour
{
	public string ThemeSoundName;
}
