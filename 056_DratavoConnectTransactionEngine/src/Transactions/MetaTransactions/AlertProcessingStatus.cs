namespace Dratavo.Connect.TransactionEngine.Transactions.MetaTransactions
{
    /// <summary>
    /// The type of alert
    /// </summary>
    internal enum AlertProcessingStatus
    {
        /// <summary>
        /// Signifies that the alert message is not an alert
        /// </summary>
        NotAlert,
        /// <summary>
        /// Unknown alert status to DRATAVO.Connect, status decision must be handled by client protocol's "audit" method
        /// </summary>
        UnknownAlert,
        /// <summary>
        /// Expected alert, which is properly handled by the protocol client
        /// </summary>
        ExpectedAlert
    }
}
