/*
 * Shared behaviour for hazards: trigger entry runs the base interaction sound and effects. Trigger
 * exit calls ForcePreventMonkeyToMoveOnZ on any object carrying a MonkeyManager.
 * PlayMonkeyReactionAnimation switches the jetpack off and plays an optional monkey clip. Two
 * seconds later it restores the launch animation if the monkey is still launched. The spawner
 * calls ResetAnimation to return the parent animation to idle, and subclasses use
 * MoveToZeroPosition to park their parent off-screen.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class HazardCollider : CollidableFxInteractionObject
{
    public Animation ParentAnimationComponent;
    [SerializeField] private string _monkeyReactionAnimation = string.Empty;

    private static string IDLE_ANIMATION_CLIP_NAME = "Idle01";
    private static Vector3 ZAP_POSITION_OFF_SCREEN = new Vector3(-100f, 0, 0);

    public new void Start()
    {
        base.Start();
    }

    public void ResetAnimation()
    {
        if (ParentAnimationComponent != null)
        {
            ParentAnimationComponent.Play(IDLE_ANIMATION_CLIP_NAME);
        }
    }

    public void PlayMonkeyReactionAnimation()
    {
        // The jetpack is switched off at once, and the coroutine below does not turn it back on.
        MonkeyBlastManager.Instance.EnableJetpack(false);
        StartCoroutine(WaitForReactionAnimationToFinish());
    }

    private IEnumerator WaitForReactionAnimationToFinish()
    {
        if (!string.IsNullOrEmpty(_monkeyReactionAnimation))
        {
            MonkeyBlastManager.Instance.PlayMonkeyAnimation(_monkeyReactionAnimation);
        }

        yield return new WaitForSeconds(2);

        // The state is read again after the wait because it may have changed during the two
        // seconds; the cast is reached only when it is still StateMonkeyLaunched.
        if (MonkeyBlastManager.Instance.MonkeyStateMachine.GetCurrentState() != null &&
            MonkeyBlastManager.Instance.MonkeyStateMachine.GetCurrentState().GetType() == typeof(StateMonkeyLaunched))
        {
            var currentState = (StateMonkeyLaunched) MonkeyBlastManager.Instance.MonkeyStateMachine.GetCurrentState();
            currentState.PlayLaunchAnimation();
        }
    }

    public void OnTriggerEnter(Collider monkey)
    {
        OnInteract(monkey);
    }

    public void OnTriggerExit(Collider monkey)
    {
        var monkeyObject = monkey.gameObject;
        var monkeyManager = monkeyObject.GetComponent<MonkeyManager>();
        if (monkeyManager != null)
        {
            monkeyManager.ForcePreventMonkeyToMoveOnZ();
        }
    }

    protected void MoveToZeroPosition()
    {
        // The whole parent object is parked, so this needs a parent transform.
        var parentGameObject = gameObject.transform.parent.gameObject;
        parentGameObject.transform.position = ZAP_POSITION_OFF_SCREEN;
    }
}
