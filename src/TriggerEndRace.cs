/*
 * Acts as the finish line of a race. It finds the TriggerRace object named by RaceID, registers
 * itself with it, and tells that race it is finished when the local player enters its collider.
 */
using UnityEngine;

[AddComponentMenu("GameObjects/Trigger/TriggerEndRace")]
public class TriggerEndRace : DataComponentAccessor
{
    [MQ]
    public string RaceID;

    // internal data
    private TriggerHandler _triggerHandler;
    private TriggerRace _triggerRace;

    #region MonoBehavior methods
    public void Start()
    {
        _triggerHandler = new TriggerHandler(TriggerEnterCB, null, null);
    }
    public void Update()
    {
        // The lookup is retried every frame until a TriggerRace is found, and RegisterEnd is then
        // called once.
        if (_triggerRace == null)
        {
            GameObject raceTrigger = GameFlow.GetSceneObject(RaceID);
            if (raceTrigger != null)
            {
                _triggerRace = raceTrigger.GetComponent<TriggerRace>();
                if (_triggerRace != null)
                {
                    _triggerRace.RegisterEnd(this);
                }
            }
        }
    }
    private void OnTriggerEnter(Collider hit)
    {
        if (enabled)
            _triggerHandler.OnTriggerEnter(hit);
    }

    private void OnTriggerStay(Collider hit)
    {
        if (enabled)
            _triggerHandler.OnTriggerStay(hit);
    }

    private void OnTriggerExit(Collider hit)
    {
        if (enabled)
            _triggerHandler.OnTriggerExit(hit);
    }
    #endregion

    protected void TriggerEnterCB(Collider hit)
    {
        // Only the object with GameFlow.Player's instance ID counts; any enter before the race is
        // found is ignored.
        if (_triggerRace != null && hit.gameObject.GetInstanceID() == GameFlow.Player.GetInstanceID() )
            _triggerRace.FinishedRace();
    }
}
