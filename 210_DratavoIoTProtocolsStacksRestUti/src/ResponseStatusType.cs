/*
 * Says whether a response's status is read from the HTTP code or an application code.
 */
namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities
{
    public enum ResponseStatusType
    {
        HTTPCode = 0,
        ApplicationCode = 1,
    }
}
