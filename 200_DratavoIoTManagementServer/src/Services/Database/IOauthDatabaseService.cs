using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.Protocols.Stacks.Rest.Utilities;
using Dratavo.IoT.ManagementServer.Database;

namespace Dratavo.IoT.ManagementServer.Services.Database
{
    /// <summary>
    /// OAuth authorization records kept for REST protocol adapters. Adding a record also yields a
    /// request id through an out parameter. That id is later used to fetch the record, and the
    /// stored record id is used to save the token response.
    /// </summary>
    public interface IOauthDatabaseService
    {
        /// <summary>
        /// Add Oauth info to database.
        /// </summary>
        /// <param name="dbContext">The database contexxt</param>
        /// <param name="restApiProtocolDef">Rest api protocol def entity.</param>
        /// <param name="protocolId">Protocol id.</param>
        /// <param name="protocolAdapterId">Protocol adapter id</param>
        /// <param name="authorizationUri">Authorization uri</param>
        /// <param name="userId">User id</param>
        /// <param name="requestId">output the request id of the new OauthInfo entry</param>
        /// <returns>Generate and return the OauthInfo</returns>
        OauthInfo AddOauthInfo(ApplicationDbContext dbContext, RestAPI restApiProtocolDef,
            int protocolId, int protocolAdapterId, string authorizationUri, int? userId, out int requestId);

        /// <summary>
        /// Get authorization request detail by oauth request id.
        /// </summary>
        /// <param name="applicationDbContext">The database contexxt</param>
        /// <param name="requestId">The(protocol adapter) assigned internal request id of this Oauth process</param>
        /// <returns>Return the found OauthInfo</returns>
        OauthInfo GetAuthorizationRequestByOauthRequestId(ApplicationDbContext applicationDbContext, int requestId);

        /// <summary>
        /// Update Oauth info with authentication response.
        /// </summary>
        void UpdateAuthenticationResponseInfo(ApplicationDbContext applicationDbContext, int oauthId, string accessToken, string tokenType, int expiresIn, string refreshToken);
    }
}
