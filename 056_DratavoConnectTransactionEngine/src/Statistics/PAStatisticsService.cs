using Serilog;
using System.Collections.Concurrent;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Dratavo.Connect.TransactionEngine.Statistics
{
    /// <summary>
    /// Keeps statistics on how much each PA has been active and how many messages they have received.
    /// </summary>
    internal class PAStatisticsService
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Once set, later calls return early and keep the first timer and interval.
        /// </summary>
        private static volatile bool printPaStatisticsEnabled = false;
        private static int paStatisticsPrintingIntervalInMs;
        private static Timer paStatisticsPrintingTimer;
        private static ConcurrentDictionary<string, PAStatisticsInfo> ProtocolAdapterStatistics { get; } = new ConcurrentDictionary<string, PAStatisticsInfo>();

        /// <summary>
        /// Enables a periodical printing of the protocol adapter statistics. This method can be called only once. It has no effect if called again.
        /// </summary>
        /// <param name="paStatisticsPrintingInterval">The interval in milliseconds starting from which PA statistics get computed</param>
        internal static void EnablePeriodicPrintingOfPAStatistics(int paStatisticsPrintingInterval)
        {
            // If this method has been called before, return
            if (printPaStatisticsEnabled)
            {
                return;
            }

            printPaStatisticsEnabled = true;

            // System.Timers.Timer rejects an interval of zero or less with ArgumentException.
            paStatisticsPrintingIntervalInMs = paStatisticsPrintingInterval;
            paStatisticsPrintingTimer = new Timer();
            // AutoReset makes the timer fire repeatedly. Elapsed runs on a thread-pool thread
            // while the counters are still being updated, so printed values are a snapshot at read
            // time.
            paStatisticsPrintingTimer.AutoReset = true;
            paStatisticsPrintingTimer.Interval = paStatisticsPrintingIntervalInMs;
            paStatisticsPrintingTimer.Elapsed += (s, e) => { PrintStatistics(); };
            paStatisticsPrintingTimer.Start();
        }

        /// <summary>
        /// Registers an information of a sent message for the specified protocol adapter
        /// </summary>
        /// <param name="protocolAdapterId">Protocol adapter that the message is sent through</param>
        internal static void AddSentMessageToPa(string protocolAdapterId)
        {
            // GetOrAdd with a value creates a new instance on every call, but only the first one
            // is stored. All callers then update that shared instance.
            PAStatisticsInfo protocolAdapterLoadInformation = ProtocolAdapterStatistics.GetOrAdd(protocolAdapterId, new PAStatisticsInfo(protocolAdapterId, 0, 0, 0));
            AddValueAndClampToPositive(ref protocolAdapterLoadInformation.NumMessagesSentTo, 1);
        }
        
        /// <summary>
        /// Registers an information of a sent message with devices batched for the specified protocol adapter
        /// </summary>
        /// <param name="protocolAdapterId">Protocol adapter that the message is sent through</param>
        /// <param name="numMessagesInBatch">Number of devices batched for a single message</param>
        internal static void AddBatchCountForMessageToPa(string protocolAdapterId, int numMessagesInBatch)
        {
            PAStatisticsInfo protocolAdapterLoadInformation = ProtocolAdapterStatistics.GetOrAdd(protocolAdapterId, new PAStatisticsInfo(protocolAdapterId, 0, 0, 0));
            // A negative batch count lowers the total. The clamp below keeps it at zero or more: 3
            // plus -5 becomes 0.
            AddValueAndClampToPositive(ref protocolAdapterLoadInformation.NumDevicesBatchedInMessages, numMessagesInBatch);
        }

        /// <summary>
        /// Registers an information of a received message for the specified protocol adapter
        /// </summary>
        /// <param name="protocolAdapterId">Protocol adapter that the message was received through</param>
        internal static void AddReceivedMessageFromPa(string protocolAdapterId)
        {
            PAStatisticsInfo protocolAdapterLoadInformation = ProtocolAdapterStatistics.GetOrAdd(protocolAdapterId, new PAStatisticsInfo(protocolAdapterId, 0, 0, 0));
            AddValueAndClampToPositive(ref protocolAdapterLoadInformation.NumMessagesReceivedFrom, 1);
        }
        
        /// <summary>
        /// Prints the protocol adapter statistics
        /// </summary>
        private static void PrintStatistics()
        {
            Log.Debug("Processing protocol adapter statistics...");
            if(ProtocolAdapterStatistics.IsEmpty)
            {
                Log.Debug("No protocol adapter statistics to display");
                return;
            }
            
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Protocol adapter statistics:");
            // Enumerating a ConcurrentDictionary does not lock, so adapters added during printing
            // may or may not appear.
            foreach(PAStatisticsInfo protocolAdapterStatistics in ProtocolAdapterStatistics.Values)
            {
                var physicalProtocolAdapterId = protocolAdapterStatistics.ProtocolAdapterInternalId;
                // Cluster and weight details appear only for adapters known to the cluster
                // manager.
                bool isPhysicalProtocolAdapter = TEAvailableMSServices.PAClusterManager.TryGetClusterProtocolAdapterIdFromPhysicalProtocolAdapterId(physicalProtocolAdapterId, out string clusterProtocolId);
                if (isPhysicalProtocolAdapter)
                {
                    sb.Append($"Cluster PA {clusterProtocolId}: ");
                }

                sb.Append($"Physical PA {physicalProtocolAdapterId}: ");
                sb.Append($"#Sent messages: {protocolAdapterStatistics.NumMessagesSentTo}");
                sb.Append($" (#Devices batched: {protocolAdapterStatistics.NumDevicesBatchedInMessages})");
                sb.Append($", #Received messages: {protocolAdapterStatistics.NumMessagesReceivedFrom}");

                if(isPhysicalProtocolAdapter)
                {
                    // Print PA's current weight by which proportionally more messages are routed through it
                    sb.Append($", Current PA weight: {TEAvailableMSServices.PAClusterManager.GetCurrentPAWeight(physicalProtocolAdapterId)}");
                }
                
                sb.AppendLine();
            }
            // The whole report is written as a single log entry.
            Log.Debug(sb.ToString());
        }

        /// <summary>
        /// Adds a value to a long value, without overflow https://stackoverflow.com/questions/14730407/convert-an-integer-thats-over-2147483647-in-c#answer-15391754
        /// And assigns a minimum value of 0 if overflow occurs
        /// </summary>
        /// <param name="property">A long value</param>
        /// <param name="value">Value to add</param>
        private static void AddValueAndClampToPositive(ref long property, int value)
        {
            // Interlocked.Add wraps on overflow: long.MaxValue + 1 gives long.MinValue. The
            // negative result then resets the counter to 0.
            if (Interlocked.Add(ref property, value) < 0)
            {
                Interlocked.Exchange(ref property, 0);
            }
        }
    }
}
