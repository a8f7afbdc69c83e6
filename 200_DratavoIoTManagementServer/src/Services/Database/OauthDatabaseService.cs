/*
 * Persists OAuth state for a REST protocol adapter through the caller's EF Core context.
 * AddOauthInfo creates a row holding the client settings and a fresh request id, which the caller
 * gets back through the out parameter. GetAuthorizationRequestByOauthRequestId later finds that
 * row by the request id, and UpdateAuthenticationResponseInfo writes the token response onto it by
 * primary key. Each write commits immediately with SaveChanges.
 */
namespace Dratavo.IoT.ManagementServer.Services.Database
{
    using ManagementServer.Database;
    using DataStructures.ManagementServerEntities;
    using Microsoft.EntityFrameworkCore;
    using Protocols.Stacks.Rest.Utilities;
    using System.Linq;
    using Utilities;

    /// <summary>
    /// OauthDatabaseService
    /// </summary>
    public class OauthDatabaseService : IOauthDatabaseService
    {
        /// <summary>
        /// Add Oauth data.
        /// </summary>
        public OauthInfo AddOauthInfo(ApplicationDbContext dbContext, RestAPI restApiProtocolDef, int protocolId,
            int protocolAdapterId, string authorizationUri, int? userId, out int requestId)
        {
            var oauthData = new OauthInfo();

            // The id is assigned to the out parameter before anything else, so the caller receives
            // it even if SaveChanges later throws.
            requestId = (int)RequestIdHelper.GetNextRequestId();
            oauthData.Secret = restApiProtocolDef.OAuthSecret;
            oauthData.ClientId = restApiProtocolDef.OAuthApiKey;
            oauthData.RedirectUrl = restApiProtocolDef.OAuthRedirectUrl;
            oauthData.ProtocolId = protocolId;
            oauthData.ProtocolAdapterId = protocolAdapterId;
            oauthData.OauthRequestId = requestId;
            oauthData.AuthorizationUri = authorizationUri;
            oauthData.UserId = userId;

            dbContext.OauthInfo.Add(oauthData);

            // Saving here commits every pending change tracked by the shared context, not just
            // this row.
            dbContext.SaveChanges();

            return oauthData;
        }

        /// <summary>
        /// GetOauthInfoRecord
        /// </summary>
        public OauthInfo GetAuthorizationRequestByOauthRequestId(ApplicationDbContext applicationDbContext, int requestId) => applicationDbContext.OauthInfo
                    .Where(c => c.OauthRequestId == requestId).ToList()
                    .FirstOrDefault();


        /// <summary>
        /// UpdateAuthenticationResponseInfo
        /// </summary>
        public void UpdateAuthenticationResponseInfo(ApplicationDbContext applicationDbContext,
            int oauthId, string accessToken, string tokenType,
            int expiresIn, string refreshToken)
        {
            // Find checks entities already tracked by this context before querying; an unknown id
            // leaves the database unchanged and raises no error.
            var oauthRecord = applicationDbContext.OauthInfo.Find(oauthId);
            if (oauthRecord is not null)
            {
                oauthRecord.AccessToken = accessToken;
                oauthRecord.TokenType = tokenType;
                oauthRecord.RefereshToken = refreshToken;
                oauthRecord.ExpiresIn = expiresIn;
                applicationDbContext.SaveChanges();
            }
        }
    }
}
