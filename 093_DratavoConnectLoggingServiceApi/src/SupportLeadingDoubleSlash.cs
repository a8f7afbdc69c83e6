using Microsoft.AspNetCore.Rewrite;

namespace Dratavo.Connect.LoggingService.Api
{
    /// <summary>
    /// Rewrite rule for url paths with 2 leading slashes e.g.  "//files/v1/..."
    /// </summary>
    public class SupportLeadingDoubleSlash : IRule
    {
        public void ApplyRule(RewriteContext context)
        {
            var request = context.HttpContext.Request;
            // Only paths starting with two slashes are touched; a single leading slash passes
            // unchanged.
            if (request.Path.Value.StartsWith("//"))
            {
                // TrimStart removes every leading slash, so "///files/v1" also becomes
                // "/files/v1".
                request.Path = "/" + request.Path.Value.TrimStart('/');
            }
        }
    }
}
