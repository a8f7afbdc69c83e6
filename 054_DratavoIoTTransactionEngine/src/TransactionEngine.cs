/*
 * Exposes the engine to its host process. Run and RestartPAConnectionManager set up the PA
 * connection manager from a configuration, and StartAllowingConnectionsFromPA and
 * DisconnectProtocolAdapter act on that same manager. The two cache-cleaning calls forward ID
 * lists to the transaction handler singleton. Run only initializes, so the host must open
 * connections with a separate StartAllowingConnectionsFromPA call, whereas a restart stops,
 * reinitializes and opens connections in one step. Run and the restart log failures instead of
 * throwing them to the host.
 */
using System.Collections.Generic;
using System.Reflection;
using Dratavo.IoT.Common.HealthCheck;
using Dratavo.IoT.TransactionEngine.Configurations;
using Dratavo.IoT.TransactionEngine.Connections;
using Dratavo.IoT.TransactionEngine.Transactions;
using ILogger = Serilog.ILogger;
using Log = Serilog.Log;

//
// Interface between TransactionEngine and it's host processs.
//

namespace Dratavo.IoT.TransactionEngine
{
    public class TransactionEngine : ITransactionEngine
    {
        public void Run(Configuration configuration)
        {
            MainEngineRunner(configuration);
        }

        public void StartAllowingConnectionsFromPA()
        {
            PAConnectionManager.StartAllowingConnections();
        }

        public List<CertificateData> GetCertificateList()
        {
            return PAConnectionManager.GetCertificateList();
        }

        private static readonly ILogger Log = Serilog.Log.ForContext(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Main entry point of the program runner
        /// </summary>
        private void MainEngineRunner(Configuration configuration)
        {
            try
            {
                // A false result is logged as fatal and Run returns. An exception from Initialize
                // is logged and not rethrown, so in both cases the host gets no failure signal
                // from Run.
                if (!PAConnectionManager.Initialize(configuration))
                {
                    Log.Fatal("Failed to start TE Server PG Manager.");
                    return;
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "MainEngineRunner: ");
            }
        }

        public void RestartPAConnectionManager(Configuration configuration)
        {
            try
            {
                // Stopping first lets Initialize rebuild the manager from the new configuration.
                // If Initialize then fails, the manager is left stopped and connections are not
                // reopened.
                PAConnectionManager.Stop();
                if (!PAConnectionManager.Initialize(configuration))
                {
                    Log.Fatal("Failed to start TE Server PG Manager during MS restart with new certificates.");
                    return;
                }

                // This runs only when Initialize succeeded, so connections are allowed
                // only on an initialized manager.
                PAConnectionManager.StartAllowingConnections();
            }
            catch (Exception exp)
            {
                Log.Error(exp, "PA connection could not be restarted");
            }
        }

        public void CleanClusterPARelatedCache(IEnumerable<string> clusterPaInternalIds)
        {
            TransactionHandler.Instance.CleanClusterPARelatedCache(clusterPaInternalIds);
        }

        public void CleanDevicesRelatedCache(IEnumerable<string> deviceInternalIds)
        {
            TransactionHandler.Instance.CleanDevicesRelatedCache(deviceInternalIds);
        }

        public void DisconnectProtocolAdapter(string protocolAdapterInternalId)
        {
            // The null-conditional call makes this do nothing when the manager returns no
            // connection.
            PAConnectionManager.GetConnection()?.DisconnectClient(protocolAdapterInternalId);
        }

        public void Dispose()
        {
            // Dispose only stops the PA connection manager and does not touch the transaction
            // handler caches.
            PAConnectionManager.Stop();            
        }
    }
}
