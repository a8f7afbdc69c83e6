/*
 * Names the two stored auth tokens: AccessToken is 0 and RefreshToken is 1.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Database
{
    internal enum AuthTokenKey
    {
        AccessToken = 0,
        RefreshToken
    }
}
