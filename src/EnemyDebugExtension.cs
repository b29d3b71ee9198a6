/*
 * Caches the sibling EnemyController in Start and reports its scaling and effect types to
 * debugInfo on each internalUpdate.
 */
using System;
using UnityEngine;

public class EnemyDebugExtension : GameObjectDebugInfo.Extension 
{
    EnemyController controller;
    public void Start()
    {
        base.Start();
        this.controller = this.gameObject.GetComponent<EnemyController>();
    }

    protected override void internalUpdate()
    {
        debugInfo.SetField("Enemy Scaling Type", (object)controller.EnemyScalingType);
        debugInfo.SetField("Enemy Effect Type", (object)controller.EnemyEffectType);
    }
}
