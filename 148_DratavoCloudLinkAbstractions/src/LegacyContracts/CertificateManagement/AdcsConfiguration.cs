using System.Runtime.Serialization;

namespace Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement
{
    /// <summary>
    /// Represents the configuration to be used to establish a connection to an ADCS service.
    /// </summary>
    [DataContract]
    public class AdcsConfiguration
    {
        /// <summary>
        /// Gets or sets the protocol.
        /// </summary>
        /// <value>
        /// The protocol.
        /// </value>
        [DataMember]
        public AdcsProtocol Protocol { get; set; }

        /// <summary>
        /// Gets or sets the name of the server host.
        /// </summary>
        /// <value>
        /// The name of the server host.
        /// </value>
        [DataMember]
        public string ServerHostName { get; set; }

        /// <summary>
        /// Gets or sets the policy service address.
        /// </summary>
        /// <value>
        /// The policy service address.
        /// </value>
        [DataMember]
        public string PolicyServiceAddress { get; set; }

        /// <summary>
        /// Gets or sets the enrolment service address.
        /// </summary>
        /// <value>
        /// The enrolment service address.
        /// </value>
        [DataMember]
        public string EnrolmentServiceAddress { get; set; }

        /// <summary>
        /// Gets or sets the type of the authentication.
        /// </summary>
        /// <value>
        /// The type of the authentication.
        /// </value>
        [DataMember]
        public AdcsAuthenticationType AuthenticationType { get; set; }

        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>
        /// The name of the user.
        /// </value>
        [DataMember]
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        [DataMember]
        public string Password { get; set; }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // A null argument is never equal.
            if (ReferenceEquals(obj, null))
            {
                return false;
            }

            // Same instance short-circuits to true.
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Any other type yields null through "as", and the typed overload returns false.
            return Equals(obj as AdcsConfiguration);
        }

        /// <inheritdoc />
        public bool Equals(AdcsConfiguration other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // All seven members take part, including UserName and Password. The enums are compared
            // by value, and the strings by ordinal equality through object.Equals, which also
            // treats two nulls as equal.
            return Equals(other.Protocol, Protocol) && Equals(other.ServerHostName, ServerHostName) &&
                   Equals(other.PolicyServiceAddress, PolicyServiceAddress) && Equals(other.EnrolmentServiceAddress, EnrolmentServiceAddress) &&
                   Equals(other.AuthenticationType, AuthenticationType) && Equals(other.UserName, UserName) && Equals(other.Password, Password);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Wrapping arithmetic, so large intermediate products do not throw.
            unchecked
            {
                // The enum value seeds the hash directly; a null check is not needed for a value
                // type.
                var hashCode = Protocol.GetHashCode();
                // Each step is (previous * 397) ^ next. A null string contributes 1, so
                // ServerHostName null with Protocol hash 2 gives (2 * 397) ^ 1 = 795.
                hashCode = (hashCode * 397) ^ (ServerHostName != null ? ServerHostName.GetHashCode() : 1);
                hashCode = (hashCode * 397) ^ (PolicyServiceAddress != null ? PolicyServiceAddress.GetHashCode() : 1);
                hashCode = (hashCode * 397) ^ (EnrolmentServiceAddress != null ? EnrolmentServiceAddress.GetHashCode() : 1);
                hashCode = (hashCode * 397) ^ AuthenticationType.GetHashCode();
                hashCode = (hashCode * 397) ^ (UserName != null ? UserName.GetHashCode() : 1);
                hashCode = (hashCode * 397) ^ (Password != null ? Password.GetHashCode() : 1);
                return hashCode;
            }
        }
    }
}
