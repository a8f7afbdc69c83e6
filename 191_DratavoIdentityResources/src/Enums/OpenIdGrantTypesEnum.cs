using System.Runtime.Serialization;

namespace Dratavo.Identity.Resources.Enums
{
    /// <summary>
    /// Open Id Grant Types.
    /// </summary>
    public enum OpenIdGrantTypesEnum
    {
        /// <summary>
        /// The grant type used for client credentials authentication.
        /// </summary>
        [EnumMember(Value = "client_credentials")]
        CLIENTCREDENTIALS = 1,

        /// <summary>
        /// The grant type used for token exchange.
        /// </summary>
        [EnumMember(Value = "urn:ietf:params:oauth:grant-type:token-exchange")]
        TOKENEXCHANGE = 2,

        /// <summary>
        /// OAuth 2.0 Authorization Code Grant flow.
        /// </summary>
        [EnumMember(Value = "authorization_code")]
        AUTHORIZATIONCODE = 3,
    }
}
