/*
 * Exception type with an optional message and inner exception, whose three constructors pass
 * straight to Exception.
 */
using System;

namespace Dratavo.Connect.TransactionEngine.Exceptions;
public class InvalidTransitionException : Exception
{
    public InvalidTransitionException()
    {
    }

    public InvalidTransitionException(string message)
        : base(message)
    {
    }

    public InvalidTransitionException(string message, Exception inner)
        : base(message, inner)
    {
    }
}
