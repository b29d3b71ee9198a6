/*
 * Declares two three-member enums: the phases of an interaction (In, Execute, Out) and a state
 * machine's activity.
 */
namespace GlobalInteractionEvents {
    public enum CurrentGlobalInteractionStateStatus {
        In,
        Execute,
        Out
    }

    public enum GlobalInteractionStateMachineState {
        InActive,
        Active,
        Done
    }
}
