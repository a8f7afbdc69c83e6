/*
 * Describes one MC connection as a data contract: its name, public and local URLs, client id and
 * secret, optional certificate and key data, grant type, issuer, aliases and server version.
 * Update flags are paired with the secret, certificate and key members. Equality compares values
 * field by field. GetHashCode is kept consistent with that equality, so instances can serve as
 * dictionary or set keys as long as they are not changed while stored.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Dratavo.HelpDesk.Service.Contracts.Properties;
using Dratavo.HelpDesk.Framework.Security.Models;
using Dratavo.HelpDesk.Framework.Client.Models;

namespace Dratavo.HelpDesk.Service.Contracts.Account
{
    [DataContract]
    public class McConnectionModel : IEquatable<McConnectionModel>
    {
        /// <summary>
        /// This is the initial GrantType, so a new instance passes the Required check even if the
        /// caller never sets it.
        /// </summary>
        private const string DefaultGrantType = "password";
        /// <summary>
        /// The property is expression-bodied and returns 0 on every read. Because it is a property
        /// and not a const, it cannot be used in constant contexts such as switch labels.
        /// </summary>
        public static int DefaultMcConnectionId => 0;

        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "isDefault")]
        public bool IsDefault { get; set; }

        [DataMember(Name = "connectionName"), Required]
        public string ConnectionName { get; set; }

        [DataMember(Name = "accessUrl"), Required]
        [UrlDataType(null, true, ErrorMessageResourceName = "Error_InvalidUrl",
            ErrorMessageResourceType = typeof(Resources))]
        public string AccessUrl { get; set; }

        [DataMember(Name = "localAccessUrl")]
        [DataType(DataType.Url)]
        [UrlDataType(ErrorMessageResourceName = "Error_InvalidUrl",
            ErrorMessageResourceType = typeof(Resources))]
        public string LocalAccessUrl { get; set; }

        [DataMember(Name = "clientId"), Required]
        public string ClientId { get; set; }

        [DataMember(Name = "updateClientSecret")]
        public bool UpdateClientSecret { get; set; }
        [DataMember(Name = "clientSecret"), DefaultValue("")]
        public string ClientSecret { get; set; }

        /// <summary>
        /// This member has no DataMember, so it stays out of the serialized contract, but it still
        /// takes part in equality and hashing.
        /// </summary>
        public string StoreClientSecret { get; set; }

        [DataMember(Name = "updateRcCertificateData")]
        public bool UpdateRCCertificateData { get; set; }

        [DataMember(Name = "rcCertificateData"), DefaultValue("")]
        public string RCCertificateData { get; set; }

        [DataMember(Name = "updateRcKeyData")]
        public bool UpdateRCKeyData { get; set; }

        [DataMember(Name = "rcKeyData"), DefaultValue("")]
        public string RCKeyData { get; set; }

        [DataMember(Name = "grantType"), Required]
        public string GrantType { get; set; } = DefaultGrantType;

        [DataMember(Name = "issuer")]
        public string Issuer { get; set; }

        [DataMember(Name = "aliases")]
        public string Aliases { get; set; }

        /// <summary>
        /// VersionConverter writes the Version as its string form, for example 2.1.0, and parses
        /// that form back.
        /// </summary>
        [DataMember(Name = "mcVersion"), JsonConverter(typeof(VersionConverter))]
        public Version McVersion { get; set; }

        /// <summary>
        /// Compares Id, IsDefault, UpdateClientSecret, McVersion and every string member. Strings
        /// are compared ordinally, so case matters and null equals only null.
        /// UpdateRCCertificateData and UpdateRCKeyData are not compared. A McConnectionClientModel
        /// passed here is compared only on these base members.
        /// </summary>
        public bool Equals(McConnectionModel other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The Version == operator compares component values, and two null versions compare
            // equal.
            return Id == other.Id
                   && string.Equals(ConnectionName, other.ConnectionName, StringComparison.Ordinal)
                   && string.Equals(AccessUrl, other.AccessUrl, StringComparison.Ordinal)
                   && string.Equals(LocalAccessUrl, other.LocalAccessUrl, StringComparison.Ordinal)
                   && string.Equals(ClientId, other.ClientId, StringComparison.Ordinal)
                   && string.Equals(ClientSecret, other.ClientSecret, StringComparison.Ordinal)
                   && string.Equals(StoreClientSecret, other.StoreClientSecret, StringComparison.Ordinal)
                   && UpdateClientSecret == other.UpdateClientSecret
                   && string.Equals(RCCertificateData, other.RCCertificateData, StringComparison.Ordinal)
                   && string.Equals(RCKeyData, other.RCKeyData, StringComparison.Ordinal)
                   && string.Equals(GrantType, other.GrantType, StringComparison.Ordinal)
                   && string.Equals(Issuer, other.Issuer, StringComparison.Ordinal)
                   && string.Equals(Aliases, other.Aliases, StringComparison.Ordinal)
                   && McVersion == other.McVersion
                   && IsDefault == other.IsDefault;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // This exact type check makes a McConnectionModel and a McConnectionClientModel
            // unequal through this overload, even when their shared fields are identical.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((McConnectionModel)obj);
        }

        /// <summary>
        /// XORs the member hashes and maps null and empty strings to 0. LocalAccessUrl is left out,
        /// which only adds collisions, and equal objects still hash alike. String hash codes can
        /// vary between process runs, so the result is meaningful only in memory.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode()
                   ^ (string.IsNullOrEmpty(ConnectionName) ? 0 : ConnectionName.GetHashCode())
                   ^ (string.IsNullOrEmpty(AccessUrl) ? 0 : AccessUrl.GetHashCode())
                   ^ (string.IsNullOrEmpty(ClientId) ? 0 : ClientId.GetHashCode())
                   ^ (string.IsNullOrEmpty(ClientSecret) ? 0 : ClientSecret.GetHashCode())
                   ^ (string.IsNullOrEmpty(StoreClientSecret) ? 0 : StoreClientSecret.GetHashCode())
                   ^ UpdateClientSecret.GetHashCode()
                   ^ (string.IsNullOrEmpty(RCCertificateData) ? 0 : RCCertificateData.GetHashCode())
                   ^ (string.IsNullOrEmpty(RCKeyData) ? 0 : RCKeyData.GetHashCode())
                   ^ (string.IsNullOrEmpty(GrantType) ? 0 : GrantType.GetHashCode())
                   ^ (string.IsNullOrEmpty(Issuer) ? 0 : Issuer.GetHashCode())
                   ^ (string.IsNullOrEmpty(Aliases) ? 0 : Aliases.GetHashCode())
                   ^ (McVersion == null ? 0 : McVersion.GetHashCode())
                   ^ IsDefault.GetHashCode();
        }
    }
}
