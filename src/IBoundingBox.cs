/*
 * Requires implementers to supply a Color through GetColor.
 */
using UnityEngine;

public interface IBoundingBox
{
    Color GetColor();
}
