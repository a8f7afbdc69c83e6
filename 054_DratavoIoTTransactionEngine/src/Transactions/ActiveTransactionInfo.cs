/*
 * Wraps either a plain transaction or a composite one. IsComposite tells which of the two
 * properties is set, and the other stays null.
 */
namespace Dratavo.IoT.TransactionEngine.Transactions
{
    internal class ActiveTransactionInfo
    {
        public bool IsComposite { get; }

        public Transaction? Transaction { get; }

        public CompositeTransactionBase? CompositeTransaction { get; }

        public ActiveTransactionInfo(Transaction transaction)
        {
            Transaction = transaction;
            IsComposite = false;
        }

        public ActiveTransactionInfo(CompositeTransactionBase compositeTransaction)
        {
            CompositeTransaction = compositeTransaction;
            IsComposite = true;
        }
    }
}
