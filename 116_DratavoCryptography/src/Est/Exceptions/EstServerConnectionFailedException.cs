namespace Dratavo.Cryptography.Est.Exceptions;

using System;

/// <summary>
///  Raised when the EST certificate enroll fails due to connection issues.
/// </summary>
public class EstServerConnectionFailedException : Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="EstServerConnectionFailedException"/> class with a specified message and inner exception.
    /// </summary>
    /// <param name="message">The error message that explains the reason for the exception.</param>
    /// <param name="inner">The inner exception.</param>
    public EstServerConnectionFailedException(string message, Exception inner)
        : base(message, inner)
    {
    }
}
