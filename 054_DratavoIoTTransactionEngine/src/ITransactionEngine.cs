using Dratavo.IoT.Common.HealthCheck;
using Dratavo.IoT.TransactionEngine.Configurations;
using System;
using System.Collections.Generic;

namespace Dratavo.IoT.TransactionEngine
{
    /// <summary>
    /// Interface for the Transaction Engine
    /// </summary>
    public interface ITransactionEngine:IDisposable
    {
        /// <summary>
        /// Initializes the TE for the given configurations
        /// </summary>
        void Run(Configuration configuration);

        /// <summary>
        /// Starts accepting new connections
        /// </summary>
        void StartAllowingConnectionsFromPA();

        /// <summary>
        /// Gets certificate used by TE with it's expiration date
        /// </summary>
        /// <returns></returns>
        List<CertificateData> GetCertificateList();

        /// <summary>
        /// Restart PA connection manager with new configuration/certificate
        /// </summary>
        /// <param name="configuration"></param>
        void RestartPAConnectionManager(Configuration configuration);

        /// <summary>
        /// Will clean all the cache of devices that are part of a given cluster PA.
        /// </summary>
        /// <param name="clusterPaInternalIds"></param>
        void CleanClusterPARelatedCache(IEnumerable<string> clusterPaInternalIds);

        /// <summary>
        /// Will clean all the cache of devices provided.
        /// </summary>
        /// <param name="deviceInternalIds"></param>
        void CleanDevicesRelatedCache(IEnumerable<string> deviceInternalIds);

        /// <summary>
        /// Will disconnect the given protocol adapter(if connected).
        /// </summary>
        /// <param name="protocolAdapterInternalId"></param>
        void DisconnectProtocolAdapter(string protocolAdapterInternalId);
    }
}
