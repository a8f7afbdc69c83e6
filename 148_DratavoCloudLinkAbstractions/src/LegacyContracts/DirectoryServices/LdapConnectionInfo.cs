namespace Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices
{
    using System;
    using System.Runtime.Serialization;

    using Schemas;

    /// <summary>
    /// A class that contains all the connectivity information required for a Ldap agent.
    /// </summary>
    [DataContract]
    public class LdapConnectionInfo
    {
        /// <summary>
        /// Gets or sets the server.
        /// </summary>
        [DataMember]
        public string Server { get; set; }

        /// <summary>
        /// Gets or sets the unique characteristic for Ldap.
        /// </summary>
        [DataMember]
        public Guid UniqueCharacteristic { get; set; }

        /// <summary>
        /// Gets or sets the port.
        /// </summary>
        [DataMember]
        public int Port { get; set; }

        /// <summary>
        /// Gets or sets the provider type.
        /// </summary>
        [DataMember]
        public ContextProviderType ProviderType { get; set; }

        /// <summary>
        /// Gets or sets the encryption type.
        /// </summary>
        [DataMember]
        public EncryptionType EncryptionType { get; set; }

        /// <summary>
        /// Gets or sets the authentication type.
        /// </summary>
        [DataMember]
        public AuthenticationType AuthenticationType { get; set; }

        /// <summary>
        /// Gets or sets the user credential.
        /// </summary>
        [DataMember]
        public UserCredential UserCredential { get; set; }

        /// <summary>
        /// Gets or sets the root container.
        /// </summary>
        [DataMember]
        public string RootContainer { get; set; }

        /// <summary>
        /// Gets or sets a value depending on whether untrusted certificates are allowed or not.
        /// </summary>
        [DataMember]
        public bool AcceptUntrustedCertificate { get; set; }

        /// <summary>
        /// Gets or sets the ldap schema.
        /// </summary>
        [DataMember]
        public Schema Schema { get; set; }

        /// <summary>
        /// Gets Or sets the referral chase property
        /// </summary>
        [DataMember]
        public bool FollowReferrals { get; set; }

        /// <summary>
        /// Gets Or sets the static referral chase property
        /// </summary>
        [DataMember]
        public bool FollowStaticReferrals { get; set; }

        /// <summary>
        /// Equality needs the exact type LdapConnectionInfo, so a derived instance never matches.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Null is never equal.
            if (obj == null)
            {
                return false;
            }

            // Same instance, so skip the field comparison.
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Exact type check, so equality stays symmetric with derived types.
            if (obj.GetType() != typeof(LdapConnectionInfo))
            {
                return false;
            }

            // The type check above makes this cast safe.
            return this.Equals((LdapConnectionInfo)obj);
        }

        /// <summary>
        /// Covers the same nine members as Equals; UniqueCharacteristic, FollowReferrals and
        /// FollowStaticReferrals are left out, so instances that differ only in those share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return ((((((((this.Server != null ? this.Server.GetHashCode() : 1) * 397 ^ this.Port) * 397 ^ this.ProviderType.GetHashCode()) * 397 ^ this.EncryptionType.GetHashCode()) * 397 ^ this.AuthenticationType.GetHashCode()) * 397 ^ (this.UserCredential != null ? this.UserCredential.GetHashCode() : 1)) * 397 ^ (this.RootContainer != null ? this.RootContainer.GetHashCode() : 1)) * 397 ^ this.AcceptUntrustedCertificate.GetHashCode()) * 397 ^ (this.Schema != null ? this.Schema.GetHashCode() : 1);
        }

        /// <summary>
        /// Compares server, port, provider, encryption, authentication, credential, root container,
        /// certificate trust flag and schema; UniqueCharacteristic and both referral flags play no
        /// part.
        /// </summary>
        public bool Equals(LdapConnectionInfo other)
        {
            // Null is never equal.
            if (other == null)
            {
                return false;
            }

            // Same instance, so skip the field comparison.
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Enum values go through object.Equals and are boxed; the credential and the schema
            // use their own Equals overrides.
            return Equals(other.Server, this.Server) &&
                   other.Port == this.Port &&
                   Equals(other.ProviderType, this.ProviderType) &&
                   Equals(other.EncryptionType, this.EncryptionType) &&
                   Equals(other.AuthenticationType, this.AuthenticationType) &&
                   Equals(other.UserCredential, this.UserCredential) &&
                   Equals(other.RootContainer, this.RootContainer) &&
                   other.AcceptUntrustedCertificate.Equals(this.AcceptUntrustedCertificate) &&
                   Equals(other.Schema, this.Schema);
        }
    }
}
