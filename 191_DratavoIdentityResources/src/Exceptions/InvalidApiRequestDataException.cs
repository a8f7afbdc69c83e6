namespace Dratavo.Identity.Resources.Exceptions;

/// <summary>
/// DRATAVO Identity rejected the request data (400 Bad Request).
/// </summary>
public class InvalidApiRequestDataException : System.Exception
{
    public InvalidApiRequestDataException(string message) : base(message)
    {
    }
}
