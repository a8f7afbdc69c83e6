/*
 * A success-or-failure carrier. Result holds a flag and an exception, and Result<T> adds a value.
 * Instances come only from the static factories, because the base constructor is private
 * protected. The non-generic Success and Failure return a Result<object>, so a result without a
 * value is still a Result<object> at runtime.
 */
using System;

namespace Dratavo.Connect.Common
{
    public class Result
    {
        private protected Result() { }

        public bool IsSuccess { get; init; }

        public Exception Exception { get; init; }

        public static Result Success()
        {
            // Value is null here, so callers check IsSuccess rather than Value.
            return Result<object>.Success(null);
        }

        public static Result Failure(Exception e)
        {
            return Result<object>.Failure(e);
        }

        public static Result Failure(string errorMessage)
        {
            return Result<object>.Failure(errorMessage);
        }

        public static Result<T> Success<T>(T value)
        {
            return Result<T>.Success(value);
        }

        /// <summary>
        /// This allows inlining results to become a bool because Result is not a bool.
        /// </summary>
        /// <param name="res"></param>
        public static implicit operator bool(Result res) => res?.IsSuccess ?? false;
    }

    public class Result<T> : Result
    {
        public T Value { get; init; }

        public static Result<T> Success(T result)
        {
            return new Result<T>
            {
                Value = result,
                IsSuccess = true
            };
        }

        public static Result<T> Failure(Exception e)
        {
            return new Result<T>
            {
                Exception = e,
                IsSuccess = false
            };
        }

        public static Result<T> Failure(string errorMessage)
        {
            // A string failure wraps the text in a plain Exception, so Exception.Message carries
            // it.
            return new Result<T>
            {
                Exception = new Exception(errorMessage),
                IsSuccess = false
            };
        }

        /// <summary>
        /// Lets callers write var (ok, value, error) = result. On failure, value is default(T).
        /// </summary>
        public void Deconstruct(out bool success, out T value, out Exception exception)
        {
            success = IsSuccess;
            value = Value;
            exception = Exception;
        }
    }
}
