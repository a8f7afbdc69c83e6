namespace Dratavo.CloudLink.Common.Config
{
    /// <summary>
    /// A configured API client as read from the "Clients" section.
    /// </summary>
    public sealed class ClientConfigurationEntry
    {
        public ClientConfigurationEntry(string name, string id, string hash, string salt)
        {
            Name = name;
            Id = id;
            Hash = hash;
            Salt = salt;
        }

        public string Name { get; }

        public string Id { get; }

        public string Hash { get; }

        public string Salt { get; }
    }
}
