using Serilog;
using Dratavo.Connect.TransactionEngine.Communication;
using Dratavo.Connect.TransactionEngine.Configurations;
using Dratavo.Connect.TransactionEngine.Connections;
using Dratavo.Connect.TransactionEngine.MessageHandlers;
using Dratavo.Connect.TransactionEngine.Statistics;
using Dratavo.Connect.TransactionEngine.Transactions;
using Dratavo.Connect.Common.HealthCheck;
using System;
using System.Collections.Generic;
using Priorities = Dratavo.Connect.Common.ProcessingPriorities.Priorities;

namespace Dratavo.Connect.TransactionEngine
{
    /// <summary>
    /// Lifecycle is Run once with a configuration, then StartAllowingConnectionsFromPA to open the
    /// adapter port. Dispose comes from IDisposable.
    /// </summary>
    public interface ITransactionEngine : IDisposable
    {
        /// <summary>
        /// This method is used to run the Transaction Engine core. It should be run only once.
        /// </summary>
        /// <param name="configuration">Configuration of Transaction Engine.</param>
        void Run(Configuration configuration);

        /// <summary>
        /// This method is used to open the communication port between Protocol Adapters and Transaction Engine.
        /// </summary>
        void StartAllowingConnectionsFromPA();

        /// <summary>
        /// Get the list of certificates used by Transaction Engine.
        /// </summary>
        /// <returns>List of certificates.</returns>
        List<CertificateData> GetCertificateList();

        /// <summary>
        /// Close current connection with PA and start a new one immediately
        /// </summary>
        void RestartPAConnectionManager(Configuration configuration);
        
        /// <summary>
        /// Clean the cache related to the Cluster PAs
        /// </summary>
        void CleanClusterPARelatedCache(IEnumerable<string> clusterPaInternalIds);
        
        /// <summary>
        /// Clean the cache related to the devices
        /// </summary>
        void CleanDevicesRelatedCache(IEnumerable<string> deviceInternalIds);

        /// <summary>
        /// Disconnects the specified PA triggered by MS.
        /// </summary>
        /// <param name="protocolAdapterInternalId">The internal ID of the protocol adapter to disconnect</param>
        void DisconnectProtocolAdapter(string protocolAdapterInternalId);
    }
}
