/*
 * Holds two textures, assigned in the inspector, for a living pet and a dead one.
 */
using UnityEngine;

public class UIPetBattleHealthBarDisplay : MonoBehaviour
{
	public Texture2D PetAliveTexture;
	public Texture2D PetDeadTexture;
}
