/*
 * Caches the sibling CompanionTriggerController in Start and, on each internalUpdate, copies four
 * of its settings into debugInfo under readable labels.
 */
using UnityEngine;

public class CompanionTriggerDebugExtension : GameObjectDebugInfo.Extension
{
    CompanionTriggerController controller;
    public void Start()
    {
        base.Start();
        this.controller = this.gameObject.GetComponent<CompanionTriggerController>();
    }

    protected override void internalUpdate()
    {
        // Each value is cast to object, so SetField receives it boxed whatever its own type.
        debugInfo.SetField("Camera Shot Id", (object)controller.CameraShotId);
        debugInfo.SetField("Interaction Key", (object)controller.InteractionKey);
        debugInfo.SetField("Block Hud on dialog", (object)controller.BlockHudOnDialogPopup);
        debugInfo.SetField("Delay before Display", (object)controller.DelayBeforeDisplay);
    }
}
