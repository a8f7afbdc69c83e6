/*
 * Holds the process-wide logging state: an ILoggerFactory set by Initialize or
 * InitializeWithSerilog, and a single logging-service API client. CreateLogWrapper returns a
 * SafeLogWrapper before initialization; that wrapper comes back here once Initialized is true.
 * After initialization, the wrapper is built from the stored factory. InitializeLsClient creates
 * the client only on its first call. GetLsClient throws until that has happened, and ClearLsClient
 * resets it so that the next InitializeLsClient runs its factory again.
 */
using Microsoft.Extensions.Logging;
using Serilog;
using System;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.IoT.Common.Logging
{
    public static class GlobalLogManager
    {
        private static ILoggerFactory _loggerFactory;
        private static ILoggingServiceApiClient LoggingServiceApiClient;

        private static readonly Serilog.ILogger Log;

        static GlobalLogManager()
        {
            // Used only to report failures inside this class, such as a failed root-certificate
            // update.
            Log = new LazyLogger(typeof(GlobalLogManager));
        }

        public static void Initialize(ILoggerFactory loggerFactory)
        {
            _loggerFactory = loggerFactory;
            // The flag is set after the factory is stored, so a SafeLogWrapper that sees true also
            // finds a factory to build from.
            Initialized = true;
        }

        public static void InitializeWithSerilog()
        {
            Initialize(LoggerFactory.Create(builder =>
            {
                builder.ClearProviders();
                // A null logger makes the Serilog provider write to the static Serilog.Log.Logger,
                // and dispose: false keeps this factory from disposing that shared logger.
                builder.AddSerilog(logger: null, dispose: false);
            }));
            Initialized = true;
        }

        public static bool Initialized { get; private set; } = false;

        public static ILoggingServiceApiClient InitializeLsClient(Func<ILoggingServiceApiClient> clientFactory)
        {
            // Later calls get the existing client, and their factory is never invoked.
            if (LoggingServiceApiClient == null)
            {
                LoggingServiceApiClient = clientFactory();
            }

            return LoggingServiceApiClient;
        }

        public static ILoggingServiceApiClient GetLsClient()
        {
            if (LoggingServiceApiClient == null)
            {
                throw new Exception("LoggingServiceApiClient is not initialized");
            }

            return LoggingServiceApiClient;
        }

        public static void ClearLsClient()
        {
            LoggingServiceApiClient = null;
        }

        public static ILogWrapper CreateLogWrapper(Type type)
        {
            if (!Initialized)
            {
                return new SafeLogWrapper(type);
            }

            return _loggerFactory.CreateLogWrapper(type);
        }

        public static ILogWrapper CreateLogWrapper<T>()
        {
            return CreateLogWrapper(typeof(T));
        }

        public static void SetLsClientRootCertificate(X509Certificate2 certificate)
        {
            try
            {
                // If no client has been created, this call throws and is caught below. The
                // certificate is then not applied, and only an error is logged.
                LoggingServiceApiClient.SetRootCertificate(certificate);
            }
            catch (Exception e)
            {
                Log.Error("Exception occurred in setting the root certificate for LoggingServiceApiClient {EMessage}", e.Message);
            }
        }
    }
}
