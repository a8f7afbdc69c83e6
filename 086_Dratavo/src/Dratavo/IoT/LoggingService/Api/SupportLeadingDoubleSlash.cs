/*
 * URL rewrite rule that collapses any run of leading slashes to one, e.g. //api/logs becomes
 * /api/logs.
 */
using Microsoft.AspNetCore.Rewrite;

namespace Dratavo.IoT.LoggingService.Api
{
    public class SupportLeadingDoubleSlash : IRule
    {
        public void ApplyRule(RewriteContext context)
        {
            var request = context.HttpContext.Request;

            if (!request.Path.Value.StartsWith("//"))
            {
                return;
            }

            request.Path = "/" + request.Path.Value.TrimStart('/');
        }
    }
}
