namespace Dratavo.IoT.TransactionEngine.Transactions.MetaTransactions
{
    /// <summary>
    /// Represents how the alert is to be processed:
    /// Known (old) alert, unknown (new) alert, or not an alert (not a known message ID)
    /// </summary>
    internal enum AlertProcessingStatus
    {
        NotAlert,
        /// <summary>
        /// UnknownAlert marks a new alert; ExpectedAlert marks an already known one.
        /// </summary>
        UnknownAlert,
        ExpectedAlert,
    }
}
