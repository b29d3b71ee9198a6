/*
 * Cannon state entered on firing; its In override has an empty body.
 */
using UnityEngine;

public class CannonStateShoot : State
{
    public override void In()
    {

    }
}
