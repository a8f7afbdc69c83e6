/*
 * Adds users, checks for them and gets their id, each keyed by email and login type.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.DataProviders
{
    internal interface IUserProvider
    {
        long AddUser(string email, string loginType);
        bool IsUserExists(string email, string loginType);
        long GetUserId(string email, string loginType);
    }
}
