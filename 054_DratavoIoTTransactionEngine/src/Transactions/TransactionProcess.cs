/*
 * Tracks one transaction's position in the TransactionFSM table. It starts at Init and moves only
 * through MoveNext, which locks the instance so concurrent commands update the state one at a
 * time.
 */
namespace Dratavo.IoT.TransactionEngine.Transactions
{
    using Dratavo.IoT.TransactionEngine.Exceptions;

    internal sealed class TransactionProcess
    {
        internal TransactionProcess() => this.CurrentState = TransactionFSM.State.Init;

        public TransactionFSM.State CurrentState { get; private set; }

        internal TransactionFSM.State MoveNext(TransactionFSM.Command command)
        {
            lock (this)
            {
                this.CurrentState = this.GetNext(command);
            }

            return this.CurrentState;
        }

        private TransactionFSM.State GetNext(TransactionFSM.Command command)
        {
            var transition = new TransactionFSM.StateTransition(this.CurrentState, command);

            if (!TransactionFSM.Transitions.TryGetValue(
                                                        transition,
                                                        out TransactionFSM.State tempTransactionState))
            {
                // The state is assigned only after this lookup succeeds, so an invalid command
                // leaves it unchanged. For example, calling MoveNext(Start) twice moves Init to
                // NewBlock, then throws with the state still NewBlock.
                throw new InvalidTransitionException(
                                                     "Invalid transition: " + this.CurrentState + " -> " + command);
            }

            return tempTransactionState;
        }
    }
}
