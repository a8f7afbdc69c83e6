namespace Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests
{
    /// <summary>
    /// Represents the request for single sign on authentication.
    /// </summary>
    public class SsoAuthenticationRequest : AuthenticateRequest
    {
    }
}
