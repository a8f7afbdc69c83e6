/*
 * OWIN token provider type with no overrides, so the base AuthenticationTokenProvider behavior
 * applies.
 */
using Microsoft.Owin.Security.Infrastructure;

namespace Dratavo.CloudLink.Services.Api.OAuth
{
    public class AuthorizationCodeProvider : AuthenticationTokenProvider
    {
    }
}
