/*
 * Knocks a grounded player back when they touch the leg's trigger while its TriggerReceiver is
 * inactive, at most once every two seconds.
 */
using UnityEngine;

[AddComponentMenu("GameObjects/WowMoment/SpiderLeg")]
public class SpiderLeg : MonoBehaviour 
{
    private TriggerReceiver _triggerReceiver;
    private bool _lockKnock = false;
    private float _lastKnock = 0;
    private const float DELAY_BETWEEN_KNOCKS = 2.0f;
    
    void Start()
    {
        _triggerReceiver = GetComponent<TriggerReceiver>();
    }
    void OnTriggerEnter(Collider hit)
    {
        PlayerController player = hit.GetComponent<PlayerController>();
        if (!_triggerReceiver.Active && player != null && player.AvatarPhys.IsOnGround && !_lockKnock)
        {
            player.GetComponent<StateKnockBack>().OnKnockBack(-1, true, 10.0f, 10.0f);
            player.GetSM().ChangeState(typeof(StateKnockBack));
            _lockKnock = true;
            _lastKnock = Time.time;
        }
    }

    void OnTriggerStay(Collider hit)
    {
        if (!_triggerReceiver.Active)
        {
            // Staying inside re-runs the enter check, so a player still touching the leg is
            // knocked again once the lock lifts.
            OnTriggerEnter(hit);
        }
    }

    public void Update()
    {
        if (_lockKnock)
        {
            // Example: a knock at time 10 keeps the lock until the first Update at or after time
            // 12.
            if ((Time.time - _lastKnock) >= DELAY_BETWEEN_KNOCKS)
            {
                _lockKnock = false;
            }
        }
    }
}
