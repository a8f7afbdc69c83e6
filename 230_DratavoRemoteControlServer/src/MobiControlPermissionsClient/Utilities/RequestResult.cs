using System.Collections.Generic;
using System.Net;

namespace Dratavo.RemoteControl.Server.MobiControlPermissionsClient.Utilities
{
    /// <summary>
    /// Encapsulates result of <see cref="HttpClient.ExecuteRequest{TResult,TError}" /> request.
    /// </summary>
    /// <typeparam name="TResult">Request result.</typeparam>
    /// <typeparam name="TError">Request error.</typeparam>
    public class RequestResult<TResult, TError>
    {
        /// <summary>
        /// Initializes a new instance from result.
        /// </summary>
        /// <param name="result">Result of the request, can be null.</param>
        /// <param name="error">Parsed result, can be null.</param>
        /// <param name="serverErrorText">Source error text, usually returned from server.</param>
        /// <param name="statusCode">Status code.</param>
        private RequestResult(TResult result, TError error, string serverErrorText, HttpStatusCode statusCode)
        {
            // The constructor is private so results come only from the factory methods. Every
            // failure has a default Result, and every success has a default Error and null text.
            Result = result;
            Error = error;
            ServerErrorText = serverErrorText;
            StatusCode = statusCode;
        }

        /// <summary>
        /// Creates success request result.
        /// </summary>
        /// <param name="result">Result of the request.</param>
        /// <param name="statusCode">Status code.</param>
        /// <returns>Created success request result.</returns>
        public static RequestResult<TResult, TError> CreateAsSuccess(TResult result, HttpStatusCode statusCode)
        {
            // HasError is always false for a result created here.
            return new RequestResult<TResult, TError>(result, default(TError), null, statusCode);
        }

        /// <summary>
        /// Creates failure request result.
        /// </summary>
        /// <param name="error">Error of the request.</param>
        /// <param name="serverError">Server error text.</param>
        /// <param name="statusCode">Status code.</param>
        /// <returns>Created failure request result.</returns>
        public static RequestResult<TResult, TError> CreateAsFailure(TError error, string serverError, HttpStatusCode statusCode)
        {
            return new RequestResult<TResult, TError>(default(TResult), error, serverError, statusCode) { isFailure = true };
        }

        /// <summary>
        /// Creates failure request result.
        /// </summary>
        /// <param name="serverError">Server error text.</param>
        /// <param name="statusCode">Status code.</param>
        /// <returns>Created failure request result.</returns>
        public static RequestResult<TResult, TError> CreateAsFailure(string serverError, HttpStatusCode statusCode)
        {
            // Error stays default here; HasError is still true because the result is a failure.
            return new RequestResult<TResult, TError>(default(TResult), default(TError), serverError, statusCode) { isFailure = true };
        }

        /// <summary>
        /// Gets has error value.
        /// </summary>
        public bool HasError
        {
            get
            {
                // Any result created as a failure has an error. Otherwise a parsed error counts only
                // if it differs from default(TError).
                return isFailure ||
                       !EqualityComparer<TError>.Default.Equals(Error, default(TError)) ||
                       !string.IsNullOrWhiteSpace(ServerErrorText);
            }
        }

        /// <summary>
        /// Gets result of the request; could be null.
        /// </summary>
        public TResult Result { get; private set; }

        /// <summary>
        /// Gets error of the request; could be null.
        /// </summary>
        public TError Error { get; private set; }

        /// <summary>
        /// Gets error text returned from the server; could be null.
        /// </summary>
        public string ServerErrorText { get; private set; }

        /// <summary>
        /// Gets status code.
        /// </summary>
        public HttpStatusCode StatusCode { get; private set; }

        /// <summary>
        /// Whether the result was created by a failure factory method.
        /// </summary>
        private bool isFailure;
    }
}
