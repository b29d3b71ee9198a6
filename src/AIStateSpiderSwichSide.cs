/*
 * Places the spider at XLeft or XRight and sets its forced X direction, first from StartRight and
 * later from a server argument.
 */
using UnityEngine;
using System.Collections.Generic;
using A2m.Server;

public class AIStateSpiderSwichSide : AIState
{
    [MQ] public float XLeft;
    [MQ] public float XRight;
    [MQConstant] public float[] WaitTime;
    [MQ]
    public bool StartRight = true;
    public override void Start()
    {
        base.Start();
        _enemyController.ForceDirectionX = (StartRight) ? -1 : 1;
    }

    public override void SetOtherParams(List<string> args)
    {
        if (args.Count >= 1)
        {
            // An argument of 0 selects the left side at XLeft, facing +1; any other value selects
            // XRight, facing -1.
            bool bIsLeftSide = BundledXML.ParseInt(args[0]) == 0;

            gameObject.transform.position = new Vector3(bIsLeftSide ? XLeft : XRight, gameObject.transform.position.y, gameObject.transform.position.z);
            _enemyController.ForceDirectionX = (bIsLeftSide) ? 1 : -1;
        }
    }
}
