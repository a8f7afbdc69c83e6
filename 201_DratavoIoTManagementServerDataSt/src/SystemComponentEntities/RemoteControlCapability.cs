/*
 * Remote control support: NotAvailable at zero, or HTMLRemoteControl at one.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities
{
    public enum RemoteControlCapability
    {
        NotAvailable,
        HTMLRemoteControl
    }
}
