/*
 * Licence kinds; None is the default 0, then Trial is 1 and Subscription 2.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities
{
    public enum LicenseType
    {
        None,
        Trial,
        Subscription
    }
}
