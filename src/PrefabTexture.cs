/*
 * Component holding one texture, listed under PrefabInfos/PrefabTexture in the add-component menu.
 */
using UnityEngine;

[AddComponentMenu("PrefabInfos/PrefabTexture")]
public class PrefabTexture : MonoBehaviour
{
  public Texture2D Texture;
}
