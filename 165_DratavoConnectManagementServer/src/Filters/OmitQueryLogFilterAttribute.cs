/*
 * Puts the OmitQueryLog key into HttpContext.Items before the action runs, for code that checks it
 * later.
 */
namespace Dratavo.Connect.ManagementServer.Filters;

public class OmitQueryLogFilterAttribute : ActionFilterAttribute
{
    public const string IgnoreQueryLog = "OmitQueryLog";

    public override void OnActionExecuting(ActionExecutingContext actionContext)
    {
        actionContext.HttpContext.Items.Add(IgnoreQueryLog, true);
    }
}
