using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;
using System.Security.Cryptography.X509Certificates;
using Serilog;


namespace Dratavo.Connect.Common.Logging
{
    public static class GlobalLogManager
    {
        private static ILoggerFactory _loggerFactory;
        private static ILoggingServiceApiClient LoggingServiceApiClient;
        /// <summary>
        /// Lazy so the logger can be created before Serilog is configured.
        /// </summary>
        private static readonly Serilog.ILogger Log;

        static  GlobalLogManager()
        {
            Log = new LazyLogger(typeof(GlobalLogManager));
        }

        /// <summary>
        /// From this call on, CreateLogWrapper uses this factory; wrappers created earlier stay as
        /// they were.
        /// </summary>
        public static void Initialize(ILoggerFactory loggerFactory)
        {
            _loggerFactory = loggerFactory;
            Initialized = true;
        }

        /// <summary>
        /// Initializes the global log manager with Serilog.
        /// </summary>
        public static void InitializeWithSerilog()
        {
            // Clears other providers so output goes only through Serilog.
            var loggerFactory = LoggerFactory.Create(builder =>
            {
                builder.ClearProviders();
                builder.AddSerilog();
            });
            Initialize(loggerFactory);
            Initialized = true;
        }

        /// <summary>
        /// Establishes if the logger is set up.
        /// </summary>
        public static bool Initialized { get; private set; }

        /// <summary>
        /// Set the type of logging service API client
        /// </summary>
        public static ILoggingServiceApiClient InitializeLsClient(Func<ILoggingServiceApiClient> clientFactory)
        {
            // Only the first factory is used; later calls return the existing client until
            // ClearLsClient runs.
            LoggingServiceApiClient ??= clientFactory.Invoke();
            return LoggingServiceApiClient;
        }

        /// <summary>
        /// Get the logging service client instance
        /// </summary>
        public static ILoggingServiceApiClient GetLsClient()
        {
            // Throws rather than returning null when InitializeLsClient has not been called.
            if(LoggingServiceApiClient == null) 
            { 
                throw new Exception("LoggingServiceApiClient is not initialized");
            }
            return LoggingServiceApiClient;
        }

        [SuppressMessage("Performance", "CA1822:Mark members as static")]
        public static void ClearLsClient()
        {
            LoggingServiceApiClient = null;
        }
        
        /// <summary>
        /// Get the configured logger to log using the specific type
        /// </summary>
        public static ILogWrapper CreateLogWrapper(Type type)
        {
            // Before initialization, callers get a SafeLogWrapper instead of failing.
            if (!Initialized)
            {
                return new SafeLogWrapper(type);
            }
        
            return _loggerFactory.CreateLogWrapper(type);
        }

       
        /// <summary>
        /// Get the configured logger for T
        /// </summary>
        public static ILogWrapper CreateLogWrapper<T>()
        {
            return CreateLogWrapper(typeof(T));
        }
        
        /// <summary>
        /// Set the RootCertificate in LoggingServiceApiClient
        /// </summary>
        /// <param name="certificate"></param>
        public static void SetLsClientRootCertificate(X509Certificate2 certificate)
        {
            // Any exception here is logged and swallowed, including when no client has been set.
            try
            {
                LoggingServiceApiClient.SetRootCertificate(certificate);
            }
            catch (Exception ex)
            {
                Log.Error("Exception occurred in setting the root certificate for LoggingServiceApiClient {EMessage}", ex.Message);
            }
        }
    }
}
