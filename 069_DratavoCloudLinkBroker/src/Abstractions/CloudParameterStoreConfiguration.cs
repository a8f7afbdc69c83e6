namespace Dratavo.CloudLink.Broker.Abstractions
{
    /// <summary>
    /// The "Aws" settings: where the key that protects secrets is kept off Windows.
    /// </summary>
    public sealed class CloudParameterStoreConfiguration
    {
        public string Region { get; set; }

        /// <summary>
        /// The parameter name of the key.
        /// </summary>
        public string Name { get; set; }

        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        /// <summary>
        /// True: credentials come from the machine's AWS profile instead of ClientId/ClientSecret.
        /// </summary>
        public bool AwsProfile { get; set; }
    }
}
