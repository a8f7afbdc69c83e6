/*
 * Stores and loads cloud link agents through stored procedures, translating between the caller's
 * Guid-string identifier and the integer database key. Operations keyed by identifier go through
 * WithId, which finds the integer key and hands it to a private overload that does the work. Reads
 * map each record to an agent by resolving the broker by id and decrypting the stored API secret
 * and certificate blobs; Update encrypts the same values before writing them. Create stores only
 * the name, reference id and broker, so secrets and certificates can only be filled in by a later
 * Update.
 */
using Dratavo.Data.SqlClient;
using Dratavo.TelnoNex.Persistence.Abstractions;
using Dratavo.TelnoNex.Persistence.SensitiveData;
using Dratavo.NetStandard.Abstractions.Entities;
using Dratavo.NetStandard.Entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Dratavo.TelnoNex.Persistence.CloudLink
{
    internal sealed class CloudLinkAgentCollection : AbstractEntityCollection<CloudLinkAgent>,
        ICloudLinkAgentCollection
    {
        /// <summary>
        /// Encrypts and decrypts the API secret and certificate blobs, and returns the data key id
        /// needed to read each one back.
        /// </summary>
        private readonly SensitiveDataManipulations _sensitiveDataManipulations;
        private readonly IDatabase _database;
        private readonly ICloudLinkBrokerCollection _brokerCollection;

        public CloudLinkAgentCollection(
            IDatabase database,
            SensitiveDataManipulations sensitiveDataManipulations,
            ICloudLinkBrokerCollection brokerCollection)
        {
            _database = database ?? throw new ArgumentNullException(nameof(database));
            _sensitiveDataManipulations = sensitiveDataManipulations ?? throw new ArgumentNullException(nameof(sensitiveDataManipulations));
            _brokerCollection = brokerCollection ?? throw new ArgumentNullException(nameof(brokerCollection));
        }

        /// <summary>
        /// Guid.Parse throws FormatException for a non-Guid identifier, and the broker name is
        /// turned into its integer id before the insert runs.
        /// </summary>
        public override string Create(CloudLinkAgent data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            _database.StoredProcedures["[dbo].[GEN_CloudLinkAgent_Insert]"]
                .AddParameter("CloudLinkAgentName", data.AgentName)
                .AddParameter("ReferenceId", Guid.Parse(data.Identifier))
                .AddParameter("GrpcBrokerId", _brokerCollection.GetIdByName(data.BrokerName))
                .AddParameter("ApiSecret", null as byte[])
                .AddParameter("ApiSecretDataKeyId", default(int?))
                .AddParameter("ClientCertificatePassword", null as byte[])
                .AddParameter("AgentEncryptionCertificate", null as byte[])
                .AddParameter("AgentCertificatePassword", null as byte[])
                .AddParameter("AgentPasswordDataKeyId", default(int?))
                .AddParameter("CloudLinkAgentId", out Ref<int> cloudLinkAgentId)
                .ExecuteNonQuery();

            // The caller's own identifier is returned, not the integer key produced by the insert.
            return data.Identifier;
        }

        /// <summary>
        /// Gives null when no stored agent has this identifier, because WithId then returns the
        /// default.
        /// </summary>
        public override CloudLinkAgent SingleOrDefault(string identifier) => WithId(identifier, id => CloudLinkAgentUtils.GetFromRecord(_database, id, ToCloudLinkAgent));

        /// <summary>
        /// The lambda returns 0 only to fit WithId's Func&lt;int, T&gt; shape; if the identifier is
        /// not found, nothing is written and no error is raised.
        /// </summary>
        public override void Update(string identifier, CloudLinkAgent data) => WithId(identifier, id =>
        {
            Update(id, data);
            return 0;
        });

        /// <summary>
        /// Gives false when no agent matches, since WithId returns default(bool).
        /// </summary>
        public override bool Delete(string identifier) => WithId(identifier, Delete);

        /// <summary>
        /// Paging is not supported: only the full listing (take int.MaxValue, skip 0) is accepted,
        /// and any other values throw NotSupportedException.
        /// </summary>
        public override IEnumerable<IEntity<CloudLinkAgent>> All(int take, int skip)
        {
            if (take != int.MaxValue)
            {
                throw new NotSupportedException(nameof(take));
            }

            if (skip != 0)
            {
                throw new NotSupportedException(nameof(skip));
            }

            return _database.StoredProcedures["[dbo].[GEN_CloudLinkAgent_GetAll]"].ExecuteCollection(Create);
        }

        /// <summary>
        /// Gives null for an unknown name; the returned entity wraps the agent that was already
        /// loaded, so reading its data needs no second query.
        /// </summary>
        public IEntity<CloudLinkAgent> SingleOrDefaultByName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException(nameof(name));
            }

            var agentId = CloudLinkAgentUtils.GetIdByName(_database, name);
            if (!agentId.HasValue)
            {
                return null;
            }

            var agent = CloudLinkAgentUtils.GetFromRecord(_database, (int)agentId, ToCloudLinkAgent);
            return new Entity<CloudLinkAgent>(agent.Identifier, () => agent);
        }

        public IEntity<CloudLinkAgent> SingleOrDefaultByClientId(string clientId)
        {
            if (string.IsNullOrWhiteSpace(clientId))
            {
                throw new ArgumentException(nameof(clientId));
            }

            // Loads and decrypts every agent through All, and SingleOrDefault throws
            // InvalidOperationException if two agents share the client id.
            return this.All().SingleOrDefault(a => clientId.Equals(a?.Data?.ClientId));
        }

        /// <summary>
        /// Resolves the integer key by reading every agent row and matching ReferenceId against the
        /// parsed identifier. With an empty table no row is checked, so even a non-Guid identifier
        /// gives the default instead of a FormatException.
        /// </summary>
        private T WithId<T>(string identifier, Func<int, T> operation)
        {
            if (string.IsNullOrWhiteSpace(identifier))
            {
                throw new ArgumentException(nameof(identifier));
            }

            var databaseId = _database.StoredProcedures["[dbo].[GEN_CloudLinkAgent_GetAll]"]
                .ExecuteCollection(record => new Tuple<int, Guid>(
                    (int)record["CloudLinkAgentId"],
                    (Guid)record["ReferenceId"]))
                .Where(t => Guid.Parse(identifier).Equals(t.Item2))
                .FirstOrDefault()
                ?.Item1;

            // The default is null for reference results, false for Delete and 0 for Update, which
            // callers treat as not found.
            return databaseId.HasValue
                ? operation(databaseId.Value)
                : default;
        }

        private CloudLinkAgent ToCloudLinkAgent(IDataRecord record)
        {
            // A null certificate column gives a pair of nulls; otherwise the single stored blob is
            // split into signing and encryption certificates using the key id from the matching
            // password column.
            Tuple<byte[], byte[]> GetCertificatesPair(string certificateColumn, string passwordColumn)
            {
                var certificatesData = (byte[])record[certificateColumn];
                if (certificatesData == null)
                {
                    return new Tuple<byte[], byte[]>(null, null);
                }

                return CloudLinkUtils.GetCertificates(_sensitiveDataManipulations, certificatesData, (int)record[passwordColumn]);
            }

            // A missing row comes through as a null record and maps to a null agent, which the
            // record mapper and the lookups rely on.
            if (record == null)
            {
                return null;
            }

            var broker = _brokerCollection.GetBroker((int)record["GrpcBrokerId"]);
            // Each column holds one combined blob per side, which is split back into a (signing,
            // encryption) pair.
            var (agentSigningCertificate, agentEncryptionCertificate) = GetCertificatesPair("AgentEncryptionCertificate", "AgentPasswordDataKeyId");
            var (clientSigningCertificate, clientEncryptionCertificate) = GetCertificatesPair("ClientEncryptionCertificate", "ClientPasswordDataKeyId");
            string clientSecretHash = null;
            var apiSecret = (byte[])record["ApiSecret"];
            // The key id column is read only when a secret exists, because it is needed only to
            // decrypt that secret.
            if (apiSecret != null)
            {
                clientSecretHash = _sensitiveDataManipulations.DecryptText((int)record["ApiSecretDataKeyId"], apiSecret);
            }

            return new CloudLinkAgent(
                ((Guid)record["ReferenceId"]).ToString(),
                (string)record["CloudLinkAgentName"],
                broker.Name,
                (string)record["ApiClientId"],
                clientSecretHash,
                clientSigningCertificate,
                clientEncryptionCertificate,
                agentSigningCertificate,
                agentEncryptionCertificate);
        }

        /// <summary>
        /// Every HasValue flag is passed as true, null values included, and both certificate pairs
        /// and the secret are re-encrypted on each call.
        /// </summary>
        private void Update(int id, CloudLinkAgent data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            byte[] encryptedApiSecret = null;
            int? apiSecretDataKeyId = null;
            // EncryptText returns the ciphertext and the data key id, and both are stored so the
            // read path can decrypt with the same key.
            if (data.ClientSecretHash != null)
            {
                var encryptedData = _sensitiveDataManipulations.EncryptText(data.ClientSecretHash);
                encryptedApiSecret = encryptedData.Item1;
                apiSecretDataKeyId = encryptedData.Item2;
            }

            var (clientCertificatesData, clientPasswordDataKeyId) = this.GetCertificates(data.ClientSigningCertificate, data.ClientEncryptionCertificate);
            var (agentCertificatesData, agentPasswordDataKeyId) = this.GetCertificates(data.AgentSigningCertificate, data.AgentEncryptionCertificate);

            _database.StoredProcedures["[dbo].[GEN_CloudLinkAgent_Update]"]
                .AddParameter("CloudLinkAgentId", id)
                .AddParameter("ClientEncryptionCertificate", clientCertificatesData)
                .AddParameter("ClientEncryptionCertificateHasValue", true)
                .AddParameter("ClientPasswordDataKeyId", clientPasswordDataKeyId)
                .AddParameter("ClientPasswordDataKeyIdHasValue", true)
                .AddParameter("AgentEncryptionCertificate", agentCertificatesData)
                .AddParameter("AgentEncryptionCertificateHasValue", true)
                .AddParameter("AgentPasswordDataKeyId", agentPasswordDataKeyId)
                .AddParameter("AgentPasswordDataKeyIdHasValue", true)
                .AddParameter("AgentCertificatePassword", null as byte[])
                .AddParameter("AgentCertificatePasswordHasValue", true)
                .AddParameter("ApiClientId", data.ClientId)
                .AddParameter("ApiClientIdHasValue", true)
                .AddParameter("ApiSecret", encryptedApiSecret)
                .AddParameter("ApiSecretHasValue", true)
                .AddParameter("ApiSecretDataKeyId", apiSecretDataKeyId)
                .AddParameter("ApiSecretDataKeyIdHasValue", true)
                .ExecuteNonQuery()
                .ValidateRecordUpdateResult($"Failed to update Cloud Link Agent '{data.Identifier}' '{id}' entry.");
        }

        private bool Delete(int id)
        {
            var rowsAffected = _database.StoredProcedures["[dbo].[GEN_CloudLinkAgent_Delete]"]
                .AddParameter("CloudLinkAgentId", id)
                .ExecuteNonQuery();

            // Both 1 and -1 count as success, since ADO.NET reports -1 when the procedure
            // suppresses row counts with SET NOCOUNT ON.
            return rowsAffected == 1 || rowsAffected == -1;
        }

        /// <summary>
        /// Row mapper for All: a null record gives a null entity, and a real one wraps the mapped
        /// agent under its Guid identifier.
        /// </summary>
        private IEntity<CloudLinkAgent> Create(IDataRecord record)
        {
            var data = ToCloudLinkAgent(record);
            return data == null ? null : new Entity<CloudLinkAgent>(data.Identifier, () => data);
        }

        /// <summary>
        /// Without a signing certificate the pair is stored as nulls, whatever the encryption
        /// certificate holds. With one but no encryption certificate it throws, because both are
        /// packed into a single blob with one password key id.
        /// </summary>
        private Tuple<byte[], int?> GetCertificates(byte[] signingCertificate, byte[] encryptionCertificate)
        {
            if (signingCertificate == null)
            {
                return new Tuple<byte[], int?>(null, null);
            }

            if (encryptionCertificate == null)
            {
                throw new ArgumentNullException(nameof(encryptionCertificate));
            }

            var (clientCertificatesData, clientPasswordDataKeyId) = CloudLinkUtils.GetCertificatesData(
                _sensitiveDataManipulations, signingCertificate, encryptionCertificate);

            return new Tuple<byte[], int?>(clientCertificatesData, clientPasswordDataKeyId);
        }
    }
}
