namespace Dratavo.IoT.TransactionEngine.Connections
{
    /// <summary>
    /// Information about the PA
    /// </summary>
    public class ClientInfo
    {
        /// <summary>
        /// Gets or Sets the system wide unique ID of the PA
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// Gets or Sets the IP and Port of the PA. Asserted to be unique when used as a key.
        /// </summary>
        public string IpPort { get; set; }
    }
}
