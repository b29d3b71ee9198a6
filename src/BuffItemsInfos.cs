/*
 * Inspector-set buff data: an image plus effect and sound names.
 */
using UnityEngine;

[AddComponentMenu("GameObjects/Items/BuffItemsInfos")]
public class BuffItemsInfos : MonoBehaviour
{
    public Texture2D BuffImage;

    public string ActivationFX;
	public string ActiveFX;
	public string ActivateSFX;
}
