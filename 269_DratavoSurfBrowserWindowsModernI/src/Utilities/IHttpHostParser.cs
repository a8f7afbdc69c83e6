/*
 * Tries to extract the target host and port from request text, reporting success as a bool.
 */
namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Utilities
{
    internal interface IHttpHostParser
    {
        bool TryParseHostAndPort(string request, out string host, out int port);
    }
}
