/*
 * Translates RCPermissions flags into the differently numbered RCACMessages layout, and tests
 * RCACMessages flag sets.
 */
using System.Linq;
using System.Net.Http;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    public static class RCACMExtensions
    {
        /// <summary>
        /// True only when every bit of param is present in permissions; a combined param needs all
        /// of its bits, and a zero param always yields true.
        /// </summary>
        public static bool HasPermission(this RCACMessages permissions, RCACMessages param)
        {
            return (permissions & param) == param;
        }

        /// <summary>
        /// Concrete mapping logic from RCPermissions to RCACMessages
        /// </summary>
        /// <param name="rcPermissions"></param>
        /// <returns></returns>
        public static RCACMessages MappingFromRcPermissions(RCPermissions rcPermissions)
        {
            // Begins with all 32 low bits set and XORs away each mapped flag whose RCPermissions
            // source is missing, which clears it because each mapped bit is set once and listed
            // once. Example: input RemoteControl | RemoteControlViewFiles keeps bits 3 and 10 and
            // clears the other nine mapped bits. Unmapped bits such as Reset or Wipe stay set, and
            // RemoteControlScripting is not read.
            return RCACMessages.RemoteControlFull 
                ^ (rcPermissions.HasPermission(RCPermissions.RemoteControl) ? 0 : RCACMessages.RemoteControl)
                ^ (rcPermissions.HasPermission(RCPermissions.RemoteControlViewFiles) ? 0 : RCACMessages.RemoteControlViewFiles)
                ^ (rcPermissions.HasPermission(RCPermissions.RemoteControlUpdateFiles) ? 0 : RCACMessages.RemoteControlUpdateFiles)
                ^ (rcPermissions.HasPermission(RCPermissions.RemoteControlViewRegistry) ? 0 : RCACMessages.RemoteControlViewRegistry)
                ^ (rcPermissions.HasPermission(RCPermissions.RemoteControlUpdateRegistry) ? 0 : RCACMessages.RemoteControlUpdateRegistry)
                ^ (rcPermissions.HasPermission(RCPermissions.RemoteControlViewTasks) ? 0 : RCACMessages.RemoteControlViewTasks)
                ^ (rcPermissions.HasPermission(RCPermissions.RemoteControlManageTasks) ? 0 : RCACMessages.RemoteControlManageTasks)
                ^ (rcPermissions.HasPermission(RCPermissions.RemoteControlViewSystemInfo) ? 0 : RCACMessages.RemoteControlViewSystemInfo)
                ^ (rcPermissions.HasPermission(RCPermissions.RemoteControlCommands) ? 0 : RCACMessages.RemoteControlCommands)
                ^ (rcPermissions.HasPermission(RCPermissions.RemoteControlInput) ? 0 : RCACMessages.RemoteControlInput)
                ^ (rcPermissions.HasPermission(RCPermissions.RemoteControlWithoutNotification) ? 0 : RCACMessages.RemoteControlWithoutNotification);
        }
    }
}
