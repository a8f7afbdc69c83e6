/*
 * Declares HttpClient (0, the default) and WebRequest (1) as request kinds.
 */
namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities;

public enum RequestType
{
    HttpClient,
    WebRequest,
}
