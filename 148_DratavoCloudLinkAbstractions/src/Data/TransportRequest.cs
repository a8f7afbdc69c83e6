namespace Dratavo.CloudLink.Abstractions.Data
{
    /// <summary>
    /// Represents request message that can be sent via CloudLink Transport.
    /// </summary>
    /// <typeparam name="TRequest">Request message type.</typeparam>
    public class TransportRequest<TRequest>
    {
        /// <summary>
        /// Defines action type on the target agent. Example: GetProperties, Browse, InitializeTerminal.
        /// </summary>
        public string Action { get; set; }

        /// <summary>
        /// Represents a conduit request over identity service.
        /// </summary>
        public TRequest Request { get; set; }
    }
}
