/*
 * Owns the single ProtocolAdapterServer for the process and the certificate records reported for
 * health checks. Initialize picks the server certificate from configuration, preferring an
 * in-memory certificate over a file path, and picks an optional root CA the same way. It records
 * both as CertificateData, builds the server under connectionLock and, when configured, turns on
 * periodic statistics printing. StartAllowingConnections must come after Initialize to start that
 * server. Close shuts the server down but keeps the instance, while Stop disposes it, drops the
 * reference and empties the certificate list, so only a new Initialize brings it back.
 */
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.HealthCheck;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.TransactionEngine.Communication;
using Dratavo.Connect.TransactionEngine.Configurations;
using Dratavo.Connect.TransactionEngine.MessageHandlers;
using Dratavo.Connect.TransactionEngine.Statistics;

namespace Dratavo.Connect.TransactionEngine.Connections
{
    /// <summary>
    /// Maintains connection management to the various Transaction Engines
    /// </summary>
    internal static class PAConnectionManager
    {
        private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod()?.DeclaringType);
        /// <summary>
        /// Guards the connection field so that creation, start, close and disposal do not
        /// interleave across threads.
        /// </summary>
        private static readonly object connectionLock = new ();

        /// <summary>
        /// Holds the server certificate first and, when a root CA is configured, the root
        /// certificate second; it is refilled on each Initialize.
        /// </summary>
        private static List<CertificateData> certificateDataList = [];

        private static ProtocolAdapterServer? connection;

        /// <summary>
        /// Closes all open communications.
        /// </summary>
        internal static void Close()
        {
            lock (connectionLock)
            {
                // Close leaves the instance in place, so a later StartAllowingConnections calls
                // Start on the same server object.
                connection?.Close();
            }
        }

        internal static void Stop()
        {
            lock (connectionLock)
            {
                connection?.Dispose();
                // With the field null, StartAllowingConnections and Close do nothing until
                // Initialize runs again.
                connection = null;

                certificateDataList.Clear();
            }
        }

        internal static void StartAllowingConnections()
        {
            // ProtocolManager is told to allow connections before the server is started, and this
            // call happens even when no server has been initialized.
            ProtocolManager.StartAllowingConnections();
            lock (connectionLock)
            {
                connection?.Start();
            }
        }

        internal static IProtocolAdapterServer? GetConnection()
        {
            lock (connectionLock)
            {
                return connection;
            }
        }

        /// <summary>
        /// Returns the same object as GetConnection, but reads the field without taking
        /// connectionLock.
        /// </summary>
        internal static IProtocolAdapterServer? GetSessionHandler() => connection;

        internal static bool Initialize(Configuration configuration)
        {
            Log.Debug("Initializing ...");

            // The list is cleared before the certificate is checked, so a call that returns false
            // leaves it empty while any previous connection is left as it was.
            certificateDataList.Clear();

            int protocolAdapterPort = configuration.ProtocolAdapterPort;
            string certificatePath = configuration.CertificatePath;
            var certificate = configuration.Certificate;

            if (certificate == null)
            {
                if (!string.IsNullOrEmpty(certificatePath))
                {
                    Log.Debug("Using certificate from configuration path");
                    // The X509Certificate2 constructor throws if the file cannot be read or the
                    // password is wrong; nothing here catches that, so the exception leaves
                    // Initialize.
                    certificate = new X509Certificate2(certificatePath, configuration.CertificatePassword);
                }
                else
                {
                    Log.Error("Failed to read certificate path from configuration");
                    // This return comes before any server is created or statistics printing is
                    // enabled.
                    return false;
                }
            }
            else
            {
                Log.Debug("Using certificate from db");
            }

            Log.Information("cert being used: {CertificateThumbprint}", certificate.Thumbprint);

            // NotAfter is converted to UTC so the expiry recorded for health checks does not
            // depend on the host's time zone.
            certificateDataList.Add(new CertificateData(certificate.Thumbprint,
                ComponentType.ManagementServer,
                certificate.NotAfter.ToUniversalTime(),
                CertificateType.server,
                Common.Certificate.Protocol.Ssl,
                ComponentType.PA));

            lock (connectionLock)
            {
                var certificateRootCa = configuration.CertificateCa;
                // An in-memory root CA wins over RootCertificatePath; with neither set, the server
                // is built by the constructor that takes no CA.
                if (certificateRootCa == null && !string.IsNullOrEmpty(configuration.RootCertificatePath))
                {
                    certificateRootCa = new X509Certificate2(configuration.RootCertificatePath, configuration.CertificatePasswordCa);
                }


                if (certificateRootCa != null)
                {
                    // get the certificate for health check
                    var dbCa = certificateRootCa.MapToCertificateData(ComponentType.ManagementServer, CertificateType.root, Common.Certificate.Protocol.Ssl, protocolAdapterPort);
                    certificateDataList.Add(dbCa);

                    connection = new ProtocolAdapterServer(
                        protocolAdapterPort,
                        certificate,
                        configuration.TePaIncomingProcessingTasksPerCore,
                        certificateRootCa);
                }
                else
                {
                    connection = new ProtocolAdapterServer(
                        protocolAdapterPort,
                        certificate,
                        configuration.TePaIncomingProcessingTasksPerCore);
                }
            }

            if (configuration.EnablePrintingOfPaStatistics)
            {
                // Reached only on the success path, so a missing certificate never starts
                // statistics printing.
                PAStatisticsService.EnablePeriodicPrintingOfPAStatistics(
                    configuration.PaStatisticsPrintingInterval);
            }

            Log.Information("Initialization successful");
            return true;
        }

        internal static List<CertificateData> GetCertificateList()
        {
            // Returns the live list rather than a copy, so callers see it cleared and refilled by
            // later Stop and Initialize calls.
            return certificateDataList;
        }
    }
}
