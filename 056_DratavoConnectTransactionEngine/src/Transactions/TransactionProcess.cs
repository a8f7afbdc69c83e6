using Dratavo.Connect.TransactionEngine.Exceptions;

namespace Dratavo.Connect.TransactionEngine.Transactions
{
    /// <summary>
    /// FSM engine concrete class for transaction states
    /// </summary>
    internal sealed class TransactionProcess
    {
        internal TransactionProcess()
        {
            CurrentState = TransactionFSM.State.Init;
        }

        #region Local Properties

        public TransactionFSM.State CurrentState { get; private set; }

        #endregion

        #region Private Functions

        /// <summary>
        /// Moves the FSM to the state that the given command leads to from the current state.
        /// Throws an InvalidTransitionException when no such transition is defined.
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        internal TransactionFSM.State MoveNext(TransactionFSM.Command command)
        {
            CurrentState = GetNext(command);
            return CurrentState;
        }
        private TransactionFSM.State GetNext(TransactionFSM.Command command)
        {
            var transition = new TransactionFSM.StateTransition(CurrentState, command);
            TransactionFSM.State nextState;
            if (!TransactionFSM.Transitions.TryGetValue(transition, out nextState))
            {
                throw new InvalidTransitionException("Invalid transition: " + CurrentState + " -> " + command);
            }

            return nextState;
        }
        #endregion

    }
}
