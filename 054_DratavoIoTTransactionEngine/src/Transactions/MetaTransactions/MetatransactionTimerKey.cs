/*
 * Value-equality key: one timer per request id and alert block index.
 */
namespace Dratavo.IoT.TransactionEngine.Transactions.MetaTransactions
{
    public record struct MetatransactionTimerKey(uint RequestId, int AlertBlockIndex);
}
