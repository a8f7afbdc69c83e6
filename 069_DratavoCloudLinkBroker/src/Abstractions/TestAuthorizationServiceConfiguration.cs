namespace Dratavo.CloudLink.Broker.Abstractions
{
    /// <summary>
    /// The "TestAuthorizationServiceConfiguration" section: one fixed client instead of the database.
    /// </summary>
    public sealed class TestAuthorizationServiceConfiguration
    {
        public bool Enabled { get; set; }

        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        /// <summary>
        /// The name claim put into the client's tokens (an agent identifier).
        /// </summary>
        public string Name { get; set; }
    }
}
