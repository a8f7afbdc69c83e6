namespace Dratavo.Connect.Common.Logging;

using System.IO;
using Microsoft.Extensions.Configuration;
using Serilog;
using Serilog.Core;

/// <summary>
/// Each Configure method replaces the global Serilog logger with a new one.
/// </summary>
public static class SerilogHelper
{
    public static void ConfigureFromStandaloneJsonFile(string fileName = SerilogConstants.StandaloneSerilogConfigFileName)
    {
        var builder = new ConfigurationBuilder()
            .AddJsonFile(fileName, false, true);

        var configuration = builder.Build();
        Serilog.Log.Logger = new LoggerConfiguration()
            .ReadFrom.Configuration(configuration)
            .CreateLogger();
    }

    public static void ConfigureWithAdditionalFileSink(string fileName, string additionalFilePath)
    {
        // The directory and the file are made first if missing so the file sink target exists before
        // logging starts.
        Directory.CreateDirectory(Path.GetDirectoryName(additionalFilePath));
        File.Open(additionalFilePath, FileMode.OpenOrCreate).Dispose();
        var builder = new ConfigurationBuilder()
            .AddJsonFile(fileName, false, true);

        var configuration = builder.Build();
        // Rolls at 100 MiB (104857600 bytes) and keeps two files.
        Serilog.Log.Logger = new LoggerConfiguration()
            .ReadFrom.Configuration(configuration)
            .WriteTo.File(additionalFilePath,
                outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Level:u5}] [{ThreadId,2}] {ShortTypeName} - {Message:lj}{NewLine}{Exception}",
                fileSizeLimitBytes: 104857600,
                rollOnFileSizeLimit: true,
                retainedFileCountLimit: 2)
            .CreateLogger();
    }

    public static void ConfigureFromStandaloneJsonFileForConnectComponent(string componentId)
    {
        var builder = new ConfigurationBuilder()
            .AddJsonFile(SerilogConstants.StandaloneSerilogConfigFileName, false, true);

        var configuration = builder.Build();
        Serilog.Log.Logger = new LoggerConfiguration()
            .ReadFrom.Configuration(configuration)
            .Enrich.WithProperty(SerilogConstants.ComponentIdPropertyName, componentId)
            .CreateLogger();
    }
    /// <summary>
    /// Writes a log entry only if the log level is set to debug.
    /// </summary>
    /// <param name="logger">The logger instance.</param>
    /// <param name="toLogIfDebug">The debug message; currently not written.</param>
    /// <param name="toLogIfNotDebug">Optional message, written at debug level when given.</param>
    public static void IfDebug(this ILogger logger, string toLogIfDebug, string toLogIfNotDebug = null)
    {
        // Only the second message is written, at Debug; the first argument is ignored.
        if (toLogIfNotDebug != null)
        {
            logger.Debug(toLogIfNotDebug);
        }
    }

    // create the with context params method in case we have the msg, device, dt and protocol data holy moly
    public static ILogger WithContextParams(this ILogger logger,
                    string messageId = null,
                    string deviceId = null,
                    string deviceTypeId = null,
                    string protocolId = null,
                    string protocolInstanceId = null,
                    int? transactionId = null,
                    byte? priority = null,
                    string operationId = null)
    {
        // Every property is attached even when null, so events always carry these keys, possibly
        // empty.
        return logger.ForContext("MessageId", messageId)
                     .ForContext("DeviceId", deviceId)
                     .ForContext("DeviceTypeId", deviceTypeId)
                     .ForContext("ProtocolId", protocolId)
                     .ForContext("ProtocolInstanceId", protocolInstanceId)
                     .ForContext("TransactionId", transactionId)
                     .ForContext("Priority", priority)
                     .ForContext("OperationId", operationId);

    }

    public static void ConfigureForComponentNoId(IConfigurationRoot configuration)
    {
        Serilog.Log.Logger = new LoggerConfiguration()
            .ReadFrom.Configuration(configuration)
            .CreateLogger();

        // The shared switch is not attached to this logger; only LogLevelUpdater's own logger is
        // set up here.
        LogLevelUpdater.SetLogLevelOnStartup();
    }
}
