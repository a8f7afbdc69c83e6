/*
 * Exposes the transaction engine's start-up, restart, cache clean-up and disconnect operations to
 * a host by delegating to the static PA connection manager and the transaction handler singleton.
 * Run only initializes the connection manager from the configuration; connections are accepted
 * once StartAllowingConnectionsFromPA is called separately. RestartPAConnectionManager does stop,
 * initialize and start in one call. TEAvailableMSServices holds a cluster manager that the host
 * supplies through Init. Initialization failures are logged as fatal and exceptions are caught and
 * logged, so none of these calls throws them to the host.
 */
using Serilog;

namespace Dratavo.Connect.TransactionEngine;

public class TEAvailableMSServices
{
    /// <summary>
    /// Static and settable only through Init, so it reads as null until Init has been called.
    /// </summary>
    internal static MessageHandlers.IPAClusterManager PAClusterManager { get; private set; }
    public static void Init(MessageHandlers.IPAClusterManager paClusterManager) => PAClusterManager = paClusterManager;
}

public class TransactionEngine : ITransactionEngine, IDisposable
{
    /// <summary>
    /// The logger is tagged with the declaring type found by reflection, so its events carry
    /// TransactionEngine as their source context.
    /// </summary>
    private readonly static ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    public void Run(Configurations.Configuration configuration)
    {
        MainEngineRunner(configuration);
    }

    public void StartAllowingConnectionsFromPA()
    {
        Connections.PAConnectionManager.StartAllowingConnections();
    }

    public List<Common.HealthCheck.CertificateData> GetCertificateList() => Connections.PAConnectionManager.GetCertificateList();

    private void MainEngineRunner(Configurations.Configuration configuration)
    {
        try
        {
            if (!Connections.PAConnectionManager.Initialize(configuration))
            {
                Log.Fatal("Failed to start TE Server PG Manager.");
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "MainEngineRunner: ");
        }
    }

    public void RestartPAConnectionManager(Configurations.Configuration configuration)
    {
        try
        {
            // The order is stop, then the same Initialize that Run uses, then the same start that
            // StartAllowingConnectionsFromPA uses.
            Connections.PAConnectionManager.Stop();

            // Reload PA certificates from the configurator so that newly generated
            // certificates (e.g. after certificate rotation) are used on restart.
            if (!Connections.PAConnectionManager.Initialize(configuration))
            {
                Log.Fatal("Failed to start TE Server PG Manager during MS restart with new certificates.");
            }

            // Also reached when Initialize returned false, because that case is only logged.
            Connections.PAConnectionManager.StartAllowingConnections();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "PA connection could not be restarted");
        }
    }
    
    public void CleanClusterPARelatedCache(IEnumerable<string> clusterPaInternalIds)
    {
        Transactions.TransactionHandler.Instance.CleanClusterPARelatedCache(clusterPaInternalIds);
    }

    public void CleanDevicesRelatedCache(IEnumerable<string> deviceInternalIds)
    {
        Transactions.TransactionHandler.Instance.CleanDevicesRelatedCache(deviceInternalIds);
    }

    public void DisconnectProtocolAdapter(string protocolAdapterInternalId)
    {
        // The null-conditional call does nothing when the manager has no current connection.
        Connections.PAConnectionManager.GetConnection()?.DisconnectClient(protocolAdapterInternalId);
    }

    /// <summary>
    /// Stops the static connection manager shared by every TransactionEngine instance, not state
    /// owned by this instance.
    /// </summary>
    public void Dispose() => Connections.PAConnectionManager.Stop();
}
