/*
 * Drives a finite state machine whose allowed moves are a fixed lookup table keyed by the pair of
 * current state and command. GetNext and TryGetNext only read CurrentState and take no lock.
 * MoveNext, TryMoveNext and SetData change the state or its attached data inside one shared lock.
 * An optional data payload travels with each move and stays until a later non-null payload or
 * SetData replaces it.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.Connect.Protocols.Stacks.Base;

/// <summary>
/// A simple thread-safe 2‑axis state machine. Transitions map a (state, command) pair to the next state.
/// </summary>
public class StateMachine<TState, TCommand, TData>
{
    private readonly object _locker = new();
    private readonly IReadOnlyDictionary<StateTransition<TState, TCommand>, TState> _transitions;
    public TState CurrentState { get; private set; }

    public TData? Data {
        get; private set;
    }
    public Utilities.PACommon.CustomLongRunningResponse? AlertTemplate { get; }

    public StateMachine(IReadOnlyDictionary<StateTransition<TState, TCommand>, TState> transitions,
        Utilities.PACommon.CustomLongRunningResponse? alertTemplate, TState initialState)
    {
        // Throws ArgumentNullException when either the table or the template is null.
        _transitions = transitions ?? throw new ArgumentNullException(nameof(transitions));
        AlertTemplate = alertTemplate ?? throw new ArgumentNullException(nameof(alertTemplate));
        CurrentState = initialState;
    }

    public TState GetNext(TCommand command)
    {
        // The record struct has value equality, so a freshly built key matches the dictionary
        // entry with the same state and command.
        var key = new StateTransition<TState, TCommand>(CurrentState, command);
        return _transitions.TryGetValue(key, out var nextState)
            ? nextState
            : throw new InvalidOperationException($"Invalid transition: {CurrentState} --({command})--> ?");
    }

    public bool TryGetNext(TCommand command, out TState nextState)
    {
        var key = new StateTransition<TState, TCommand>(CurrentState, command);
        return _transitions.TryGetValue(key, out nextState);
    }

    public TState MoveNext(TCommand command, TData? data = default)
    {
        lock (_locker)
        {
            CurrentState = GetNext(command);
            // A null reference payload keeps the previous Data instead of clearing it.
            if (data != null)
                Data = data;
            
            return CurrentState;
        }
    }

    // Optional boolean-based helper
    public bool TryMoveNext(TCommand command, TData? data, out TState next)
    {
        lock (_locker)
        {
            var key = new StateTransition<TState, TCommand>(CurrentState, command);
            // When no transition exists, CurrentState and Data stay unchanged and next holds the
            // default of TState.
            if (_transitions.TryGetValue(key, out next))
            {
                CurrentState = next;
                if (data != null)
                    Data = data;
                return true;
            } 
            return false;
        }
    }

    public bool SetData(TData data)
    {
        lock (_locker)
        {
            Data = data;
            return true;
        }
    }
}

public readonly record struct StateTransition<TState, TCommand>(TState State, TCommand Command);
