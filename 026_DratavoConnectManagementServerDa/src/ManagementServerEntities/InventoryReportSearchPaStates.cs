/*
 * States of an inventory report search, numbered from 1 to 7, so the default value 0 matches none
 * of them.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities
{
    public enum InventoryReportSearchPaStates
    {
        StartMessageSent = 1,
        Busy = 2,
        Started = 3,
        FinishedSuccessful = 4,
        FinishedFailed = 5,
        NotAvailable = 6,
        ResponseTimeout = 7
    }
}
