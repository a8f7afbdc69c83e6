/*
 * Chooses between two request mechanisms, HttpClient (0) or WebRequest (1).
 */
namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities
{
    public enum RequestType
    {
        HttpClient = 0,
        WebRequest = 1
    }
}
