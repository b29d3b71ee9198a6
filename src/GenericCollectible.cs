using UnityEngine;

/// <summary>
/// Pemet les gameObjects de type items collectable( grains de sels, armes, etc...)
/// </summary>
[AddComponentMenu("GameObjects/Items/GenericController")]
public class GenericCollectible : CollectibleController
{
}
