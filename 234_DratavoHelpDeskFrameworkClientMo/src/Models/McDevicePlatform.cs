namespace Dratavo.HelpDesk.Framework.Client.MobiControl.Models
{
    /// <summary>
    /// A device platform as the server's device filter names it ("Platform:" + name); no caller names one yet.
    /// </summary>
    public enum McDevicePlatform
    {
    }
}
