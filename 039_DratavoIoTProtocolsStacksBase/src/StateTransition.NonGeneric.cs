/*
 * This type keys the transition table; record equality compares both private fields, so equal
 * state and command pairs find the same entry.
 */
namespace Dratavo.IoT.Protocols.Stacks.Base
{
    public record StateTransition
    {
        private readonly State _currentState;
        private readonly Command _command;

        public StateTransition(State currentState, Command command)
        {
            _currentState = currentState;
            _command = command;
        }
    }
}
