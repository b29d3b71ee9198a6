/*
 * Adds no behaviour to the platform base; it only gives a separate component menu entry.
 */
using UnityEngine;

[AddComponentMenu("GameObjects/Platforms/MultiLinearPlatform")]
public class MultiLinearPlatform : PlatformController {

}
