/*
 * Immutable outcome of an operation: a Result value plus an optional message, created only through
 * the static factories.
 */
using System;

namespace Dratavo.CloudLink.Common
{
    public sealed class ExecutionResult
    {
        private ExecutionResult(Result result, string message)
        { 
            Result = result;
            Message = message;
        }

        public Result Result { get; }

        public string Message { get; }

        public bool IsFailed => Result.Equals(Result.Failed);
        public bool IsSucceeded => Result.Equals(Result.Succeeded);
        public bool HasMessage => !string.IsNullOrWhiteSpace(Message);


        public static ExecutionResult Succeeded()
        {
            return Create(Result.Succeeded);
        }

        public static ExecutionResult Failed(string message)
        {
            return Create(Result.Failed, message);
        }

        public static ExecutionResult Succeeded(string message)
        {
            return Create(Result.Succeeded, message);
        }

        public static ExecutionResult Cancelled(string message)
        {
            return Create(Result.Cancelled, message);
        }

        public static ExecutionResult Create()
        {
            return Create(Result.Unknown);
        }

        /// <summary>
        /// The overloads without a message are the only way to get a null message.
        /// </summary>
        public static ExecutionResult Create(Result result)
        {
            return new ExecutionResult(result, null);
        }

        /// <summary>
        /// Failed(null) throws ArgumentNullException and Failed(" ") throws ArgumentException, so
        /// any result with a message has a non-blank one. Aborted has no shortcut and needs
        /// Create(Result.Aborted).
        /// </summary>
        public static ExecutionResult Create(Result result, string message)
        {
            Validate.NotNullOrWhiteSpace(message, nameof(message));
            return new ExecutionResult(result, message);
        }

        public override string ToString()
        {
            // Failed("timeout") prints "[Failed] timeout", and Succeeded() prints "[Succeeded]".
            return string.IsNullOrWhiteSpace(Message) ? $"[{Result}]" : $"[{Result}] {Message}";
        }
    }

    
}
