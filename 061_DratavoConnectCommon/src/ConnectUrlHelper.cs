namespace Dratavo.Connect.Common;

/// <summary>
/// Builds the address users reach the Connect web console at from the server's host name.
/// </summary>
public static class ConnectUrlHelper
{
    /// <summary>
    /// "host" gives "https://host/Connect/", the same form as the installer's MsConnectionUserInput.BaseUrl.
    /// </summary>
    public static string FqdnToConnectUrlString(string fqdn) => $"https://{fqdn}/Connect/";
}
