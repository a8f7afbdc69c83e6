namespace Dratavo.CloudLink.Abstractions.Data
{
    /// <summary>
    /// Represents the result of a conduit request sent via identity service
    /// </summary>
    public enum DeliveryResult
    {
        /// <summary>
        /// Results: Delivered
        /// </summary>
        Delivered = 0,

        /// <summary>
        /// Results: Recipient Unavailable
        /// </summary>
        RecipientUnavailable = 1,

        /// <summary>
        /// Results: Recipient Error
        /// </summary>
        RecipientsError = 2,

        /// <summary>
        /// Results: Brokers Error
        /// </summary>
        BrokersError = 3
    }
}
