/*
 * Root exception for validation failures, defaulting to the VALIDATION status.
 */
namespace Dratavo.XTSocket.Error.@base;

public class ValidationException : XTSException
{
    public ValidationException(string msg, XTSStatus status = XTSStatus.VALIDATION) : base(msg, status)
    { }

}
