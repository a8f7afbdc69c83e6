using System;
using System.Globalization;
using Dratavo.DirectoryServices.Model.Schemas;

namespace Dratavo.DirectoryServices.Model
{
    /// <summary>
    /// Represents connection information.
    /// </summary>
    public class LdapConnectionInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LdapConnectionInfo"/> class.
        /// </summary>
        /// <param name="server">The LDAP server address.</param>
        /// <param name="port">The server port.</param>
        /// <param name="encryptionType">The encryption settings.</param>
        /// <param name="acceptUntrustedCertificate">If it is 'false' and server has an invalid SSL certificate then it doesn't connect the Ldap server.
        /// If 'true' then it accepts the certificate.</param>
        /// <param name="authenticationType">The authentication type.</param>
        /// <param name="userCredential">The credential for ldap binding.</param>
        /// <param name="rootContainer">The root container. (Optional)</param>
        /// <param name="providerType">The provider type.</param>
        /// <param name="schema">The schema. (optional)</param>
        /// <param name="cloudLinkId">Clould service type (Optional).</param>
        /// <param name="followReferrals">Specify if it (enable/disable) should follow referrals.(Optional)</param>
        /// <param name="followStaticReferrals">Specify if it should follow static reffarals.</param>
        /// <param name="azureApplicationId">Azure Application Id.</param>
        /// <param name="azureGraphApiAddress">Azure Graph API Address.</param>
        public LdapConnectionInfo(
            string server,
            int port,
            EncryptionType encryptionType,
            bool acceptUntrustedCertificate,
            AuthenticationType authenticationType,
            UserCredential userCredential,
            string rootContainer,
            ContextProviderType providerType,
            Schema schema,
            int? cloudLinkId,
            bool followReferrals,
            bool followStaticReferrals,
            int? azureApplicationId,
            string azureGraphApiAddress)
        {
            // When an Azure application id is set, server, port and credential are not checked at
            // all; only the Graph API address is required.
            if (azureApplicationId is null)
            {
                if (string.IsNullOrWhiteSpace(server))
                {
                    throw new ArgumentException("Invalid server name.", nameof(server));
                }
                // Valid range is 1 to 65535; 0 and negative values throw.
                if (port <= 0 || port > 65535)
                {
                    throw new ArgumentOutOfRangeException(nameof(port), port, "The port number must be a positive number between 1 and 65535.");
                }
                // Any authentication type other than None needs a credential, or construction
                // fails.
                if (authenticationType != AuthenticationType.Anonymous && userCredential == null)
                {
                    var message = string.Format(CultureInfo.InvariantCulture, "User credentials must be specified for authentication type '{0}'.", authenticationType);
                    throw new ArgumentNullException(nameof(userCredential), message);
                }
            }
            else
            {
                if (string.IsNullOrWhiteSpace(azureGraphApiAddress))
                {
                    // The error names the server parameter even though the Graph API address is
                    // the value that failed.
                    throw new ArgumentException("Invalid Azure Graph Api Address.", nameof(server));
                }
            }

            // Null or blank server values are kept as given; the Azure path allows them. Other
            // values are trimmed.
            Server = string.IsNullOrWhiteSpace(server) ? server : server.Trim();
            Port = port;
            ProviderType = providerType;
            EncryptionType = encryptionType;
            AuthenticationType = authenticationType;
            UserCredential = userCredential;
            // A blank root container becomes null, so callers only need to test for null.
            RootContainer = string.IsNullOrWhiteSpace(rootContainer) ? null : rootContainer.Trim();
            AcceptUntrustedCertificate = acceptUntrustedCertificate;
            Schema = schema;
            CloudLinkId = cloudLinkId;
            FollowReferrals = followReferrals;
            FollowStaticReferrals = followStaticReferrals;
            AzureApplicationId = azureApplicationId;
            AzureGraphApiAddress = azureGraphApiAddress;
        }

        /// <summary>
        /// Gets the LDAP server address.
        /// </summary>
        /// <value>The LDAP server address.</value>
        public string Server { get; }

        /// <summary>
        /// Gets the server port.
        /// </summary>
        /// <value>The server port.</value>
        public int Port { get; }

        /// <summary>
        /// Gets the provider type.
        /// </summary>
        /// <value>The provider type.</value>
        public ContextProviderType ProviderType { get; }

        /// <summary>
        /// Gets the encryption status.
        /// </summary>
        /// <value>The encryption status.</value>
        public EncryptionType EncryptionType { get; }

        /// <summary>
        /// Gets the authentication type.
        /// </summary>
        /// <value>The authentication type.</value>
        public AuthenticationType AuthenticationType { get; }

        /// <summary>
        /// Gets or sets the GUID value of the connection.
        /// </summary>
        public Guid UniqueCharacteristic { get; set; }

        /// <summary>
        /// Gets the user credential.
        /// </summary>
        public UserCredential UserCredential { get; }

        /// <summary>
        /// Gets the root container.
        /// </summary>
        public string RootContainer { get; }

        /// <summary>
        /// Gets whether SSL server certificates will be accepted no matter where it's been issued from.
        /// </summary>
        /// <value><c>true</c> if SSL server certificates will be accepted no matter where it's been issued from otherwise, <c>false</c>.</value>
        public bool AcceptUntrustedCertificate { get; }

        /// <summary>
        /// Gets the schema.
        /// </summary>
        public Schema Schema { get; }

        /// <summary>
        /// Gets is cloud service in use, if yes which type of the service is in use.
        /// </summary>
        public int? CloudLinkId { get; }

        /// <summary>
        /// Gets to follow referrals.
        /// </summary>
        public bool FollowReferrals { get; }

        /// <summary>
        /// Gets to follow referrals for static groups.
        /// </summary>
        public bool FollowStaticReferrals { get; }

        /// <summary>
        /// Gets the Azure application identifier.
        /// </summary>
        public int? AzureApplicationId { get; }

        /// <summary>
        /// Gets the Graph Api address of Azure service.
        /// </summary>
        public string AzureGraphApiAddress { get; }

        /// <summary>
        /// Retrieves a <see cref="string"/> representation of the instance.
        /// </summary>
        /// <returns>A <see cref="string"/> representation of the instance.</returns>
        public override string ToString()
        {
            // Produces "host:port", e.g. "ldap.local:389"; the credential is left out.
            return string.Format(CultureInfo.InvariantCulture, "{0}:{1}", Server, Port);
        }
    }
}
