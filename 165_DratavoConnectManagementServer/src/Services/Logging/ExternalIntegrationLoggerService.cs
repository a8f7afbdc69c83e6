/*
 * Builds one Serilog logger per external integration type from a JSON array of logger definitions
 * held in MSParameterInfo, and hands out copies of them tagged with a caller's type.
 * ConfigureExternalIntegrationLoggers must run first: until it has stored a logger for a type,
 * CreateLoggerWithContext returns null for that type. Each array element names its type under the
 * ExternalIntegrationLoggerType key and is passed whole to SerilogConfigHelper. Failures are
 * logged and skipped, so one bad element does not stop the rest, and nothing is thrown to the
 * caller.
 */
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.Extensions;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Dratavo.Connect.ManagementServer.Services.Logging;

/// <summary>
/// Creates external integration specific loggers based on the configured JSON logger definitions
/// </summary>
public class ExternalIntegrationLoggerService : IExternalIntegrationLoggerService
{
    /// <summary>
    /// Property name each logger definition must carry; its string value has to parse as an
    /// ExternalIntegrationLoggerType member.
    /// </summary>
    internal const string LoggerTypeJsonKey = "ExternalIntegrationLoggerType";

    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// Filled only by ConfigureExternalIntegrationLoggers and never cleared, so a second
    /// configuration run overwrites the types it sees again and keeps loggers for types it no
    /// longer lists.
    /// </summary>
    private Dictionary<ExternalIntegrationLoggerType, ILogger> ExternalIntegrationLoggers { get; }
        = new Dictionary<ExternalIntegrationLoggerType, ILogger>();

    public ExternalIntegrationLoggerService()
    {
    }

    /// <inheritdoc/>
    public void ConfigureExternalIntegrationLoggers()
    {
        try
        {
            var jsonConfigs = MSParameterInfo.ExternalIntegrationLoggerConfigurationsJson;
            if (string.IsNullOrWhiteSpace(jsonConfigs))
            {
                Log.Debug("No external logging integration configurations to process");
                return;
            }

            var configurationsRootResult = jsonConfigs.TryParseNode();
            if(!configurationsRootResult.IsSuccess)
            {
                Log.Error(configurationsRootResult.Exception, "Failed to parse the logger JSON from external logging integration configuration");
                return;
            }

            // The root must be an array; a single JSON object is rejected rather than treated as
            // one definition.
            if (configurationsRootResult.Value is not JsonArray configurationsRoot)
            {
                Log.Error("Failed to parse the logger array from external logging integration configuration");
                return;
            }

            foreach (var item in configurationsRoot)
            {
                // Per-element try, so an exception in one definition is logged and the loop moves
                // on to the next.
                try
                {
                    if (!TryGetLoggerTypeFromConfig(item, out var loggerType))
                    {
                        Log.Error("Failed to parse the logger type from one of the provided external logging integration configurations");
                        continue;
                    }

                    // The whole element, including the type key, is serialized back to text for
                    // the helper.
                    var result = SerilogConfigHelper.CreateLoggerFromJson(item.ToJsonString());

                    if (!result.IsSuccess)
                    {
                        Log.Error(result.Exception, "Failed to create logger for external integration for type {0}", loggerType.Value);
                        continue;
                    }

                    // Indexer assignment: if two elements share a type, the later one replaces the
                    // earlier.
                    ExternalIntegrationLoggers[loggerType.Value] = result.Value;
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Exception when creating logger for external integration");
                    continue;
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Exception when creating loggers for external integration");
        }
    }

    /// <inheritdoc/>
    public ILogger CreateLoggerWithContext<T>(ExternalIntegrationLoggerType loggerType)
    {
        // Callers must handle null when the type was never configured or its definition failed.
        if (!ExternalIntegrationLoggers.TryGetValue(loggerType, out var logger))
        {
            return null;
        }

        // ForContext<T> wraps the stored logger with T as source context; a new wrapper is made on
        // each call and the stored logger is unchanged.
        return logger.ForContext<T>();
    }

    /// <summary>
    /// Tries to retrieve the logger type from json and set the corresponding enum
    /// </summary>
    /// <param name="loggerInfoNode">The logger json configuration node</param>
    /// <param name="loggerType">Outputs the ExternalIntegrationLoggerType enum, if the property exists</param>
    /// <returns>True if the ExternalIntegrationLoggerType property exists and is not empty</returns>
    private static bool TryGetLoggerTypeFromConfig(JsonNode loggerInfoNode, out ExternalIntegrationLoggerType? loggerType)
    {
        var format = false;
        loggerType = null;

        // All four tests must pass: the key exists, its node is a plain value rather than an
        // object or array, that value is a JSON string (a JSON number fails here), and
        // Enum.TryParse, which is case-sensitive in this overload, finds a matching member.
        if (loggerInfoNode.TryGetPropertyValue(LoggerTypeJsonKey, out var loggerTypeNode)
         && loggerTypeNode is JsonValue loggerTypeValue
         && loggerTypeValue.TryGetValue(out string loggerTypeString) 
         && Enum.TryParse(loggerTypeString, out ExternalIntegrationLoggerType loggerTypeResult))
        {
            format = true;
            loggerType = loggerTypeResult;
        }

        return format;
    }
}
