/*
 * Holds the one process-wide ProtocolAdapterServer for PA-to-TE traffic behind a lock and records
 * the certificates it uses. Initialize must run first: it resolves the server certificate and
 * optional CA, fills the certificate list and creates the server. StartAllowingConnections then
 * starts the protocol manager and the server. Close stops listening but keeps the server object;
 * Stop disposes it, clears the reference and empties the certificate list, so Initialize must run
 * again before another start.
 */
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.HealthCheck;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.TransactionEngine.Configurations;
using Dratavo.IoT.TransactionEngine.MessageHandlers;
using Dratavo.IoT.TransactionEngine.Statistics;
using System;
using System.Collections.Generic;
using System.Reflection;
using ILogger = Serilog.ILogger;


namespace Dratavo.IoT.TransactionEngine.Connections
{
    /// <summary>
    /// PA to TE connections
    /// </summary>
    internal static class PAConnectionManager
    {
        // ReSharper disable once InconsistentNaming
        private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);
        /// <summary>
        /// Guards reads and writes of connection so that Initialize, Stop and the start and stop
        /// calls do not interleave on a server being replaced.
        /// </summary>
        private static readonly object connectionLock = new object();

        /// <summary>
        /// Null until Initialize succeeds and again after Stop; the calls below use the
        /// null-conditional operator, so calling them before Initialize does nothing.
        /// </summary>
        private static ProtocolAdapterServer connection;

        /// <summary>
        /// Rebuilt by each Initialize: one TE_Server entry, plus a CA entry when a root certificate
        /// was found.
        /// </summary>
        private static List<CertificateData> certificateDataList = new ();


        /// <summary>
        /// Closes down all server connection.
        /// </summary>
        internal static void Close()
        {
            lock (connectionLock)
            {
                connection?.Close();
            }
        }

        /// <summary>
        /// Stop accepting any incoming connections
        /// </summary>
        internal static void Stop()
        {
            lock (connectionLock)
            {
                // Dispose also calls Close on the server, so Stop covers what Close does.
                connection?.Dispose();
                connection = null;
                certificateDataList.Clear();
            }
        }

        /// <summary>
        /// Start accepting incoming connections
        /// </summary>
        internal static void StartAllowingConnections()
        {
            // ProtocolManager is called before the server starts; ProcessInitialConnection
            // disconnects any PA whose handshake arrives while ProtocolManager.IsInitialized is
            // false.
            ProtocolManager.StartAllowingConnections();

            lock (connectionLock)
            {
                connection?.Start();
            }
        }

        /// <summary>
        /// Gets current connection
        /// </summary>
        /// <returns>The connection.</returns>
        internal static IProtocolAdapterServer GetConnection()
        {
            lock (connectionLock)
            {
                return connection;
            }
        }

        /// <summary>
        /// Gets current connection, same as <see cref="GetConnection"/>
        /// </summary>
        /// <returns></returns>
        internal static IProtocolAdapterServer GetSessionHandler()
        {
            // Returns the same field as GetConnection, but reads it without taking connectionLock.
            return connection;
        }

        /// <summary>
        /// initializes a ProtocolAdapterServer Object
        /// </summary>
        internal static bool Initialize(Configuration configuration)
        {
            Log.Debug("Initializing ...");
            // Cleared first so a repeated Initialize keeps no entries from earlier certificates;
            // after the false return below the list stays empty.
            certificateDataList.Clear();

            int paPort = configuration.ProtocolAdapterPort;
            string certificatePath = configuration.CertificatePath;

            var certificate = configuration.Certificate;
            // A certificate object already set on the configuration wins; the file path and
            // password are used only when it is null, and with neither the method returns false
            // before any server is created.
            if (certificate == null)
            {
                if (!string.IsNullOrEmpty(certificatePath))
                {
                    Log.Debug("Using certificate from configuration path");
                    certificate = new(certificatePath, configuration.CertificatePassword);
                }
                else
                {
                    Log.Error("Failed to read certificate path from configuration");
                    return false;
                }
            }
            else
            {
                Log.Debug("Using certificate from db");
            }

            Log.Information("cert being used: {CertificateThumbprint}", certificate.Thumbprint);
            // NotAfter is converted to UTC so the recorded expiry does not depend on the machine's
            // time zone.
            certificateDataList.Add(new CertificateData(
                certificate.Thumbprint,
                ComponentType.TransactionEngine,
                expirationDateUtc: certificate.NotAfter.ToUniversalTime(),
                certificateType: CertificateType.TE_Server,
                protocol: Common.Certificate.Protocol.PA_TE,
                endpointComponent: ComponentType.ProtocolAdapter));
            lock (connectionLock)
            {
                // Attempt to create root certificate instance from configuration
                var rootCertificate = configuration.CertificateCa;
                // Same precedence as for the server certificate, but a missing CA is not an error:
                // the server is then built without one.
                if (rootCertificate == null && !string.IsNullOrEmpty(configuration.RootCertificatePath))
                {
                    rootCertificate = new(configuration.RootCertificatePath, configuration.CertificatePasswordCa);
                }

                if (rootCertificate != null)
                {
                    certificateDataList.Add(new CertificateData(
                        rootCertificate.Thumbprint,
                        ComponentType.TransactionEngine,
                        expirationDateUtc: rootCertificate.NotAfter.ToUniversalTime(),
                        certificateType: CertificateType.CA,
                        protocol: Common.Certificate.Protocol.CA));
                    connection = new ProtocolAdapterServer(
                        paPort,
                        certificate,
                        configuration.TePaIncomingProcessingTasksPerCore,
                        rootCertificate);
                }
                else
                {
                    connection = new ProtocolAdapterServer(
                        paPort,
                        certificate,
                        configuration.TePaIncomingProcessingTasksPerCore);
                }
            }

            if (configuration.EnablePrintingOfPaStatistics)
            {
                PAStatisticsService.EnablePeriodicPrintingOfPAStatistics(configuration.PaStatisticsPrintingInterval);
            }

            Log.Information("Initialization successful");
            return true;
        }

        /// <summary>
        /// Returns the live list rather than a copy, so callers see it emptied by Stop and refilled
        /// by the next Initialize.
        /// </summary>
        internal static List<CertificateData> GetCertificateList()
        {
            return certificateDataList;
        }
    }
}
