using Dratavo.Identity.Resources.Enums;

namespace Dratavo.Identity.Resources.Model
{
    /// <summary>
    /// A request to the token endpoint: address, client credentials and how to send them, and the form parameters.
    /// </summary>
    public class AuthorizationRequest
    {
        public string Address { get; private set; }

        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public ClientCredentialsTypes ClientCredentialType { get; set; }

        public BasicAuthenticationHeaderTypes BasicAuthenticationHeaderType { get; set; }

        public Dictionary<string, string> Parameters { get; set; } = new Dictionary<string, string>();

        public void SetAddress(string address)
        {
            Address = address;
        }

        /// <summary>
        /// A copy with its own parameter dictionary, so parameters added to it leave this request unchanged.
        /// </summary>
        public AuthorizationRequest Clone()
        {
            return new AuthorizationRequest
            {
                Address = Address,
                ClientId = ClientId,
                ClientSecret = ClientSecret,
                ClientCredentialType = ClientCredentialType,
                BasicAuthenticationHeaderType = BasicAuthenticationHeaderType,
                Parameters = new Dictionary<string, string>(Parameters)
            };
        }
    }
}
