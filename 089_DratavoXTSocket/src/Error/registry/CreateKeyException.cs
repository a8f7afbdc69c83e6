/*
 * Registry error raised when a key can be neither opened nor created.
 */
using Dratavo.XTSocket.Error.@base;

namespace Dratavo.XTSocket.Error.registry;

public class CreateKeyException : Error.@base.RegistryException
{
    public CreateKeyException(string key, XTSStatus status = XTSStatus.CREATE_KEY) : base($"failed to open or create {key}", status)
    {}
}
