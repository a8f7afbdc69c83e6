using System.Reflection;
using Serilog;
using System.Text;
using Dratavo.IoT.TransactionEngine.DataManipulation;
using System.Collections.Concurrent;
using System.Threading;
namespace Dratavo.IoT.TransactionEngine.Statistics
{
    /// <summary>
    /// This service manages all the PA statistics collection requests, received as protocol adapter messages from TE
    /// </summary>
    internal class PAStatisticsService
    {
        /// <summary>
        /// Property indicating whether periodic printing of PA statistics is enabled or not
        /// </summary>
        private static volatile bool printPaStatisticsEnabled = false;

        /// <summary>
        /// Interval in milliseconds with which PA statistics have to be printed/collected
        /// </summary>
        private static int paStatisticsPrintingIntervalInMs = 0;

        /// <summary>
        /// Timer for statistics printing
        /// </summary>
        private static System.Timers.Timer paStatisticsPrintingTimer;

        /// <summary>
        /// Enable printing of PA statistics
        /// </summary>
        /// <param name="paStatisticsPrintingInterval"></param>
        internal static void EnablePeriodicPrintingOfPAStatistics(int paStatisticsPrintingInterval)
        {
            // Only the first call takes effect; later intervals are ignored and the timer is never
            // stopped here.
            if (printPaStatisticsEnabled)
                return; // No need to call this repeatedly

            printPaStatisticsEnabled = true;
            paStatisticsPrintingIntervalInMs = paStatisticsPrintingInterval;
            paStatisticsPrintingTimer = new System.Timers.Timer(); ;
            paStatisticsPrintingTimer.AutoReset = true;
            paStatisticsPrintingTimer.Interval = paStatisticsPrintingIntervalInMs;
            // With AutoReset the event fires repeatedly on thread-pool threads, so prints can
            // overlap with counter updates.
            paStatisticsPrintingTimer.Elapsed += (object s, System.Timers.ElapsedEventArgs e) => { PrintStatistics(); };
            paStatisticsPrintingTimer.Start();
        }

        /// <summary>
        /// Add sent messages count to the specific internal PA id
        /// </summary>
        /// <param name="protocolAdapterId">Protocol Adapter Id</param>
        internal static void AddSentMessageToPa(string protocolAdapterId)
        {
            // GetOrAdd may build a throwaway instance under contention, but the ref always points
            // into the stored one, so no increment is lost.
            ref long pAStatisticsNumMessagesSentTo = ref PAStatisticsService.ProtocolAdapterStatistics.GetOrAdd(protocolAdapterId, new PAStatisticsInfo(protocolAdapterId, 0, 0, 0)).NumMessagesSentTo;
            AddValueAndClampToPositive(ref pAStatisticsNumMessagesSentTo, 1);
        }

        /// <summary>
        /// Add sent batching statistics to the specific internal PA id
        /// </summary>
        /// <param name="protocolAdapterId">Protocol Adapter Id</param>
        /// <param name="numMessagesInBatch">Number of messages/transactions in the batch</param>
        internal static void AddBatchCountForMessageToPa(string protocolAdapterId, int numMessagesInBatch)
        {
            ref long pAStatisticsNumDevicesBatchedInMessages = ref PAStatisticsService.ProtocolAdapterStatistics.GetOrAdd(protocolAdapterId, new PAStatisticsInfo(protocolAdapterId, 0, 0, 0)).NumDevicesBatchedInMessages;
            // A negative batch count would decrease the counter; a result below zero is reset to
            // zero.
            AddValueAndClampToPositive(ref pAStatisticsNumDevicesBatchedInMessages, numMessagesInBatch);
        }

        /// <summary>
        /// Add received messages count to the specific internal PA id
        /// </summary>
        /// <param name="protocolAdapterId">Protocol Adapter Id</param>
        internal static void AddReceivedMessageFromPa(string protocolAdapterId)
        {
            ref long pAStatisticsNumMessagesReceivedFrom = ref PAStatisticsService.ProtocolAdapterStatistics.GetOrAdd(protocolAdapterId, new PAStatisticsInfo(protocolAdapterId, 0, 0, 0)).NumMessagesReceivedFrom;
            AddValueAndClampToPositive(ref pAStatisticsNumMessagesReceivedFrom, 1);
        }

        #region Private Members
        private static ConcurrentDictionary<string, PAStatisticsInfo> ProtocolAdapterStatistics { get;} = new();

        /// <summary>
        /// Logger for this class
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Print PA statistics on the logger
        /// </summary>
        private static void PrintStatistics()
        {
            Log.Debug("Processing protocol adapter statistics...");
            // Counters are read without locks, so a printed line may mix values from slightly
            // different moments.
            if (ProtocolAdapterStatistics.IsEmpty)
            {
                Log.Debug("No protocol adapter statistics to display");
                return;
            }

            StringBuilder pAStatisticsMessage = new StringBuilder();
            pAStatisticsMessage.AppendLine("Protocol adapter statistics:");

            foreach (PAStatisticsInfo pAStatisticsInfo in ProtocolAdapterStatistics.Values)
            {
                var clusterPaName = pAStatisticsInfo.ProtocolAdapterInternalId;
                // Physical adapters that belong to a cluster are printed with the cluster id and
                // current weight.
                bool handleCluster = TEAvailableMSServices.PAClusterManager.TryGetClusterProtocolAdapterIdFromPhysicalProtocolAdapterId(clusterPaName, out string paInternalId);
                if (handleCluster)
                {
                    pAStatisticsMessage.Append($"Cluster PA {paInternalId}: ");
                }

                pAStatisticsMessage.Append($"Physical PA {clusterPaName}: ");
                pAStatisticsMessage.Append($"#Sent messages: {pAStatisticsInfo.NumMessagesSentTo}");
                pAStatisticsMessage.Append($" (#Devices batched: {pAStatisticsInfo.NumDevicesBatchedInMessages})");
                pAStatisticsMessage.Append($", #Received messages: {pAStatisticsInfo.NumMessagesReceivedFrom}");
                if (handleCluster)
                {
                    pAStatisticsMessage.Append($", Current PA weight: {TEAvailableMSServices.PAClusterManager.GetCurrentPAWeight(clusterPaName)}");
                }
                pAStatisticsMessage.AppendLine();
            }

            Log.Debug(pAStatisticsMessage.ToString());
        }

        /// <summary>
        /// Add value to the property and clamp it to a positive number in case it overflows
        /// </summary>
        /// <param name="property">Property</param>
        /// <param name="value">Value to be added to the property</param>
        private static void AddValueAndClampToPositive(ref long property, int value)
        {
            // Interlocked.Add correctly updates the value of property and returns its updated value
            // Interlocked.Exchange sets in a thread safe way the long argument to zero
            if (Interlocked.Add(ref property, value) < 0)
            {
                Interlocked.Exchange(ref property, 0);
            }
        }
        #endregion
    }
}
