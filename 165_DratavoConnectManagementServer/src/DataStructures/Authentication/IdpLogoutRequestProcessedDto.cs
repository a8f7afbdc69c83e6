namespace Dratavo.Connect.ManagementServer.DataStructures.Authentication;

/// <summary>
///     Represents a response after processing a logout request from IdP
/// </summary>
public class IdpLogoutRequestProcessedDto
{
    /// <summary>
    ///     HTML content of iframe with no-js image inside
    /// </summary>
    public string? NoJsHtml { get; set; }

    /// <summary>
    ///     Logout request SessionIndex field
    /// </summary>
    public string? SessionIndex { get; set; }

    /// <summary>
    ///     Issuer of LogoutRequest / LogoutResponse
    /// </summary>
    public string? Issuer { get; set; }
}
