using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.NetStandard.Abstractions.Entities;
using Dratavo.SensitiveDataProtection.Model;
using Dratavo.TelnoNex.Persistence.Abstractions;
using Dratavo.TelnoNex.Persistence.CloudLink;
using Xunit;

namespace Dratavo.TelnoNex.Persistence.Tests
{
    public class PersistenceTests
    {
        /// <summary>
        /// Only the name varies between brokers. The secret "s3cret" and its hash are the plain
        /// values that later asserts look for in rows and in read-back objects.
        /// </summary>
        private static CloudLinkBroker Broker(string name) => new CloudLinkBroker(name, "https://agents", "https://clients", "https://auth", "https://configure", "https://certificates", "https://discover", "broker-client", "s3cret", "s3cret-hash", "agent.scope", "client.scope");

        /// <summary>
        /// Each call builds a new persistence over the same fake database, so a read through a
        /// second store shows what reached the rows rather than what one store kept in memory.
        /// </summary>
        private static IEntityStore Store(FakeDatabase database) => MobiControlPersistence.CreateDatabasePersistence(database.Database).Store;

        [Fact]
        public void Broker_is_stored_with_encrypted_secrets_and_read_back()
        {
            var database = new FakeDatabase();

            // Create returns the key of the stored broker, which is its name.
            Assert.Equal("north", Store(database).GetCollection<CloudLinkBroker>().Create(Broker("north")));

            // The raw row must not hold the plain secret text.
            Assert.DoesNotContain("s3cret", (string)database.Brokers.Rows.Single()["BrokerInboundEndpoint"]);
            var brokers = Store(database).GetCollection<CloudLinkBroker>();
            var broker = brokers.SingleOrDefault("north");
            Assert.Equal(("s3cret", "s3cret-hash", "https://discover"), (broker.Secret, broker.SecretHash, broker.DiscoveryEndpoint));
            // An unknown name yields null, not an exception.
            Assert.Null(brokers.SingleOrDefault("south"));
        }

        [Fact]
        public void Agent_credentials_are_stored_encrypted_and_read_back_once_per_cache_lifetime()
        {
            var database = new FakeDatabase();
            var store = Store(database);
            store.GetCollection<CloudLinkBroker>().Create(Broker("north"));
            var identifier = Guid.NewGuid().ToString();
            var agent = new CloudLinkAgent(identifier, "agent-1", "north");
            store.GetCloudLinkAgentCollection().Create(agent);
            // The fourth argument becomes ClientEncryptionCertificate. Setting client credentials
            // leaves the agent signing certificate unset.
            store.GetCloudLinkAgentCollection().Update(identifier, agent.UpdateClient("client-1", "secret-hash", new byte[] { 1, 2 }, new byte[] { 3, 4 }));

            // A fresh store forces the first read to the database. The repeated read on the same
            // collection must then come from its cache, so the procedure runs exactly once.
            var agents = Store(database).GetCloudLinkAgentCollection();
            var read = agents.SingleOrDefault(identifier);
            agents.SingleOrDefault(identifier);

            Assert.Equal(("client-1", "secret-hash", "north"), (read.ClientId, read.ClientSecretHash, read.BrokerName));
            Assert.Equal(new byte[] { 3, 4 }, read.ClientEncryptionCertificate);
            Assert.Null(read.AgentSigningCertificate);
            // The stored ApiSecret must differ from the UTF-8 bytes of the hash, so it is not kept
            // as plain text.
            Assert.NotEqual(System.Text.Encoding.UTF8.GetBytes("secret-hash"), database.Agents.Rows.Single()["ApiSecret"]);
            Assert.Single(database.Calls, call => call.Procedure == "[dbo].[GEN_CloudLinkAgent_Get]");
        }

        [Fact]
        public void Agent_list_read_before_an_update_shows_the_update()
        {
            var store = Store(new FakeDatabase());
            store.GetCollection<CloudLinkBroker>().Create(Broker("north"));
            var agents = store.GetCloudLinkAgentCollection();
            var agent = new CloudLinkAgent(Guid.NewGuid().ToString(), "agent-1", "north");
            agents.Create(agent);
            agents.Update(agent.Identifier, agent.UpdateClient("client-1", "secret-hash", new byte[] { 1, 2 }, new byte[] { 3, 4 }));
            // The list is read once before the second update. The next read must show the new
            // client id, so an update cannot leave a stale list behind.
            Assert.Equal("client-1", agents.All(int.MaxValue, 0).Single().Data.ClientId);

            agents.Update(agent.Identifier, agent.UpdateClient("client-2", "secret-hash", new byte[] { 1, 2 }, new byte[] { 3, 4 }));

            Assert.Equal("client-2", agents.All(int.MaxValue, 0).Single().Data.ClientId);
        }

