/*
 * Persists CloudLink brokers, addressed by name from outside and by integer id inside. Name-based
 * operations first resolve the id with FindIdByName and then run the id-based procedure through
 * WithId, which yields the default value when no broker has that name. Create serializes the
 * endpoint fields and the credential fields to JSON in separate columns. The secret and secret
 * hash are encrypted with SensitiveDataManipulations and stored as Base64 along with the key id
 * each one used, and RecordToBroker reverses this on read. Updates are not supported.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json;
using Dratavo.Data.SqlClient;
using Dratavo.TelnoNex.Persistence.Abstractions;
using Dratavo.TelnoNex.Persistence.SensitiveData;
using Dratavo.NetStandard.Abstractions.Entities;
using Dratavo.NetStandard.Entities;

namespace Dratavo.TelnoNex.Persistence.CloudLink
{
	internal sealed class CloudLinkBrokerCollection : AbstractEntityCollection<CloudLinkBroker>, ICloudLinkBrokerCollection
	{
		private readonly IDatabase _database;
		private readonly SensitiveDataManipulations _sensitiveDataManipulations;

		public CloudLinkBrokerCollection(IDatabase database, SensitiveDataManipulations sensitiveDataManipulations)
		{
			_database = database ?? throw new ArgumentNullException(nameof(database));
			// Unlike the database, this is not checked for null, but Create, GetBroker, All and
			// RecordToBroker all need it to handle secrets.
			_sensitiveDataManipulations = sensitiveDataManipulations;
		}

		public override CloudLinkBroker SingleOrDefault(string identifier)
		{
			return WithId(identifier, GetBroker);
		}

		public override void Update(string identifier, CloudLinkBroker data)
		{
			throw new NotSupportedException();
		}

		public override bool Delete(string identifier)
		{
			return WithId(identifier, Delete);
		}

		public override IEnumerable<IEntity<CloudLinkBroker>> All(int take, int skip)
		{
			// Only the full, unpaged listing is allowed, with take equal to int.MaxValue and skip
			// equal to 0, because no paging is passed to the procedure.
			if (take != int.MaxValue)
			{
				throw new NotSupportedException(nameof(take));
			}
			if (skip != 0)
			{
				throw new NotSupportedException(nameof(skip));
			}
			return _database
				.StoredProcedures["[dbo].[GEN_GrpcBroker_GetAll]"]
				.ExecuteCollection(record =>
				{
					CloudLinkBroker broker = RecordToBroker(record);
					// Each broker is decrypted while its row is read, and the entity's loader just
					// returns that instance.
					return new Entity<CloudLinkBroker>(broker.Name, () => broker);
				});
		}

		public override string Create(CloudLinkBroker data)
		{
			if (data == null)
			{
				throw new ArgumentNullException(nameof(data));
			}
			// The endpoints go into one JSON column without encryption. Only the secret and the
			// secret hash are encrypted below, each under a key id that is stored next to it for
			// later decryption.
			var broker = new CloudLinkBrokerEndpointsData
			{
				AgentEndpoint = data.AgentEndpoint,
				AuthorizationEndpoint = data.AuthorizationEndpoint,
				DiscoveryEndpoint = data.DiscoveryEndpoint,
				ConfigurationEndpoint = data.ConfigurationEndpoint,
				ClientEndpoint = data.ClientEndpoint,
				CertificatesEndpoint = data.CertificatesEndpoint,
			};
			(byte[] secret, int secretKeyId) = _sensitiveDataManipulations.Encrypt(System.Text.Encoding.UTF8.GetBytes(data.Secret));
			(byte[] secretHash, int secretHashKeyId) = _sensitiveDataManipulations.Encrypt(System.Text.Encoding.UTF8.GetBytes(data.SecretHash));
			// The ciphertext is Base64-encoded so it fits inside the JSON string column.
			var credentials = new CloudLinkBrokerCredentialsData
			{
				ClientId = data.ClientId,
				ClientScope = data.ClientScope,
				AgentScope = data.AgentScope,
				Secret = Convert.ToBase64String(secret),
				SecretKeyId = secretKeyId,
				SecretHash = Convert.ToBase64String(secretHash),
				SecretHashKeyId = secretHashKeyId,
			};
			// The generated broker id comes back through the output parameter but is discarded;
			// the name is returned as the identifier.
			int returnValue =
				_database
					.StoredProcedures["[dbo].[GEN_GrpcBroker_Insert]"]
					.AddParameter("GrpcBrokerName", data.Name)
					.AddParameter("BrokerOutboundEndpoint", JsonConvert.SerializeObject(broker))
					.AddParameter("BrokerInboundEndpoint", JsonConvert.SerializeObject(credentials))
					.AddParameter("GrpcBrokerId", out Ref<int> _)
					.ExecuteNonQuery();
			// A result of 1 means one inserted row and -1 means no row count was reported; any
			// other value throws PersistenceException.
			if (returnValue != 1 && returnValue != -1)
			{
				throw new PersistenceException("Failed to create 'GrpcBroker' entry.");
			}

			return data.Name;
		}

		/// <summary>
		/// Throwing form of FindIdByName, for callers that require the broker to exist.
		/// </summary>
		public int GetIdByName(string name)
		{
			int? id = FindIdByName(name);
			if (id == null)
			{
				throw new KeyNotFoundException(name);
			}
			return id.Value;
		}

		/// <summary>
		/// WithId and GetIdByName treat a null result as "no broker with this name".
		/// </summary>
		public int? FindIdByName(string name)
		{
			return
				_database
					.StoredProcedures["[dbo].[GEN_GrpcBroker_FindBy_GrpcBrokerName]"]
					.AddParameter("GrpcBrokerName", name)
					.ExecuteScalar<int?>();
		}

		public CloudLinkBroker GetBroker(int id)
		{
			return GetFromRecord(id, RecordToBroker);
		}

		public CloudLinkBroker RecordToBroker(IDataRecord record)
		{
			// A null record gives a null broker rather than throwing.
			if (record == null)
			{
				return null;
			}

			// This must match Create: BrokerOutboundEndpoint holds the endpoints JSON and
			// BrokerInboundEndpoint holds the credentials JSON.
			var endpoints = DeserializeData<CloudLinkBrokerEndpointsData>(record, "BrokerOutboundEndpoint");
			var credentials = DeserializeData<CloudLinkBrokerCredentialsData>(record, "BrokerInboundEndpoint");

			return new CloudLinkBroker(
				(string)record["GrpcBrokerName"],
				endpoints.AgentEndpoint,
				endpoints.ClientEndpoint,
				endpoints.AuthorizationEndpoint,
				endpoints.ConfigurationEndpoint,
				endpoints.CertificatesEndpoint,
				endpoints.DiscoveryEndpoint,
				credentials.ClientId,
				ToString(credentials.Secret, credentials.SecretKeyId),
				ToString(credentials.SecretHash, credentials.SecretHashKeyId),
				credentials.AgentScope,
				credentials.ClientScope);
		}

		private T GetFromRecord<T>(int identifier, Func<IDataRecord, T> reader)
		{
			return
				_database
					.StoredProcedures["[dbo].[GEN_GrpcBroker_Get]"]
					.AddParameter("GrpcBrokerId", identifier)
					.ExecuteRecord(reader);
		}

		private bool Delete(int id)
		{
			int result =
				_database
					.StoredProcedures["[dbo].[GEN_GrpcBroker_Delete]"]
					.AddParameter("grpcBrokerId", id)
					.ExecuteNonQuery();
			return result == 1 || result == -1;
		}

		private T WithId<T>(string name, Func<int, T> operation)
		{
			int? id = FindIdByName(name);
			// The default is null for CloudLinkBroker and false for bool, so an unknown name reads
			// as not found or not deleted.
			return id == null ? default : operation(id.Value);
		}

		private static T DeserializeData<T>(IDataRecord record, string columnName)
		{
			return JsonConvert.DeserializeObject<T>((string)record[columnName]);
		}

		/// <summary>
		/// Reverses Create's encoding: Base64 to ciphertext, decryption with the stored key id,
		/// then UTF-8 back to text.
		/// </summary>
		private string ToString(string text, int keyId)
		{
			return System.Text.Encoding.UTF8.GetString(_sensitiveDataManipulations.Decrypt(keyId, Convert.FromBase64String(text)));
		}
	}
}
