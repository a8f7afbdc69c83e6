using System;
using Dratavo.DirectoryServices.Model.Schemas;

namespace Dratavo.DirectoryServices.Model
{
    /// <summary>
    /// Represents connection information.
    /// </summary>
    public sealed class LdapConnectionData : LdapConnectionInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LdapConnectionData"/> class.
        /// </summary>
        /// <param name="id">The connection settings ID.</param>
        /// <param name="name">The connection name.</param>
        /// <param name="server">The LDAP server address.</param>
        /// <param name="port">The server port.</param>
        /// <param name="encryptionType">The encryption settings.</param>
        /// <param name="acceptUntrustedCertificate">If it is 'false' and server has an invalid SSL certificate then it doesn't connect the Ldap server.
        /// If 'true' then it accepts the certificate.</param>
        /// <param name="authenticationType">The authentication type.</param>
        /// <param name="userCredential">The bind credential.</param>
        /// <param name="rootContainer">The root container. (Optional)</param>
        /// <param name="providerType">The provider type.</param>
        /// <param name="schema">The schema. (Optional)</param>
        /// <param name="cloudLinkId">Clould service type (Optional).</param>
        /// <param name="followReferrals">Specify if it (enable/disable) should follow referrals.(Optional)</param>
        /// <param name="followStaticReferrals">Specify if it should follow static reffarals.</param>
        /// <param name="azureApplicationId">Azure Application Id.</param>
        /// <param name="azureGraphApiAddress">Azure Graph API Address.</param>
        public LdapConnectionData(
            int id,
            string name,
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
            : base(server, port, encryptionType, acceptUntrustedCertificate, authenticationType, userCredential, rootContainer, providerType, schema, cloudLinkId, followReferrals, followStaticReferrals, azureApplicationId, azureGraphApiAddress)
        {
            // Id and Name are assigned before the port check, but a failed check throws, so no
            // partly built object escapes.
            Id = id;
            Name = name;
            // Port 0 passes this check. The base constructor, which runs first, already rejects 0
            // unless an Azure application id is given, so this check only widens what the Azure
            // path allows.
            if (port < 0 || port > 65535)
            {
                throw new ArgumentException("Invalid port number", nameof(port));
            }
        }

        /// <summary>
        /// Gets the connection settings ID.
        /// </summary>
        /// <value>The connection settings ID.</value>
        public int Id { get; internal set; }

        /// <summary>
        /// Gets the connection name.
        /// </summary>
        /// <value>The connection name.</value>
        public string Name { get; }
    }
}
