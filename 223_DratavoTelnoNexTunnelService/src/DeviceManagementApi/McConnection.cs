using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.TunnelService.DeviceManagementApi
{
    /// <summary>
    /// McConnection
    /// </summary>
    [DataContract]
    public class McConnection : IEquatable<McConnection>
    {
        /// <summary>
        /// DataContractSerializer builds instances without running constructors or field
        /// initializers, so this default applies only to objects created in code; a payload without
        /// "grantType" leaves GrantType null.
        /// </summary>
        private const string DefaultGrantType = "password";

        /// <summary>
        /// A null default; Id itself is a non-nullable int and reads 0 until set.
        /// </summary>
        public static readonly int? DefaultMcConnectionId = null;

        /// <summary>
        /// Gets or Sets Id
        /// </summary>
        [DataMember(Name = "id")]
        public int Id { get; set; }

        /// <summary>
        /// Gets or Sets ConnectionName
        /// </summary>
        [Required]
        [DataMember(Name = "connectionName")]
        public string ConnectionName { get; set; }

        /// <summary>
        /// Gets or Sets AccessUrl
        /// </summary>
        [Required]
        [DataMember(Name = "accessUrl")]
        [DataType(DataType.Url)]
        public string AccessUrl { get; set; }

        /// <summary>
        /// Gets or Sets ClientId
        /// </summary>
        [Required]
        [DataMember(Name = "clientId")]
        public string ClientId { get; set; }

        /// <summary>
        /// Gets or Sets UpdateClientSecret
        /// </summary>
        [DataMember(Name = "updateClientSecret")]
        public bool UpdateClientSecret { get; set; }

        /// <summary>
        /// Gets or Sets ClientSecret
        /// </summary>
        [DataMember(Name = "clientSecret")]
        [DefaultValue("")]
        public string ClientSecret { get; set; }

        /// <summary>
        /// Gets or Sets StoreClientSecret
        /// </summary>
        public string StoreClientSecret { get; set; }

        /// <summary>
        /// Gets or Sets UpdateRCCertificateData
        /// </summary>
        [DataMember(Name = "updateRcCertificateData")]
        public bool UpdateRCCertificateData { get; set; }

        /// <summary>
        /// Gets or Sets RCCertificateData
        /// </summary>
        [DataMember(Name = "rcCertificateData")]
        [DefaultValue("")]
        public string RCCertificateData { get; set; }

        /// <summary>
        /// Gets or Sets UpdateRCKeyData
        /// </summary>
        [DataMember(Name = "updateRcKeyData")]
        public bool UpdateRCKeyData { get; set; }

        /// <summary>
        /// Gets or Sets RCKeyData
        /// </summary>
        [DataMember(Name = "rcKeyData")]
        [DefaultValue("")]
        public string RCKeyData { get; set; }

        /// <summary>
        /// Gets or Sets GrantType
        /// </summary>
        [DataMember(Name = "grantType")]
        [Required]
        public string GrantType { get; set; } = DefaultGrantType;

        /// <summary>
        /// Gets or Sets Issuer
        /// </summary>
        [DataMember(Name = "issuer")]
        public string Issuer { get; set; }

        /// <summary>
        /// Gets or Sets Aliases
        /// </summary>
        [DataMember(Name = "aliases")]
        public string Aliases { get; set; }

        /// <summary>
        /// Returns true if McConnection instances are equal
        /// </summary>
        /// <param name="other">Instance of McConnection to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(McConnection other)
        {
            // The class declares no == operator, so this is a reference null check.
            if (other == null)
            {
                return false;
            }

            // Same reference, so the field-by-field comparison is skipped.
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return
                (
                    Id == other.Id &&
                    string.Equals(ConnectionName, other.ConnectionName, StringComparison.Ordinal) &&
                    string.Equals(AccessUrl, other.AccessUrl, StringComparison.Ordinal) &&
                    string.Equals(ClientId, other.ClientId, StringComparison.Ordinal) &&
                    string.Equals(ClientSecret, other.ClientSecret, StringComparison.Ordinal) &&
                    string.Equals(StoreClientSecret, other.StoreClientSecret, StringComparison.Ordinal) &&
                    UpdateClientSecret == other.UpdateClientSecret &&
                    string.Equals(RCCertificateData, other.RCCertificateData, StringComparison.Ordinal) &&
                    string.Equals(RCKeyData, other.RCKeyData, StringComparison.Ordinal) &&
                    string.Equals(GrantType, other.GrantType, StringComparison.Ordinal) &&
                    string.Equals(Issuer, other.Issuer, StringComparison.Ordinal) &&
                    string.Equals(Aliases, other.Aliases, StringComparison.Ordinal)
                );
        }

        /// <summary>
        /// Returns true if objects are equal
        /// </summary>
        /// <param name="obj">Object to be compared</param>
        /// <returns>Boolean</returns>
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

            // An exact type match is required, so a derived instance never equals a base instance
            // through this overload.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            // The cast cannot fail because the type check above passed.
            return Equals((McConnection)obj);
        }

        /// <summary>
        /// Gets the hash code
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            // Any field added to or removed from Equals must be mirrored here. Equal objects must
            // hash alike, and null and empty strings both contribute 0. XOR lets identical values
            // in two fields cancel out, which only adds collisions. The hash reads mutable
            // properties, so changing a field while the instance sits in a hash-based collection
            // makes it unfindable. String hashes are not meant to be persisted.
            return
                Id.GetHashCode() ^
                (string.IsNullOrEmpty(ConnectionName) ? 0 : ConnectionName.GetHashCode()) ^
                (string.IsNullOrEmpty(AccessUrl) ? 0 : AccessUrl.GetHashCode()) ^
                (string.IsNullOrEmpty(ClientId) ? 0 : ClientId.GetHashCode()) ^
                (string.IsNullOrEmpty(ClientSecret) ? 0 : ClientSecret.GetHashCode()) ^
                (string.IsNullOrEmpty(StoreClientSecret) ? 0 : StoreClientSecret.GetHashCode()) ^
                UpdateClientSecret.GetHashCode() ^
                (string.IsNullOrEmpty(RCCertificateData) ? 0 : RCCertificateData.GetHashCode()) ^
                (string.IsNullOrEmpty(RCKeyData) ? 0 : RCKeyData.GetHashCode()) ^
                (string.IsNullOrEmpty(GrantType) ? 0 : GrantType.GetHashCode()) ^
                (string.IsNullOrEmpty(Issuer) ? 0 : Issuer.GetHashCode()) ^
                (string.IsNullOrEmpty(Aliases) ? 0 : Aliases.GetHashCode());
        }
    }
}
