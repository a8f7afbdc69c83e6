using System.Security.Cryptography.X509Certificates;

namespace Dratavo.IoT.TransactionEngine.Configurations
{
    /// <summary>
    /// Configurations for the Transaction Engine
    /// </summary>
    public sealed class Configuration
    {
        /// <summary>
        /// The duration client must wait for response when pinging
        /// the client, in milliseconds.
        /// </summary>
        internal int InactivityTimeoutDuration { get; set; } = 180000;

        /// <summary>
        /// The duration the application must wait to trigger the pong, in milliseconds.
        /// </summary>
        internal int PongTimeoutDuration { get; set; } = 60000;

        /// <summary>
        /// Determines whether the TE will periodically print PA statistics to the log.
        /// </summary>
        internal bool EnablePrintingOfPaStatistics { get; set; } = true;

        /// <summary>
        /// How often to print PA statistics.
        /// </summary>
        internal int PaStatisticsPrintingInterval { get; set; } = 3600000;

        /// <summary>
        /// The path to the file containing certificate used by TE
        /// </summary>
        internal string CertificatePath { get; set; }
        /// <summary>
        /// The port to listen on
        /// </summary>
        internal int ProtocolAdapterPort { get; set; }
        /// <summary>
        /// Relative path to root certificate used by TE.
        /// </summary>
        internal string RootCertificatePath { get; set; }
        /// <summary>
        /// Component identifier, which is unique for each service node instance.
        /// </summary>
        internal string ComponentId { get; set; }
        /// <summary>
        /// The password used to interact with the certificate
        /// </summary>
        internal string CertificatePassword { get; set; }
        /// <summary>
        /// The password used to interact with the CA certificate
        /// </summary>
        internal string CertificatePasswordCa { get; set; }
        /// <summary>
        /// TLS certificate used for connecting to PA.
        /// This may be populated from Datalayer.
        /// </summary>
        internal X509Certificate2 Certificate { get; set; }
        /// <summary>
        /// Root CA Certificate to validate server certificate for.
        /// This may be populated from Datalayer.
        /// </summary>
        internal X509Certificate2 CertificateCa { get; set; }
        /// <summary>
        /// The amount of tasks created per core on machine, used to determine
        /// amount of threads to process messages in PA incoming message buffer
        /// </summary>
        internal int TePaIncomingProcessingTasksPerCore { get; set; }

        /// <summary>
        /// Every timing value comes from the arguments, so the initializers (180000 ms = 3 min,
        /// 60000 ms = 1 min, 3600000 ms = 1 h) never survive construction. CertificatePath,
        /// RootCertificatePath, ComponentId and both passwords stay null here and must be set
        /// afterwards when no certificate object is passed.
        /// </summary>
        public Configuration(X509Certificate2 caCert, X509Certificate2 cert, int listenPort,
            int inactivityTimeoutDuration, int pongTimeoutDuration,
            bool enablePrintingOfPaStatistics, int paStatisticsPrintingInterval,
            int tePaIncomingProcessingTasksPerCore)
        {
            // Either certificate may be null; PAConnectionManager.Initialize then loads it from
            // RootCertificatePath or CertificatePath instead.
            CertificateCa = caCert;
            Certificate = cert;
            ProtocolAdapterPort = listenPort;
            InactivityTimeoutDuration = inactivityTimeoutDuration;
            PongTimeoutDuration = pongTimeoutDuration;
            EnablePrintingOfPaStatistics = enablePrintingOfPaStatistics;
            PaStatisticsPrintingInterval = paStatisticsPrintingInterval;
            // Passed unchanged to MultiTaskBufferConfig.TasksPerCore; no range check is made here.
            TePaIncomingProcessingTasksPerCore = tePaIncomingProcessingTasksPerCore;
        }
    }
}
