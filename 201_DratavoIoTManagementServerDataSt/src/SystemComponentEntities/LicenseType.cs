/*
 * License kind: None at zero, then Trial at 1 and Subscription at 2.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities
{
    public enum LicenseType
    {
        None = 0,
        Trial,
        Subscription
    }
}
