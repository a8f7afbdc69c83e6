/*
 * Reads two settings from a parsed transaction definition: its meta-transaction flag and the
 * operation-id source of its first alert block.
 */
using Dratavo.Connect.ProtocolDefinitions.Parser;

namespace Dratavo.Connect.TransactionEngine.Transactions;

internal static class MetaTransactionHelper
{
    public static bool CheckIsMetaTransaction(Dratavo.Connect.ProtocolDefinitions.Parser.Transaction transactionDefinition)
    {
        // look at the meta transaction flag
        return transactionDefinition.isMetaTransaction;
    }

    /// <summary>
    /// Gives the enum's default when AlertBlocks is null or empty or its first block is null.
    /// </summary>
    public static OperationIdEnum GetOperationIdUsageFlag(Dratavo.Connect.ProtocolDefinitions.Parser.Transaction transactionDefinition) => transactionDefinition.AlertBlocks?.FirstOrDefault()?.operationIdSource ?? default;
}
