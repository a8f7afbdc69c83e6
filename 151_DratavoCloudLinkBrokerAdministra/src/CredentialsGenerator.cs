using System.Security.Cryptography;
using System.Text;

namespace Dratavo.CloudLink.Broker.Administration;

/// <summary>
///     Generates the token-client credentials of a new broker.
/// </summary>
internal static class CredentialsGenerator
{
    /// <summary>
    ///     A random client id and secret, and the secret's hash as the token server stores it
    ///     (base64 SHA-256).
    /// </summary>
    public static (string ClientId, string ClientSecret, string SecretHash) Generate()
    {
        var clientId = Guid.NewGuid().ToString("N");
        var clientSecret = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
        var secretHash = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(clientSecret)));
        return (clientId, clientSecret, secretHash);
    }
}
