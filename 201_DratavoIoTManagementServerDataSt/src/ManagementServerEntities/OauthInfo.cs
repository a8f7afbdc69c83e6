/*
 * Database entity holding OAuth settings and tokens: authorization and token endpoints, client id
 * and secret, access and refresh tokens, token type, redirect URL and expiry, tied to a protocol,
 * a protocol adapter and an optional user.
 */
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities
{
    public class OauthInfo : IDatabaseEntity
    {
        public int Id { get; set; }

        public string AuthorizationUri { get; set; }

        public string ClientId { get; set; }

        public string Secret { get; set; }

        public string TokenUri { get; set; }

        public string RefereshToken { get; set; }

        public int OauthRequestId { get; set; }

        public int ProtocolId { get; set; }

        public int ProtocolAdapterId { get; set; }

        public string AccessToken { get; set; }

        public string TokenType { get; set; }

        public string RedirectUrl { get; set; }

        public int ExpiresIn { get; set; }

        /// <summary>
        /// UserId is nullable, so an entry need not belong to a user, unlike its required protocol
        /// and adapter ids.
        /// </summary>
        public int? UserId { get; set; }

        public virtual ProtocolDefinition Protocol { get; set; }
        public virtual ProtocolAdapter ProtocolAdapter { get; set; }
        public virtual SecurityUser User { get; set; }
    }
}
