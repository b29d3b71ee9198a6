/*
 * Toggles the trigger flag of the child box colliders, leaving this object's own collider alone.
 * Activation turns them into pass-through triggers and deactivation makes them solid again.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("GameObjects/Trigger/CageController")]
public class CageController : TriggerReceiver
{
    private BoxCollider _boxCollider;
    private List<BoxCollider> _boxColliders = new List<BoxCollider>();

    public override void Awake()
    {
        base.Awake();
        _boxCollider = GetComponent<BoxCollider>();

        // GetComponentsInChildren also returns the collider on this object itself. It is filtered
        // out by instance ID below, so activation and deactivation never change it.
        Component[] arr = GetComponentsInChildren<BoxCollider>();
        foreach (BoxCollider collider in arr)
        {
            if (collider.GetInstanceID() != _boxCollider.GetInstanceID())
            {
                _boxColliders.Add(collider);
            }
        }
    }

    protected override void ActivateObject()
    {
        base.ActivateObject();
        // Only the colliders collected in Awake are touched, so colliders added to children later
        // are not toggled.
        foreach (BoxCollider boxCollider in _boxColliders)
        {
            boxCollider.isTrigger = true;
        }
    }

    protected override void DeactivateObject()
    {
        base.DeactivateObject();
        foreach (BoxCollider boxCollider in _boxColliders)
        {
            boxCollider.isTrigger = false;
        }
    }
}
