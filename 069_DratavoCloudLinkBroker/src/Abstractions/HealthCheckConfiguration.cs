namespace Dratavo.CloudLink.Broker.Abstractions
{
    /// <summary>
    /// The "HealthCheckConfiguration" section.
    /// </summary>
    public sealed class HealthCheckConfiguration
    {
        public string Name { get; set; }

        /// <summary>
        /// Both values stay null when they are absent from configuration.
        /// </summary>
        public string Endpoint { get; set; }
    }
}
