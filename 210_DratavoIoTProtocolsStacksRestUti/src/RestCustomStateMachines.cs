/*
 * Supplies transition tables keyed by operation name, where each table maps a current state and a
 * command to the next state. The only entry, "PushFirmwareFile", walks a firmware update from None
 * through package push, update execution and update verification to Finished, advancing on each
 * Finish command, while Fail at any of those three steps goes straight to Finished.
 */
using System.Collections.Generic;
using Dratavo.IoT.Protocols.Stacks.Base;

namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities
{
    public static class RestCustomStateMachines
    {
        public const int MaxTransitions = 10;

        private static readonly Dictionary<StateTransition, State> FirmwareUpdateTransitions = new Dictionary<StateTransition, State>
        {
            // from state None
            [new StateTransition(State.None, Command.PushPackage)] = State.PackagePushState,

            // from state PackagePushState
            [new StateTransition(State.PackagePushState, Command.Finish)] = State.UpdateExecuteState,
            [new StateTransition(State.PackagePushState, Command.Fail)] = State.Finished,

            // from state UpdateExecuteState
            [new StateTransition(State.UpdateExecuteState, Command.Finish)] = State.UpdateVerifyState,
            [new StateTransition(State.UpdateExecuteState, Command.Fail)] = State.Finished,

            // from state UpdateVerifyState
            [new StateTransition(State.UpdateVerifyState, Command.Finish)] = State.Finished,
            [new StateTransition(State.UpdateVerifyState, Command.Fail)] = State.Finished,
        };

        public static readonly IReadOnlyDictionary<string, Dictionary<StateTransition, State>> Transitions = new Dictionary
            <string, Dictionary<StateTransition, State>>
        {
            ["PushFirmwareFile"] = FirmwareUpdateTransitions
        };
    }
}
