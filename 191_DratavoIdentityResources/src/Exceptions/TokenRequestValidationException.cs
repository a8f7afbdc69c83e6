namespace Dratavo.Identity.Resources.Exceptions;

/// <summary>
/// The token endpoint could not be reached or refused the token request.
/// </summary>
public class TokenRequestValidationException : System.Exception
{
    public TokenRequestValidationException(string message) : base(message)
    {
    }

    public TokenRequestValidationException(System.Exception innerException) : base(innerException.Message, innerException)
    {
    }

    public TokenRequestValidationException(int statusCode, string content)
        : base($"Token request failed with status {statusCode}: {content}")
    {
        StatusCode = statusCode;
    }

    public int StatusCode { get; }
}
