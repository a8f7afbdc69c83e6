using System;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.Connect.TransactionEngine.Configurations
{
    /// <summary>
    /// These configuration items are required by the Transaction Engine.
    /// </summary>
    public sealed class Configuration
    {
        /// <summary>
        /// Times are in milliseconds. For example, 3 minutes is 180000 and 60 seconds is 60000. The
        /// constructor overwrites these defaults.
        /// </summary>
        internal int InactivityTimeoutDuration { get; set; } = (int)TimeSpan.FromMinutes(3).TotalMilliseconds;
        internal int PongTimeoutDuration { get; set; } = (int)TimeSpan.FromSeconds(60).TotalMilliseconds;
        internal bool EnablePrintingOfPaStatistics { get; set; } = true;
        /// <summary>
        /// The default of 1 hour is 3600000 ms.
        /// </summary>
        internal int PaStatisticsPrintingInterval { get; set; } = (int)TimeSpan.FromHours(1).TotalMilliseconds;

        /// <summary>
        /// Path, password and component ID properties are not set here and stay null until they are
        /// assigned elsewhere.
        /// </summary>
        public Configuration(X509Certificate2 caCert, X509Certificate2 cert, int listenPort, int inactivityTimeoutDuration, int pongTimeoutDuration,
            bool enablePrintingOfPaStatistics, int paStatisticsPrintingInterval, int tePaIncomingProcessingTasksPerCore)
        {
            CertificateCa = caCert;
            Certificate = cert;
            ProtocolAdapterPort = listenPort;
            InactivityTimeoutDuration = inactivityTimeoutDuration;
            PongTimeoutDuration = pongTimeoutDuration;
            EnablePrintingOfPaStatistics = enablePrintingOfPaStatistics;
            PaStatisticsPrintingInterval = paStatisticsPrintingInterval;
            TePaIncomingProcessingTasksPerCore = tePaIncomingProcessingTasksPerCore;
        }

        /// <summary>
        /// Certificate file path.
        /// </summary>
        internal string CertificatePath { get; set; }
        /// <summary>
        /// Protocol Adapter running port.
        /// </summary>
        internal int ProtocolAdapterPort { get; set; }
        /// <summary>
        /// Root certificate file path.
        /// </summary>
        internal string RootCertificatePath { get; set; }
        /// <summary>
        /// Transaction Engine's ID sent to Management Server.
        /// </summary>
        internal string ComponentId { get; set; }
        /// <summary>
        /// Certificate password.
        /// </summary>
        internal string CertificatePassword { get; set; }
        /// <summary>
        /// Root certificate password.
        /// </summary>
        internal string CertificatePasswordCa { get; set; }
        /// <summary>
        /// The security certificate to use for the communications server.
        /// </summary>
        internal X509Certificate2 Certificate { get; set; }
        /// <summary>
        /// The certificate authority to use for loading root PA certificate.
        /// </summary>
        internal X509Certificate2 CertificateCa { get; set; }

        /// <summary>
        /// Number of tasks per CPU core used for processing incoming Protocol Adapter messages.
        /// </summary>
        internal int TePaIncomingProcessingTasksPerCore { get; set; }
    }
}
