/*
 * An empty component that only adds a menu entry.
 */
using UnityEngine;

[AddComponentMenu("GameObjects/ShimmyLines/ShimmyLineController")]
public class ShimmyLineController : MonoBehaviour {
}
