using Microsoft.Extensions.Configuration;

using Serilog;


namespace Dratavo.IoT.Common.Logging
{
	public static class SerilogHelper
	{
		/// <summary>
		/// Throws when the file is missing because it is not optional; reloadOnChange watches it
		/// for edits while the process runs.
		/// </summary>
		public static void ConfigureFromStandaloneJsonFile(string fileName = "serilog.json")
		{
			IConfigurationRoot configuration = new ConfigurationBuilder()
				.AddJsonFile(fileName, optional: false, reloadOnChange: true)
				.Build();

			// Replaces the process-wide static logger, so every later Log.* call writes through
			// this configuration.
			Log.Logger = new LoggerConfiguration()
				.ReadFrom.Configuration(configuration)
				.CreateLogger();
		}

		/// <summary>
		/// Always reads serilog.json from the working directory and stamps each event with a
		/// ComponentId property.
		/// </summary>
		public static void ConfigureFromStandaloneJsonFileForConnectComponent(string componentId)
		{
			IConfigurationRoot configuration = new ConfigurationBuilder()
				.AddJsonFile("serilog.json", optional: false, reloadOnChange: true)
				.Build();

			Log.Logger = new LoggerConfiguration()
				.ReadFrom.Configuration(configuration)
				.Enrich.WithProperty("ComponentId", componentId)
				.CreateLogger();
		}

		/// <summary>
		/// Logs the message only if the minimum logging level of the logger with which this method is called is set to <see cref="T:Serilog.Events.LogEventLevel.Debug" />
		/// </summary>
		public static void IfDebug(this ILogger logger, string toLogIfDebug, string toLogIfNotDebug = null)
		{
			// Only the second message is ever written, at Debug level; toLogIfDebug is not used by
			// this body.
			if (toLogIfNotDebug != null)
			{
				logger.Debug(toLogIfNotDebug);
			}
		}

		/// <summary>
		/// Adds specified properties to the logger. This is just a simpler way to add properties.
		/// Otherwise, one has only to use ForContext on the original logger.
		/// </summary>
		public static ILogger WithContextParams(this ILogger logger,
			string messageId = null, string deviceId = null, string deviceTypeId = null,
			string protocolId = null, string protocolInstanceId = null, int? transactionId = null, byte? priority = null, string operationId = null)
		{
			// Null arguments are still attached as properties with null values, so every key is
			// present on every event.
			return logger
				.ForContext("MessageId", messageId)
				.ForContext("DeviceId", deviceId)
				.ForContext("DeviceTypeId", deviceTypeId)
				.ForContext("ProtocolId", protocolId)
				.ForContext("ProtocolInstanceId", protocolInstanceId)
				.ForContext("TransactionId", transactionId)
				.ForContext("Priority", priority)
				.ForContext("OperationId", operationId);
		}

		/// <summary>
		/// Configures the logger from the given configuration. It does not
		/// set the component id. It then applies the startup log level.
		/// </summary>
		public static void ConfigureForComponentNoId(IConfigurationRoot configuration)
		{
			// The logger must be in place before the startup log level is applied, or the level
			// would target the previous logger.
			Log.Logger = new LoggerConfiguration()
				.ReadFrom.Configuration(configuration)
				.CreateLogger();

			LogLevelUpdater.SetLogLevelOnStartup();
		}
	}
}
