/*
 * Reads two settings from a parsed transaction definition: its meta-transaction flag, and the
 * operation ID source of its first alert block, which is the enum default when there is none.
 */
using Dratavo.IoT.ProtocolDefinitions.Parser;

namespace Dratavo.IoT.TransactionEngine.Transactions;

internal static class MetaTransactionHelper
{
    public static bool CheckIsMetaTransaction(Transaction transactionDefinition)
    {
        return transactionDefinition.isMetaTransaction;
    }

    public static OperationIdEnum GetOperationIdUsageFlag(Transaction transactionDefinition)
    {
        var alertBlocks = transactionDefinition.AlertBlocks?.FirstOrDefault();
        return alertBlocks?.operationIdSource ?? default;
    }
}
