/*
 * Turns any exception that reaches Web API's global handler into an HTTP response. Handle installs
 * an ErrorDetailsResult, which picks the response by exception type when it is executed. An
 * HttpResponseException keeps its own response, a SecurityException becomes 403, and contract and
 * argument errors become 400 with the exception message. Everything else becomes a 500 that
 * carries only a fixed message.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.ExceptionHandling;
using Dratavo.CloudLink.Services.Api.Exceptions;

namespace Dratavo.CloudLink.Services.Api.Pipeline
{
    public class GlobalExceptionHandler : ExceptionHandler
    {
        /// <summary>
        /// Fixed texts sent instead of exception details for the 500 and 403 cases and for values
        /// that could not be parsed.
        /// </summary>
        private const string InternalServerError = "Internal server error";
        private const string ErrorParsingValue = "Error parsing value";
        private const string Unauthorized = "Unauthorized";

        public GlobalExceptionHandler()
        {
        }

        public override void Handle(ExceptionHandlerContext context)
        {
            context.Result = new ErrorDetailsResult(context);
        }

        private class ErrorDetailsResult : IHttpActionResult
        {
            public ErrorDetailsResult(ExceptionHandlerContext context)
            {
                Context = context ?? throw new ArgumentNullException(nameof(context));
            }

            public ExceptionHandlerContext Context { get; private set; }

            public Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
            {
                return Task.FromResult(CreateResponseMessage());
            }

            private HttpResponseMessage CreateResponseMessage()
            {
                var ex = Context.Exception;

                if (ex != null)
                {
                    // Cases are tried in order, so ArgumentNullException must stay above
                    // ArgumentException, which it derives from. Both currently produce the same
                    // 400 shape. An exception that matches no case, and a null exception, fall
                    // through to the 500 response.
                    switch (ex)
                    {
                        case HttpResponseException httpResponseException:
                            return httpResponseException.Response;
                        case System.Security.SecurityException _:
                            return Context.Request.CreateErrorResponse(HttpStatusCode.Forbidden, Unauthorized);
                        case ContractValidationException contractValidationException:
                            return CreateContractValidationMessage(contractValidationException, GetContractValidationMessageData(contractValidationException));
                        case ArgumentNullException argumentNullException:
                            return CreateContractValidationMessage(argumentNullException);
                        case ArgumentException argumentException:
                            return CreateContractValidationMessage(argumentException);
                    }
                }

                return CreateInternalServerMessage();
            }

            private HttpResponseMessage CreateInternalServerMessage()
            {
                var errorDetails = new ErrorDetails
                {
                    Message = InternalServerError
                };

                return Context.Request.CreateResponse(HttpStatusCode.InternalServerError, errorDetails);
            }

            /// <summary>
            /// Builds one "key: msg1,msg2" entry for each model state key that has at least one
            /// usable error. For key "Name" with a Required message and a parse failure, the entry
            /// is "Name: Required,Error parsing value". Keys whose errors have neither kind of
            /// message are left out.
            /// </summary>
            private static string[] GetContractValidationMessageData(ContractValidationException contractValidationException)
            {
                var messageData = new System.Collections.Generic.List<string>();

                foreach (var item in contractValidationException.ModelState)
                {
                    var errorMessages = new System.Collections.Generic.List<string>();
                    foreach (var error in item.Value.Errors)
                    {
                        if (!string.IsNullOrEmpty(error.ErrorMessage))
                        {
                            errorMessages.Add(error.ErrorMessage);
                        }
                        else if (error.Exception != null && !string.IsNullOrEmpty(error.Exception.Message))
                        {
                            // An error from a value that could not be parsed reports a fixed text
                            // rather than the exception message.
                            errorMessages.Add(ErrorParsingValue);
                        }
                    }

                    if (errorMessages.Count > 0)
                    {
                        messageData.Add(string.Format(CultureInfo.InvariantCulture, "{0}: {1}", item.Key, string.Join(",", errorMessages)));
                    }
                }

                return messageData.ToArray();
            }

            /// <summary>
            /// data is null in the argument exception cases, so only ContractValidationException
            /// responses carry the per-field list.
            /// </summary>
            private HttpResponseMessage CreateContractValidationMessage(Exception contractValidationException, string[] data = null)
            {
                var errorDetails = new ErrorDetails
                {
                    Data = data,
                    Message = contractValidationException.Message
                };

                return Context.Request.CreateResponse(HttpStatusCode.BadRequest, errorDetails);
            }
        }
    }
}
