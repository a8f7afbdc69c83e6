/*
 * Remote control permission flags returned by the permissions service, packed contiguously in bits
 * 0 to 11 and numbered differently from RCACMessages.
 */
namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    /// <summary>
    /// Permissions specific to Remote Control Service.
    /// </summary>
    [System.FlagsAttribute]    
    public enum RCPermissions : long
    {
        RemoteControl = 1 << 0,
        RemoteControlViewFiles = 1 << 1,
        RemoteControlUpdateFiles = 1 << 2,
        RemoteControlViewRegistry = 1 << 3,
        RemoteControlUpdateRegistry = 1 << 4,
        RemoteControlViewTasks = 1 << 5,
        RemoteControlManageTasks = 1 << 6,
        RemoteControlViewSystemInfo = 1 << 7,
        RemoteControlCommands = 1 << 8,
        /// <summary>
        /// Has no counterpart in MappingFromRcPermissions, so this flag is dropped in that
        /// conversion.
        /// </summary>
        RemoteControlScripting = 1 << 9,
        RemoteControlInput = 1 << 10,
        RemoteControlWithoutNotification = 1 << 11,
    }
}
