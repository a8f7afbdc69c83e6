using System;

namespace Dratavo.RemoteControl.Server.Core
{
    /// <summary>
    /// Remote-control permissions as the DeviceManagement service reports them (a bit mask, kept as sent).
    /// </summary>
    [Flags]
    public enum RemoteControlPermissions : long
    {
        None = 0
    }
}
