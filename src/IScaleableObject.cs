/*
 * Vector2 position and scale access for 2D objects, plus IRectangular exposing a Rect and a
 * position.
 */
using UnityEngine;

public interface IScaleableObject
{
    void ISetPosition(Vector2 position);
    void ISetScale(Vector2 scale);

    Vector2 IGetScale();
    Vector2 IGetPosition();
}




public interface IRectangular
{
    Rect Rectangle { get; set; }
    Vector2 Position { get; set; }
}
