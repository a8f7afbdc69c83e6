/*
 * Mutable connection state: host IP, port, server public key, session key and token. All but the
 * port may be null.
 */
using System.Net;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities;

public interface IErgSettingsProvider
{
    IPAddress? ErgHostIp { get; set; }
    int ErgPort { get; set; }
    string? PublicKeyFromServer { get; set; }
    byte[]? SessionKey { get; set; }
    string? Token { get; set; }
}
