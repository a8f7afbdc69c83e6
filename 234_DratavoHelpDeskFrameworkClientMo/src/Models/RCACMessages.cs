/*
 * Remote control access flags in a 64-bit enum; only the low 32 bits are used, with no named flag
 * at bits 13, 14, 17 to 28, 30 and 31.
 */
using System;
using System.Net.Http;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    /// <summary>
    /// Defines the ACM permissions.
    /// </summary>
    [FlagsAttribute]
    public enum RCACMessages : long
    {
        /// <summary>
        /// UInt32.MaxValue sets all 32 low bits, unnamed ones included, and leaves the upper bits
        /// zero; MappingFromRcPermissions uses it as its start value.
        /// </summary>
        RemoteControlFull = UInt32.MaxValue,
        RemoteControlReset = (1 << 0),
        RemoteControlWipe = (1 << 1),
        RemoteControlInput = (1 << 2),
        RemoteControl = (1 << 3),
        RemoteControlService = (1 << 4),
        RemoteControlServiceControl = (1 << 5),
        RemoteControlViewTasks = (1 << 6),
        RemoteControlManageTasks = (1 << 7),
        RemoteControlViewRegistry = (1 << 8),
        RemoteControlUpdateRegistry = (1 << 9),
        RemoteControlViewFiles = (1 << 10),
        RemoteControlUpdateFiles = (1 << 11),
        RemoteControlSystemConfig = (1 << 12),
        RemoteControlCommands = (1 << 15),
        RemoteControlWithoutNotification = (1 << 16),
        RemoteControlViewSystemInfo = (1 << 29),
    }
}
