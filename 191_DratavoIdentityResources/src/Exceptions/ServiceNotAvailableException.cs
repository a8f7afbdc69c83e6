namespace Dratavo.Identity.Resources.Exceptions;

/// <summary>
/// DRATAVO Identity answered 503 or 504; RetryAfter is the Retry-After delay in seconds (0 when not given).
/// </summary>
public class ServiceNotAvailableException : System.Exception
{
    public ServiceNotAvailableException(string message, int statusCode, int retryAfter) : base(message)
    {
        StatusCode = statusCode;
        RetryAfter = retryAfter;
    }

    public int StatusCode { get; }

    public int RetryAfter { get; }
}
