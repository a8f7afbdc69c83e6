namespace Dratavo.HelpDesk.Framework.Security.Models
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The answer of an OAuth token endpoint.
    /// </summary>
    [DataContract]
    public class JsonWebTokenResponse
    {
        [DataMember(Name = "access_token")]
        public string Token { get; set; }

        [DataMember(Name = "refresh_token")]
        public string RefreshToken { get; set; }

        /// <summary>
        /// Lifetime in seconds. An answer without expires_in leaves it 0.
        /// </summary>
        [DataMember(Name = "expires_in")]
        public int ExpiresInSeconds { get; set; }
    }
}
