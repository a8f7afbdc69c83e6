/*
 * Wraps either a plain transaction or a composite one so both kinds fit in one dictionary; each
 * constructor sets exactly one of the two, leaves the other null, and sets IsComposite to say
 * which one is set.
 */
namespace Dratavo.Connect.TransactionEngine.Transactions;

/// <summary>
/// Active transaction info - used in TransactionHandler's dictionary
/// </summary>
internal class ActiveTransactionInfo
{
    public bool IsComposite { get; }
    public Transaction Transaction { get; }
    public CompositeTransactionBase CompositeTransaction { get; }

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
