/*
 * Numbered 1 to 7 with no gaps: Started, FinishedSuccessful and FinishedFailed implicitly take 3,
 * 4 and 5.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities
{
    public enum InventoryReportSearchPaStates
    {
        StartMessageSent = 1,
        Busy = 2,
        Started,
        FinishedSuccessful,
        FinishedFailed,
        NotAvailable = 6,
        ResponseTimeout = 7,
    }
}
