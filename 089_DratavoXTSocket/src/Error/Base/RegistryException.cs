/*
 * Root exception for registry failures, defaulting to the REGISTRY status.
 */
namespace Dratavo.XTSocket.Error.@base;

public class RegistryException : XTSException
{
    public RegistryException(string msg, XTSStatus status = XTSStatus.REGISTRY) : base(msg, status)
    { }
}
