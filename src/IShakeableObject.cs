/*
 * Gives get and set access to an object's Vector2 position.
 */
using UnityEngine;

public interface IShakeableObject
{
    void ISetPosition(Vector2 position);
    Vector2 IGetPosition();
}
