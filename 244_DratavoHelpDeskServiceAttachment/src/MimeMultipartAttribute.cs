/*
 * Web API action filter for methods that stops a request before its action runs unless the body is
 * MIME multipart, answering with 415 Unsupported Media Type instead.
 */
namespace Dratavo.HelpDesk.Service.Attachment.RestApi
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Net;
    using System.Net.Http;
    using System.Web.Http;
    using System.Web.Http.Controllers;
    using System.Web.Http.Filters;

    /// <summary>
    /// To Check Mime-Multipart.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class MimeMultipartAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// OnActionExecuting
        /// </summary>
        /// <param name="actionContext">HttpActionContext.</param>
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            // The null test comes first so the short-circuit never dereferences a missing context,
            // and a null context is rejected the same way.
            if (actionContext == null || !actionContext.Request.Content.IsMimeMultipartContent())
            {
                // Web API turns this exception into the response itself, so the action is skipped.
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.UnsupportedMediaType));
            }
        }
    }
}
