/*
 * Base for tutorial steps with a Validated flag; Start calls OnEnable again, so subclass enable
 * logic runs twice.
 */
using UnityEngine;

public abstract class UIBaseTurorialValidation : MonoBehaviour
{

    [System.NonSerialized]
    public bool Validated = false;

    protected virtual void Start()
    {
        OnEnable();
    }

    protected virtual void Update()
    {
    }

    protected virtual void OnEnable()
    {
    }

    protected virtual void OnDisable()
    {
    }
}
