/*
 * Registry error for a socket key that lacks a required value.
 */
namespace Dratavo.XTSocket.Error.registry;

public class InvalidSocketKeyException : Error.@base.RegistryException
{
    public InvalidSocketKeyException(string key, XTSStatus status = XTSStatus.INVALID_SOCKET_KEY) : base($"invalid socket key {key}", status)
    {}
}
