namespace Dratavo.IoT.Protocols.Stacks.Base;

/// <summary>
/// Represents a single transition of a <see cref="StateMachine{TState,TCommand,TData}"/> transition.
/// </summary>
/// <param name="State">A state.</param>
/// <param name="Command">A command.</param>
/// <typeparam name="TState">Type of the state machine state. Typically enumeration type but can be a numeric type as well.</typeparam>
/// <typeparam name="TCommand">Type of the state machine commands. Typically enumeration type but can be a numeric type as well.</typeparam>
public readonly record struct StateTransition<TState, TCommand>(TState State, TCommand Command);
