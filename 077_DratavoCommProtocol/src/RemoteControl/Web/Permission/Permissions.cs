/*
 * Bit flags for remote control permissions, one bit each from 0x1 to 0x800, combined with bitwise
 * OR; shared names with AccessControlMask carry different bits, so RemoteControlViewFiles is 0x2
 * here but 0x400 there.
 */
using System;

namespace Dratavo.Comm.Protocol.RemoteControl.Web.Permission
{
    [Flags]
    public enum Permissions : long
    {
        RemoteControl = 0x1,
        RemoteControlViewFiles = 0x2,
        RemoteControlUpdateFiles = 0x4,
        RemoteControlViewRegistry = 0x8,
        RemoteControlUpdateRegistry = 0x10,
        RemoteControlViewTasks = 0x20,
        RemoteControlManageTasks = 0x40,
        RemoteControlViewSystemInfo = 0x80,
        RemoteControlCommands = 0x100,
        RemoteControlScripting = 0x200,
        RemoteControlInput = 0x400,
        RemoteControlWithoutNotification = 0x800
    }
}