        [Fact]
        public void Default_broker_name_comes_from_the_stored_setting_or_falls_back_to_Default()
        {
            var settings = Store(new FakeDatabase()).GetCollection<Setting>();
            // With no stored setting the name falls back to "Default".
            Assert.Equal("Default", settings.GetDefaultBrokerName());

            settings.Create(new Setting(PersistenceConstants.CloudLink.DefaultBrokerNameKey, "north"));

            Assert.Equal("north", settings.GetDefaultBrokerName());
            // Updating under a key other than the setting's own key is refused.
            Assert.Throws<InvalidOperationException>(() => settings.Update("other", new Setting(PersistenceConstants.CloudLink.DefaultBrokerNameKey, "south")));
        }

        [Fact]
        public void Data_key_service_creates_keys_of_the_configured_algorithm_and_finds_stored_ones()
        {
            var database = new FakeDatabase();
            // The algorithm for new keys is taken from this setting.
            database.Settings["DataProtectionAlgorithm"] = "TripleDes192";
            var keys = MobiControlPersistence.CreateDatabaseDataKeyService(database.Database);

            var created = keys.GetKey();

            Assert.Equal(DataKeyAlgorithm.TripleDes192, created.DataKeyAlgorithm);
            var row = database.DataKeys.Rows.Single();
            // A TripleDes192 key is stored with algorithm id 2 and the key's own id.
            Assert.Equal(((short)2, created.Id), (row["EncryptionAlgorithmId"], row["DataKeyId"]));
            // CreationTime must be filled in, not left at DateTime's default.
            Assert.NotEqual(default, (DateTime)row["CreationTime"]);

            var storedId = FakeDatabase.NextId();
            // A row written directly, as if stored earlier, must be found by its id. Algorithm id
            // 1 reads back as Aes256.
            database.DataKeys.Rows.Add(FakeDatabase.Row(("DataKeyId", storedId), ("EncryptionKey", new byte[32]), ("EncryptionAlgorithmId", (short)1), ("CreationTime", DateTime.UtcNow), ("MasterKeyId", null)));
            Assert.Equal(DataKeyAlgorithm.Aes256, keys.GetKey(storedId).DataKeyAlgorithm);
        }

        [Fact]
        public void AddParameters_adds_each_property_as_a_parameter_of_its_type()
        {
            var database = new FakeDatabase();
            var command = database.Database.StoredProcedures["[dbo].[GEN_Example]"];

            // Each property name becomes a parameter name. The null int? must arrive as null, not
            // be dropped.
            command.AddParameters(new { Name = "n", Count = 3, Missing = (int?)null, When = new DateTime(2024, 1, 1) });

            var parameters = database.Calls.Single().Parameters;
            Assert.Equal(new object[] { "n", 3, null, new DateTime(2024, 1, 1) }, new[] { "Name", "Count", "Missing", "When" }.Select(name => parameters[name]));
            // Not every property is accepted: this one throws KeyNotFoundException instead of
            // being skipped.
            Assert.Throws<KeyNotFoundException>(() => command.AddParameters(new { Id = Guid.Empty }));
        }

        /// <summary>
        /// Versions before 2024 use one shared discovery path. From 2024 the path carries a {0}
        /// placeholder for the agent.
        /// </summary>
        [Theory]
        [InlineData("2023.9.1", "MobiControl/api/cloudlink/discover")]
        [InlineData("2024.0.0", "MobiControl/api/cloudLinkAgents/{0}/discover")]
        [InlineData(null, null)]
        public void Orchestration_paths_follow_the_major_version(string version, string discoveryPath)
        {
            var database = new FakeDatabase();
            if (version != null)
            {
                database.Settings["version"] = version;
            }

            var paths = MobiControlVersionSpecificUrlHandler.ValidateMobiControlApiEndpointsForBrokerOrchestration(database.Database);

            // With no version setting no paths are returned at all, hence the null-conditional
            // index.
            Assert.Equal(discoveryPath, paths?[UrlTypes.Discovery]);
        }

        [Fact]
        public void New_client_credentials_drop_the_agent_certificates()
        {
            // An agent counts as fully configured only once both client credentials and agent
            // certificates are set.
            var agent = new CloudLinkAgent("id", "agent", "north").UpdateClient("client", "hash", new byte[1], new byte[1]).UpdateAgentCertificates(new byte[1], new byte[1]);
            agent.EnsureFullyConfigured();

            // New client credentials clear the agent certificates set for the old ones.
            Assert.Null(agent.UpdateClient("client-2", "hash-2", new byte[1], new byte[1]).AgentSigningCertificate);
            // Agent certificates cannot be set before any client credentials.
            Assert.Throws<ArgumentException>(() => new CloudLinkAgent("id", "agent", "north").UpdateAgentCertificates(new byte[1], new byte[1]));
        }
    }
}
