/*
 * WCF contract through which an installation sends customer statistics and diagnostic reports and
 * fetches the statistics collection configuration; each operation may fail with a ServerError
 * fault.
 */
using System.ServiceModel;

namespace Dratavo.TelnoNex.DraveNia.CustomerStatisticsService
{
    [ServiceContract]
    public interface ICustomerStatisticsService
    {
        /// <summary>
        /// Declared without IsOneWay, so the caller waits for a reply even though nothing is
        /// returned.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        void SendCustomerStatistics(McInstallationData installationData, CustomerStatistics customerStatistics);

        [OperationContract]
        [FaultContract(typeof(ServerError))]
        StatisticsCollectionConfiguration GetStatisticsCollectionConfiguration(McInstallationData installationData);

        [OperationContract]
        [FaultContract(typeof(ServerError))]
        void SendDiagnosticReport(McInstallationData installationData, DiagnosticReport diagnosticReport);
    }
}
