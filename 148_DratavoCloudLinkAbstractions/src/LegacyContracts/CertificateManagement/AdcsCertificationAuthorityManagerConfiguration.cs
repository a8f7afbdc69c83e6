using System;
using System.Runtime.Serialization;

namespace Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement
{
    /// <summary>
    /// Represents the configuration to be used to establish a connection to a certification authority using the Active Directory Certificate Services (ADCS) protocol.
    /// </summary>
    [DataContract]
    public class AdcsCertificationAuthorityManagerConfiguration
    {
        /// <summary>
        /// Gets the profile, which is the identifier of this service registry.
        /// </summary>
        /// <value>The profile.</value>
        [DataMember]
        public string Profile { get; set; }

        /// <summary>
        /// Gets or sets the root certificate to be stored in the certificate store.
        /// </summary>
        /// <value>The root certificate.</value>
        [DataMember]
        public byte[] RootCertificate { get; set; }

        /// <summary>
        /// Gets or sets the enrollment agent certificate to be used to get
        /// certificates on behave of another user.
        /// </summary>
        /// <value>The enrollment agent certificate.</value>
        [DataMember]
        public byte[] EnrollmentAgentCertificate { get; set; }

        /// <summary>
        /// Gets or sets the unique characteristic.
        /// </summary>
        /// <value>The unique characteristic.</value>
        [DataMember]
        public Guid UniqueCharacteristic { get; set; }

        /// <summary>
        /// Gets or sets the ADCS configuration.
        /// </summary>
        /// <value>The ADCS configuration.</value>
        [DataMember]
        public AdcsConfiguration AdcsConfiguration { get; set; }

        /// <summary>
        /// Gets or sets configuration to request certificates using ADCS protocol.
        /// </summary>
        /// <value>
        /// The scep configuration.
        /// </value>
        [DataMember]
        public AdcsScepConfiguration AdcsScepConfiguration { get; set; }

        /// <summary>
        /// Gets or sets the user credentials certificate.
        /// </summary>
        /// <value>The user credentials certificate.</value>
        [DataMember]
        public byte[] UserCredentialsCertificate { get; set; }

        /// <summary>
        /// Gets or sets the password for the user credentials certificate.
        /// </summary>
        /// <value>
        /// The user credentials certificate password.
        /// </value>
        [DataMember]
        public string UserCredentialsCertificatePassword { get; set; }

        /// <summary>
        /// Gets or sets the certificate password for the enrollment agent.
        /// </summary>
        /// <value>
        /// The enrollment agent certificate password.
        /// </value>
        [DataMember]
        public string EnrollmentAgentCertificatePassword { get; set; }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // A null argument is never equal. This check also keeps the typed overload below from
            // being reached with null.
            if (obj is null)
            {
                return false;
            }

            // Same instance is equal, so the member-by-member comparison is skipped.
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // A non-matching type becomes null through "as", and the typed overload then returns
            // false.
            return Equals(obj as AdcsCertificationAuthorityManagerConfiguration);
        }

        /// <inheritdoc />
        public bool Equals(AdcsCertificationAuthorityManagerConfiguration other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Equality covers Profile, the three certificate byte arrays (compared with
            // IsEqualTo), and the ADCS and SCEP configurations. UniqueCharacteristic and both
            // certificate passwords are left out, so two instances that differ only in those are
            // equal.
            return Equals(other.Profile, Profile) &&
                   other.RootCertificate.IsEqualTo(RootCertificate) &&
                   other.EnrollmentAgentCertificate.IsEqualTo(EnrollmentAgentCertificate) &&
                   Equals(other.AdcsConfiguration, AdcsConfiguration) &&
                   Equals(other.AdcsScepConfiguration, AdcsScepConfiguration) &&
                   other.UserCredentialsCertificate.IsEqualTo(UserCredentialsCertificate);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // The unchecked block lets the multiply-and-xor chain wrap around on overflow instead
            // of throwing.
            unchecked
            {
                // A null member contributes 1. For example, if Profile is null, the seed is 1, and
                // the next step gives (1 * 397) ^ the RootCertificate term.
                var hashCode = (Profile != null ? Profile.GetHashCode() : 1);
                hashCode = (hashCode * 397) ^ GetBytesHashCode(RootCertificate);
                hashCode = (hashCode * 397) ^ GetBytesHashCode(EnrollmentAgentCertificate);
                hashCode = (hashCode * 397) ^ (AdcsConfiguration != null ? AdcsConfiguration.GetHashCode() : 1);
                hashCode = (hashCode * 397) ^ (AdcsScepConfiguration != null ? AdcsScepConfiguration.GetHashCode() : 1);
                hashCode = (hashCode * 397) ^ GetBytesHashCode(UserCredentialsCertificate);
                return hashCode;
            }
        }

        private static int GetBytesHashCode(byte[] bytes)
        {
            unchecked
            {
                var hash = 1;
                if (bytes != null)
                {
                    foreach (var b in bytes)
                    {
                        hash = (hash * 31) + b;
                    }
                }

                return hash;
            }
        }
    }
}
