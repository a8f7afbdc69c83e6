// Stand-in for Dratavo.IdentityServer4 (IdentityServer4 4.x options): the token server's options.
using System.Collections.Generic;
using Microsoft.IdentityModel.Tokens;

namespace Dratavo.IdentityServer4.Configuration
{
    public class IdentityServerOptions
    {
        /// <summary>
        /// The "typ" header of issued access tokens.
        /// </summary>
        public string AccessTokenJwtType { get; set; } = "at+jwt";

        /// <summary>
        /// Issuer written into tokens; null: the request's scheme and host.
        /// </summary>
        public string IssuerUri { get; set; }

        internal SigningCredentials SigningCredential { get; set; }

        internal List<SecurityKey> ValidationKeys { get; } = new List<SecurityKey>();

        internal List<Models.ApiResource> ApiResources { get; } = new List<Models.ApiResource>();

        internal List<Models.ApiScope> ApiScopes { get; } = new List<Models.ApiScope>();
    }
}
