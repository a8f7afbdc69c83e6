/*
 * Response error whose status defaults to KEY_NOT_FOUND, separate from the
 * System.Collections.Generic type of the same name.
 */
namespace Dratavo.XTSocket.Error.validation.response;

public class KeyNotFoundException : ResponseException
{
    public KeyNotFoundException(string message, XTSStatus status = XTSStatus.KEY_NOT_FOUND) : base(message, status)
    {
    }
}
