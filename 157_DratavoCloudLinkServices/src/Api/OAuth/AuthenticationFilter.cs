/*
 * Web API authorization filter that passes every call straight to
 * AuthorizationFilterAttribute.OnAuthorization and adds no checks of its own.
 */
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace Dratavo.CloudLink.Services.Api.OAuth
{
    public sealed class AuthenticationFilter : AuthorizationFilterAttribute
    {
        public override void OnAuthorization(HttpActionContext actionContext)
        {
            base.OnAuthorization(actionContext);
        }
    }
}
