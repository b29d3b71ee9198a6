/*
 * Declares a phase state that adds nothing to AIState.
 */
using UnityEngine;

public class AIStateTrollPhase1 : AIState
{
}
