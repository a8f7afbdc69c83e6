/*
 * Keeps a current state and steps it by looking up the pair of current state and command in a
 * caller-supplied transition table. GetNext only reads the table, while MoveNext applies the
 * result under a lock and stores the data passed with that step. The alert template is held
 * unchanged for callers to read.
 */
using System;
using System.Collections.Generic;

using Dratavo.IoT.Protocols.Utilities.PACommon;

namespace Dratavo.IoT.Protocols.Stacks.Base
{
    public class StateMachine<T> where T : class
    {
        public State CurrentState { get; private set; }

        public T Data { get; private set; }

        public CustomLongRunningResponse AlertTemplate { get; }

        private readonly object _locker = new();
        private readonly IReadOnlyDictionary<StateTransition, State> _transitions;
        
        public StateMachine(
            IReadOnlyDictionary<StateTransition, State> transitions,
            CustomLongRunningResponse alertTemplate,
            State currentState = State.Ready)
        {
            _transitions = transitions ?? throw new Exception("Invalid transitions table");
            AlertTemplate = alertTemplate ?? throw new Exception("Invalid alert template");
            CurrentState = currentState;
        }

        public State GetNext(Command command)
        {
            var transition = new StateTransition(CurrentState, command);

            // A pair missing from the table throws rather than keeping the current state, e.g.
            // Ready with Skip fails unless the table has that entry.
            if (!_transitions.TryGetValue(transition, out var nextState))
            {
                throw new Exception($"Invalid transition: {CurrentState} --> {command}");
            }

            return nextState;
        }

        public State MoveNext(Command command, T data = null)
        {
            // Updating state and data inside one lock keeps them paired; if GetNext throws,
            // neither changes.
            lock (_locker)
            {
                CurrentState = GetNext(command);
                // Data is replaced on every move, so omitting data clears the earlier value to
                // null.
                Data = data;
            }

            return CurrentState;
        }
    }
}
