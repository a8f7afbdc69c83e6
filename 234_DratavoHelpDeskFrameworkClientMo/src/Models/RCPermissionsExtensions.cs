/*
 * Tests whether all bits of one RCPermissions value are present in another; a zero argument always
 * passes.
 */
using System.Net.Http;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    public static class RCPermissionsExtensions
    {
        public static bool HasPermission(this RCPermissions permissions, RCPermissions param)
        {
            return (permissions & param) == param;
        }
    }
}
