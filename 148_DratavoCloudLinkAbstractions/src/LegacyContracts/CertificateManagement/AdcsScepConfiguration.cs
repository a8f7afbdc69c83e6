using System.Runtime.Serialization;

namespace Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement
{
    /// <summary>
    /// Represents the configuration required to use the Simple Certificate Enrolment Protocol (SCEP).
    /// </summary>
    [DataContract]
    public class AdcsScepConfiguration
    {
        /// <summary>
        /// Gets or sets the service address.
        /// </summary>
        /// <value>The service address.</value>
        [DataMember]
        public string ServiceAddress { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance use client.
        /// </summary>
        /// <value><c>true</c> if this instance use client; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool UseClient { get; set; }

        /// <summary>
        /// Gets or sets the retry timeout.
        /// </summary>
        /// <value>The retry timeout.</value>
        [DataMember]
        public int RetryTimeout { get; set; }

        /// <summary>
        /// Gets or sets the maximum retries.
        /// </summary>
        /// <value>The maximum retries.</value>
        [DataMember]
        public int MaxRetries { get; set; }

        /// <summary>
        /// Gets or sets the challenge address.
        /// </summary>
        /// <value>The challenge address.</value>
        [DataMember]
        public string ChallengeAddress { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [use static challenge].
        /// </summary>
        /// <value>
        /// <c>true</c> if [use static challenge]; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool UseStaticChallenge { get; set; }

        /// <summary>
        /// Gets or sets the static challenge.
        /// </summary>
        /// <value>The static challenge.</value>
        [DataMember]
        public string StaticChallenge { get; set; }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // A null argument is never equal.
            if (ReferenceEquals(obj, null))
            {
                return false;
            }

            // Same instance is equal without comparing members.
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // A different type becomes null through "as", so the typed overload returns false.
            return Equals(obj as AdcsScepConfiguration);
        }

        /// <inheritdoc />
        public bool Equals(AdcsScepConfiguration other)
        {
            // Null other is never equal.
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            // Reference identity short-circuits to true.
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Every one of the seven members is compared. Changing either the retry settings or
            // the challenge settings makes two configurations unequal.
            return Equals(other.ServiceAddress, ServiceAddress) &&
                   other.UseClient.Equals(UseClient) &&
                   other.RetryTimeout == RetryTimeout &&
                   other.MaxRetries == MaxRetries &&
                   Equals(other.ChallengeAddress, ChallengeAddress) &&
                   other.UseStaticChallenge.Equals(UseStaticChallenge) &&
                   Equals(other.StaticChallenge, StaticChallenge);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Overflow wraps instead of throwing during the multiply-and-xor chain.
            unchecked
            {
                // A null string contributes 1. The integers RetryTimeout and MaxRetries are xored
                // in directly as their own values.
                var hashCode = (ServiceAddress != null ? ServiceAddress.GetHashCode() : 1);
                hashCode = (hashCode * 397) ^ UseClient.GetHashCode();
                hashCode = (hashCode * 397) ^ RetryTimeout;
                hashCode = (hashCode * 397) ^ MaxRetries;
                hashCode = (hashCode * 397) ^ (ChallengeAddress != null ? ChallengeAddress.GetHashCode() : 1);
                hashCode = (hashCode * 397) ^ UseStaticChallenge.GetHashCode();
                hashCode = (hashCode * 397) ^ (StaticChallenge != null ? StaticChallenge.GetHashCode() : 1);
                return hashCode;
            }
        }
    }
}
