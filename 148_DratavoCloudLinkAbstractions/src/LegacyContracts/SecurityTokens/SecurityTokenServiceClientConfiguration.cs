namespace Dratavo.CloudLink.Abstractions.LegacyContracts.SecurityTokens
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// A class that contains all the required information to configure a <see cref="ISecurityTokenServiceClient"/>.
    /// </summary>
    [DataContract]
    public class SecurityTokenServiceClientConfiguration
    {
        /// <summary>
        /// Gets or sets the issuer address.
        /// </summary>
        [DataMember]
        public Uri IssuerAddress { get; set; }

        /// <summary>
        /// Gets or sets the target address.
        /// </summary>
        [DataMember]
        public Uri TargetAddress { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="SecurityTokenServiceType"/>.
        /// </summary>
        [DataMember]
        public SecurityTokenServiceType SecurityTokenServiceType { get; set; }

        /// <summary>
        /// Gets or sets the cloudLink id.
        /// </summary>
        [DataMember]
        public int? CloudLinkId { get; set; }

        /// <summary>
        /// Gets or sets the enterprise certificate.
        /// </summary>
        [DataMember]
        public string EnterpriseRootCertificateData { get; set; }

        /// <summary>
        /// Value equality over the five data members, so two configurations with the same data
        /// match.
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

            // A different type casts to null, and the typed overload then returns false.
            return this.Equals(obj as SecurityTokenServiceClientConfiguration);
        }

        /// <summary>
        /// Combines the five fields with the multiply-by-397 and xor pattern; a null or empty
        /// member adds 1. A null CloudLinkId hashes as 1, while Equals compares it as 0.
        /// </summary>
        public override int GetHashCode()
        {
            return (((((((this.CloudLinkId ?? 1) * 397) ^ (this.IssuerAddress != null ? this.IssuerAddress.GetHashCode() : 1)) * 397) ^
                      (this.TargetAddress != null ? this.TargetAddress.GetHashCode() : 1)) * 397) ^
                      (!string.IsNullOrEmpty(this.EnterpriseRootCertificateData) ? this.EnterpriseRootCertificateData.GetHashCode() : 1)) * 397 ^
                      this.SecurityTokenServiceType.GetHashCode();
        }

        /// <summary>
        /// CloudLinkId null and 0 compare equal through GetValueOrDefault; the certificate text is
        /// compared ordinally, so case counts.
        /// </summary>
        private bool Equals(SecurityTokenServiceClientConfiguration other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return this.CloudLinkId.GetValueOrDefault() == other.CloudLinkId.GetValueOrDefault() &&
                   Equals(other.IssuerAddress, this.IssuerAddress) &&
                   Equals(other.TargetAddress, this.TargetAddress) &&
                   string.Equals(other.EnterpriseRootCertificateData, this.EnterpriseRootCertificateData, StringComparison.Ordinal) &&
                   this.SecurityTokenServiceType.Equals(other.SecurityTokenServiceType);
        }
    }
}
