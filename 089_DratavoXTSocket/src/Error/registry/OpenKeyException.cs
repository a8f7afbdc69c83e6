/*
 * Registry error raised when an existing key cannot be opened.
 */
namespace Dratavo.XTSocket.Error.registry;

public class OpenKeyException : Error.@base.RegistryException
{
    public OpenKeyException(string key, XTSStatus status = XTSStatus.OPEN_KEY) : base($"failed to open {key}", status)
    {}
}
