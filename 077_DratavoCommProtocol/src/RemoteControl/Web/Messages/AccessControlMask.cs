using System;

namespace Dratavo.Comm.Protocol.RemoteControl.Web.Messages
{
    /// <summary>
    /// A 64bit mask where each bit represent a remote control related permission
    /// </summary>
    [Flags]
    public enum AccessControlMask : long
    {
        /// <summary>
        /// Full permission to use all remote control feature
        /// </summary>
        RemoteControlFull = 0xffffffff,

        /// <summary>
        /// Permission to reset device (warm reboot)
        /// </summary>
        RemoteControlReset = 0x1,

        /// <summary>
        /// Permission to wipe device
        /// </summary>
        RemoteControlWipe = 0x2,

        /// <summary>
        /// Permission to send input to the device
        /// </summary>
        RemoteControlInput = 0x4,

        /// <summary>
        /// Permission to use remote control
        /// </summary>
        RemoteControl = 0x8,

        /// <summary>
        /// Permission to view device service status
        /// </summary>
        RemoteControlService = 0x10,

        /// <summary>
        /// Permission to start/stop device service
        /// </summary>
        RemoteControlServiceControl = 0x20,

        /// <summary>
        /// Permission to view task/process running on the device
        /// </summary>
        RemoteControlViewTasks = 0x40,

        /// <summary>
        /// Permission to terminate task/process running on the device
        /// </summary>
        RemoteControlManageTasks = 0x80,

        /// <summary>
        /// Permission to view device registry
        /// </summary>
        RemoteControlViewRegistry = 0x100,

        /// <summary>
        /// Permission to update device registry
        /// </summary>
        RemoteControlUpdateRegistry = 0x200,

        /// <summary>
        /// Permission to view file system
        /// </summary>
        RemoteControlViewFiles = 0x400,

        /// <summary>
        /// Permission to upload/delete files
        /// </summary>
        RemoteControlUpdateFiles = 0x800,

        /// <summary>
        /// Permission to change device system configuration
        /// </summary>
        RemoteControlSystemConfig = 0x1000,

        /// <summary>
        /// Permission to send command to the device via PC command line
        /// </summary>
        RemoteControlCommands = 0x8000,

        /// <summary>
        /// Permission to remote control without on device notification
        /// </summary>
        RemoteControlWithoutNotification = 0x10000,

        /// <summary>
        /// Permission to view system information
        /// </summary>
        RemoteControlViewSystemInfo = 0x20000000
    }
}
