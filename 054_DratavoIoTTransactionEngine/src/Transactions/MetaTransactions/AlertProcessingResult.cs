/*
 * Carries the status of handling an alert together with the overrides to apply to the transaction.
 */
namespace Dratavo.IoT.TransactionEngine.Transactions.MetaTransactions
{
    internal class AlertProcessingResult
    {
        public AlertProcessingStatus Status { get; set; }

        public TransactionOverrides TransactionOverrides { get; set; } = new TransactionOverrides();

        public void SetOverridesStatus(bool success)
        {
            TransactionOverrides.Success = success;
            // A success clears ErrorCode and PartialSuccess so that no stale error data goes with
            // it; a failure leaves those fields as they were.
            if (success)
            {
                TransactionOverrides.ErrorCode = 0;
                TransactionOverrides.PartialSuccess = false;
            }
        }
    }
}
