/*
 * Server state codes; Unknown is -1 and Offline sits apart at 100.
 */
namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    public enum McServerStatus:int
    {
        Unknown = -1,
        Stopped = 0,
        Started = 1,
        Disabled = 2,
        Unlicensed = 3,
        Deleted = 4,
        StartedButNotRegistered = 5,
        Offline = 100
    }
}
