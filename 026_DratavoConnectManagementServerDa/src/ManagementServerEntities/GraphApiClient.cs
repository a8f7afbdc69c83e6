namespace Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities
{
    /// <summary>
    /// Microsoft Graph application credentials of an identity provider (IdentitySettingsId); the secret is stored encrypted.
    /// </summary>
    public class GraphApiClient : IDatabaseEntity
    {
        public int Id { get; set; }

        public int IdentitySettingsId { get; set; }

        public string ReferenceId { get; set; }

        public string Name { get; set; }

        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public string TenantId { get; set; }
    }
}
