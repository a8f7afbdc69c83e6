namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities
{
    /// <summary>
    /// NotAvailable is the zero default.
    /// </summary>
    public enum RemoteControlCapability
    {
        NotAvailable = 0,
        HTMLRemoteControl = 1,
        // The name the device-type mapping and the server use for "no remote control".
        None = NotAvailable,
    }
}
