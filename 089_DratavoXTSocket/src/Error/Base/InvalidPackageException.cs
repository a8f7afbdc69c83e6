/*
 * Signals a rejected package: the message prefixes the given clsid, and the status defaults to
 * INVALID_PACKAGE.
 */
namespace Dratavo.XTSocket.Error.@base;

public class InvalidPackageException : XTSException
{
    public InvalidPackageException(string clsid, XTSStatus status = XTSStatus.INVALID_PACKAGE) : base("invalid package: " + clsid, status)
    {
    }
}
