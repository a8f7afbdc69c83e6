using System;
using System.Runtime.Serialization;

namespace Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement
{
    /// <summary>
    /// Represents the configuration to be used to establish a connection to a certification authority using the
    /// EJBCA CA using the EST protocol.
    /// </summary>
    public class EstConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EstConfiguration" /> class.
        /// </summary>
        public EstConfiguration()
        {
            // New instances default to registration authority mode. A deserializer that skips
            // constructors leaves Mode at the enum's default value instead.
            Mode = EjbcaEstOperationMode.RegistrationAuthority;
        }

        /// <summary>
        /// Gets or sets the unique characteristic.
        /// </summary>
        /// <value>The unique characteristic.</value>
        [DataMember]
        public Guid UniqueCharacteristic { get; set; }

        /// <summary>
        /// Gets or sets the operational mode.
        /// </summary>
        /// <value>The operational mode.</value>
        [DataMember]
        public EjbcaEstOperationMode Mode { get; set; }

        /// <summary>
        /// Gets or sets the type of the authentication.
        /// </summary>
        /// <value>The type of the authentication.</value>
        [DataMember]
        public EjbcaRaAuthenticationType AuthenticationType { get; set; }

        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        [DataMember]
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the certificate.
        /// </summary>
        /// <value>The certificate.</value>
        [DataMember]
        public byte[] Certificate { get; set; }

        /// <summary>
        /// Gets or sets the certificate password.
        /// </summary>
        /// <value>The certificate password.</value>
        public string CertiticatePassword { get; set; }

        /// <summary>
        /// Gets or sets the service URL.
        /// </summary>
        /// <value>The service URL.</value>
        [DataMember]
        public Uri ServiceUrl { get; set; }

        /// <summary>
        /// Gets or sets the alias set inside Ejbca Certificate Authority
        /// This is of the form of &lt;Host Name&gt;_&lt;Certificate Authority Name&gt;
        /// </summary>
        /// <value>The alias.</value>
        [DataMember]
        public string Alias { get; set; }
    }
}
