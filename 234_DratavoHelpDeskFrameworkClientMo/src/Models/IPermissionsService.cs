/*
 * Asynchronous lookup of remote control permission flags for one device within a session.
 */
using System.Threading.Tasks;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    public interface IPermissionsService
    {
        Task<RCPermissions> GetPermissions(string sessionId, string deviceId);
    }
}
