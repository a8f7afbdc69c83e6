namespace Dratavo.RemoteControl.Server.Core
{
    /// <summary>
    /// Source of the remote-control permissions of a console session on a device.
    /// </summary>
    public interface IPermissionsClient
    {
        RemoteControlPermissions GetPermissions(string authenticationPattern, string deviceId);
    }
}
