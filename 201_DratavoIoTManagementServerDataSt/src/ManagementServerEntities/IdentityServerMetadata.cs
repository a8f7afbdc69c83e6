namespace Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities
{
    public class IdentityServerMetadata : IDatabaseEntity
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public int Id { get; set; }
        public string EntityId { get; set; }
        public string SSOLoginUrl { get; set; }
        public string SSOLogoutUrl { get; set; }
        /// <summary>
        /// Stores the identity provider's signing certificate as Base64 text rather than raw bytes.
        /// </summary>
        public string IDPSigningCertificateBase64 { get; set; }
    }
}
