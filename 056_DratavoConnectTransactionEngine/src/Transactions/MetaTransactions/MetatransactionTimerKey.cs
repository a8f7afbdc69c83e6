/*
 * Value key pairing a request id with an alert block index for timeout timers.
 */
namespace Dratavo.Connect.TransactionEngine.Transactions.MetaTransactions
{
    public record struct MetatransactionTimerKey(uint RequestId, int AlertBlockIndex);
}
