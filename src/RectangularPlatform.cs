/*
 * Adds nothing to the platform base beyond its own component menu entry.
 */
using UnityEngine;

[AddComponentMenu("GameObjects/Platforms/RectangularPlatform")]
public class RectangularPlatform : PlatformController {
   
}
