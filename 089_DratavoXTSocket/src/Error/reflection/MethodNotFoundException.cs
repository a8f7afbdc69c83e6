/*
 * Reflection error raised when an object lacks a method with the given signature; the message
 * names both.
 */
using Dratavo.XTSocket.Error.validation.request;

namespace Dratavo.XTSocket.Error.reflection;

public class MethodNotFoundException : Error.@base.ReflectionException
{
    public MethodNotFoundException(string objName, string methodSignature, XTSStatus status = XTSStatus.METHOD_NOT_FOUND) : base($"method: {methodSignature} not found in {objName}", status)
    { }
}
