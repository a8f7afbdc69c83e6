namespace Dratavo.HelpDesk.Framework.SelfHost.Filters
{
    using System.Net.Http.Headers;
    using System.Web.Http.Filters;

    /// <summary>
    /// Turns the message an action leaves in the request property "WarningMessageHeaderFilter.Message" into a Warning header of its response.
    /// </summary>
    public class WarningMessageHeaderFilterAttribute : ActionFilterAttribute
    {
        public const string MessageKey = "WarningMessageHeaderFilter.Message";

        public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
            if (actionExecutedContext.Response != null
                && actionExecutedContext.Request.Properties.TryGetValue(MessageKey, out var message) && message != null)
            {
                actionExecutedContext.Response.Headers.Warning.Add(new WarningHeaderValue(199, "-", "\"" + message.ToString().Replace("\"", "'") + "\""));
            }
        }
    }
}
