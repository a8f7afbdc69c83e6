namespace Dratavo.HelpDesk.Framework.SelfHost
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Web.Http.ExceptionHandling;
    using Dratavo.HelpDesk.Framework.Core;

    /// <summary>
    /// Answers the framework's exceptions with their HTTP status: <see cref="NotFoundException"/> 404,
    /// <see cref="InvalidInputException"/> and argument errors 400; anything else stays 500.
    /// </summary>
    internal class GlobalExceptionHandler : ExceptionHandler
    {
        public override void Handle(ExceptionHandlerContext context)
        {
            HttpStatusCode status;
            var exception = context.Exception;
            // Checked in this order, and subclasses count, so ArgumentNullException also gives
            // 400.
            if (exception is NotFoundException)
            {
                status = HttpStatusCode.NotFound;
            }
            else if (exception is InvalidInputException || exception is ArgumentException)
            {
                status = HttpStatusCode.BadRequest;
            }
            else
            {
                status = HttpStatusCode.InternalServerError;
            }

            // Setting Result replaces the default error response. Its body carries
            // exception.Message for every status.
            context.Result = new CustomErrorResult { Response = context.Request.CreateErrorResponse(status, exception.Message) };
        }
    }
}
