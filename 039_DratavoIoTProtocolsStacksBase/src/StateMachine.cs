using Dratavo.IoT.Protocols.Utilities.PACommon;

namespace Dratavo.IoT.Protocols.Stacks.Base;

/// <summary>
/// Generic state machine implementation.
/// </summary>
/// <typeparam name="TState">Type of the top-level state, e.g. general state.</typeparam>
/// <typeparam name="TCommand">Commands command (trigger) type for state transition.</typeparam>
/// <typeparam name="TData">Type of the state machine execution context.</typeparam>
/// <remarks>
/// TState is used to represent the level of computation step, e.g. General state, like FW update, Cert import, etc.
/// Inside each of these states, there is a sub-statemachine working on sub-states belonging to the general one.
/// Example: FirmwareUpdate(Get FW from URL)->(Apply FW with specific RESP)->WaitFirmwareEvent.
/// This could alternatively be used to represent method-level e.g. FwUpdateSm->(GetFW,ApplyFW,WaitForEvent)->Exit.
/// </remarks>
public class StateMachine<TState, TCommand, TData>
{
    /// <summary>
    /// Guards CurrentState and Data so a transition and its data are updated together when callers
    /// run on several threads.
    /// </summary>
    private readonly object _locker = new();

    private readonly IReadOnlyDictionary<StateTransition<TState, TCommand>, TState> _transitions;

    /// <summary>
    /// A current state influenced by <see cref="MoveNext"/>.
    /// </summary>
    public TState CurrentState { get; private set; }

    /// <summary>
    /// Arbitrary type of data available for the specific state machine instance.
    /// </summary>
    /// <example>
    /// For a command PA, this could be <see cref="CustomOperationStatusMessages"/> type.
    /// </example>
    /// <remarks>
    ///  A standard method for data updates is lacking, so <see cref="SetData"/> is public
    /// and can be arbitrarily used to apply a custom functional updates.
    /// </remarks>
    public TData? Data { get; private set; }

    public CustomLongRunningResponse AlertTemplate { get; }

    #region Constructors

    public StateMachine(
        IReadOnlyDictionary<StateTransition<TState, TCommand>, TState> transitions,
        CustomLongRunningResponse alertTemplate,
        TState initialState
        )
    {
        // Null tables or templates are rejected here so that later lookups never have to check for
        // null.
        _transitions = transitions ?? throw new ArgumentNullException(nameof(transitions));
        AlertTemplate = alertTemplate ?? throw new ArgumentNullException(nameof(alertTemplate));
        CurrentState = initialState;
    }

    #endregion

    /// <summary>
    /// Determine a next state based on configured transitions and provided command.
    /// </summary>
    /// <exception cref="InvalidOperationException">Thrown when a specified state-command transition is not found.</exception>
    public TState GetNext(TCommand command)
    {
        // Reads CurrentState without the lock, so under concurrent moves the result can be based
        // on a state that changes right after.
        var transition = new StateTransition<TState, TCommand>(CurrentState, command);
        if (!_transitions.TryGetValue(transition, out var next))
        {
            throw new InvalidOperationException($"Invalid transition: {CurrentState} --({command})--> ?");
        }

        return next;
    }

    /// <summary>
    /// Try to determine a next state based on configured transitions and provided command.
    /// </summary>
    /// <returns>True of false depending whether a next state is found.</returns>
    public bool TryGetNext(TCommand command, out TState nextState)
    {
        return _transitions.TryGetValue(new(CurrentState, command), out nextState);
    }

    /// <summary>
    /// Apply a command to determine a next state and change the internal
    /// current state setting to it.
    /// </summary>
    /// <exception cref="InvalidOperationException">Thrown when a specified state-command transition is not found.</exception>
    public TState MoveNext(TCommand command, TData? data = default)
    {
        lock (_locker)
        {
            CurrentState = GetNext(command);
            // A null argument keeps the previous Data, so passing no data never clears it; SetData
            // is the way to overwrite it.
            if (data is not null)
            {
                Data = data;
            }

            return CurrentState;
        }
    }

    /// <summary>
    /// Try to determine a next state based on provided command and
    /// upon success set it as the current state.
    /// </summary>
    /// <param name="command">An input stimulus.</param>
    /// <param name="data">Optional state machine execution context.</param>
    /// <param name="next">New state resulting from processed state transition. The value is updated after success.</param>
    public bool TryMoveNext(TCommand command, TData? data, out TState next)
    {
        lock (_locker)
        {
            // On failure next holds the default value and the state is unchanged; no exception is
            // thrown, unlike MoveNext.
            if (_transitions.TryGetValue(new(CurrentState, command), out next))
            {
                CurrentState = next;
                if (data is not null)
                {
                    Data = data;
                }

                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Sets data.
    /// </summary>
    /// <param name="data">Data which need to be updated.</param>
    public bool SetData(TData data) // Cannot use nullable class constraint under CS8627, nor can i `where TData: notnull` - not C#8 type
    {
        lock (_locker)
        {
            Data = data;
            return true;
        }
    }
}
