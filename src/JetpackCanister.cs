/*
 * A jetpack fuel pickup. Trigger entry runs the base interaction effects and adds
 * _additionalTimeInCanister to the toucher's fuel, capped at JetPackActiveTime. It then plays the
 * canister animation and effects, starts the monkey reaction and reports a boost. After 0.2
 * seconds the parent is parked off-screen, where it stays until something moves it back.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class JetpackCanister : HazardCollider
{
    [SerializeField]
    private string _playOnCanister = "Idle01";

    [SerializeField]
    private float _additionalTimeInCanister = 5f;

    private void OnTriggerEnter(Collider monkey)
    {
        OnInteract(monkey);

        // The touching object must carry a MonkeyManager; its fuel fields are read directly.
        var monkeyManager = monkey.gameObject.GetComponent<MonkeyManager>();
        var additionalFuelTimeLeft = monkeyManager.FuelTimeLeft + _additionalTimeInCanister;

        // Example: 3 s left plus 5 s is 8 s; with JetPackActiveTime 6 the refuel total is 6, with
        // 10 it is 8.
        if (additionalFuelTimeLeft > monkeyManager.JetPackActiveTime)
        {
            monkeyManager.RefuelJetpack(monkeyManager.JetPackActiveTime);
        }
        else
        {
            monkeyManager.RefuelJetpack(additionalFuelTimeLeft);
        }


        if (ParentAnimationComponent != null)
        {
            ParentAnimationComponent.Play(_playOnCanister);
        }

        StartCoroutine(WaitAndMoveToZero());
        PlayInteractionAudio();
        PlayInteractionVfx();
        PlayMonkeyReactionAnimation();

        // report a boost to the blast metrics
        MonkeyBlastManager.Instance.ReportBoost();
    }

    private IEnumerator WaitAndMoveToZero()
    {
        yield return new WaitForSeconds(0.2f);
        MoveToZeroPosition();
    }
}
