using System.Collections.Generic;

namespace Dratavo.Scim.Models
{
    /// <summary>
    /// Class which holds the User Context.
    /// </summary>
    public sealed class ScimUserContext
    {
        /// <summary>
        /// ClientId.
        /// </summary>
        public string ClientId { get;  }

        /// <summary>
        /// UserId.
        /// </summary>
        public string UserId { get; }

        /// <summary>
        /// User Claims.
        /// </summary>
        public Dictionary<string, string> Claims { get; }
       
        /// <summary>
        /// Constructor to set the user context.
        /// </summary>
        /// <param name="clientId">Oauth2 service client.</param>
        /// <param name="userId">UserId of the requesting user.</param>
        /// <param name="claims">Client application claims.</param>
        public ScimUserContext(string clientId, string userId, Dictionary<string, string> claims)
        {
            // The claims dictionary is stored as given, with no copy, so later changes by the
            // caller show through this context.
            ClientId = clientId;
            UserId = userId;
            Claims = claims;
        }
    }
}
