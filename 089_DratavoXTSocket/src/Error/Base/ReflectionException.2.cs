/*
 * Root exception for reflection failures, defaulting to the REFLECTION status.
 */
namespace Dratavo.XTSocket.Error.@base;

public class ReflectionException : XTSException
{
    public ReflectionException(string msg, XTSStatus status = XTSStatus.REFLECTION) : base(msg, status)
    { }
}
