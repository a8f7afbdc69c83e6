/*
 * Reads and rewrites logging settings in installed applications' configuration files, both Serilog
 * sections in JSON appsettings and a log4net appender in XML .config files. The JSON update
 * methods share one path: check the file exists, parse it, walk Serilog.WriteTo, edit the Args of
 * the first sink with the wanted Name, then write the whole document back indented. A missing node
 * logs an error and returns before anything is written. GetLoggingServiceBaseAddress reads the
 * same sink's baseAddress and returns null on any failure.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Serilog;
using Dratavo.IoT.Common.Logging;

namespace Dratavo.IoT.Installer.Common;

public static class CustomAppConfigurator
{
    private static readonly ILogger Log = new LazyLogger(typeof(CustomAppConfigurator));

    /// <summary>
    /// Updates the base address of the logging service sink in a JSON appsettings file
    /// </summary>
    /// <param name="filePath">Absolut file path</param>
    /// <param name="newBaseAddress">The address of the new LS instance</param>
    public static void UpdateLoggingServiceSinkAddress(string filePath, string newBaseAddress)
    {
        if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
        {
            Log.Error("Could not find local appsettings file '{FilePath}'", filePath);
            return;
        }

        // Only null skips the update, so an empty string is still written.
        if (newBaseAddress == null)
        {
            Log.Debug("Logging service address supplied for sink settings is empty. Skipping overwrite");
            return;
        }

        string readAllText = null;
        // Only the file read is guarded. JsonNode.Parse below uses default options, so comments or
        // trailing commas throw JsonException to the caller.
        try
        {
            readAllText = File.ReadAllText(filePath);
        }
        catch (Exception e)
        {
            Log.Error(e, "Could not access appsettings file {FilePath}", filePath);
            return;
        }
        // The null check covers a file whose content is the JSON literal null. A root that is not
        // an object makes AsObject throw.
        var jsonNode = JsonNode.Parse(readAllText)?.AsObject();
        if (jsonNode == null)
        {
            Log.Error($"Cant overwrite Serilog settings. Invalid JSON appsettings file");
            return;
        }

        var serilogRoot = jsonNode["Serilog"]?.AsObject();
        if (serilogRoot == null)
        {
            Log.Error($"Could not locate 'Serilog' node in app settings");
            return;
        }
        var serilogWriteToList = serilogRoot["WriteTo"]?.AsArray();
        if (serilogWriteToList == null)
        {
            Log.Error($"Could not locate 'Serilog.WriteTo' node in app settings");
            return;
        }

        foreach (var obj in serilogWriteToList)
        {
            var item = obj?.AsObject();
            if (item == null)
                continue;

            // Only the first sink named exactly LoggingServiceSink is changed, because of the
            // break below.
            if (item["Name"]?.GetValue<string>() != "LoggingServiceSink")
                continue;
            var itemArgs = item["Args"]?.AsObject();
            if (itemArgs == null)
            {
                Log.Error($"Could not locate 'Serilog.WriteTo.Sink.Args' node in app settings");
                return;
            }

            // Adds baseAddress if Args lacks it and replaces it otherwise.
            itemArgs["baseAddress"] = newBaseAddress;
            break;
        }

        var options = new JsonSerializerOptions
        {
            WriteIndented = true
        };

        // Also reached when no sink matched, in which case the file is only re-written with
        // indented formatting.
        File.WriteAllText(filePath, jsonNode.ToJsonString(options));
    }

    public static string GetLoggingServiceBaseAddress(string appsettingsPath)
    {
        try
        {
            var readAllText = File.ReadAllText(appsettingsPath);
            // Unlike the update methods, this read tolerates comments and trailing commas.
            var jsonOpts = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
            using var jsonObject = JsonDocument.Parse(readAllText, jsonOpts);
            var root = jsonObject.RootElement;
            if (!root.TryGetProperty("Serilog", out var serilogRoot))
            {
                Log.Error($"Could not locate 'Serilog' node in app settings");
                return null;
            }

            if (!serilogRoot.TryGetProperty("WriteTo", out var serilogWriteToList) ||
                serilogWriteToList.ValueKind != JsonValueKind.Array)
                return null;
            foreach (var item in serilogWriteToList.EnumerateArray())
            {
                // The name match is exact and case-sensitive. A matching sink without Args or
                // baseAddress lets the search go on to later sinks.
                if (item.TryGetProperty("Name", out var itemName) && itemName.ValueEquals("LoggingServiceSink"))
                {
                    if (item.TryGetProperty("Args", out var itemArgs))
                    {
                        if (itemArgs.TryGetProperty("baseAddress", out var itemBaseAddressProp))
                        {
                            return itemBaseAddressProp.GetString();
                        }
                    }
                }
            }
            return null;
        }
        catch (Exception e)
        {
            // Any exception, including a missing file or invalid JSON, is logged and gives null.
            Log.Error(e, "Could not access appsettings file {AppSettingsPath}", appsettingsPath);
            return null;
        }
    }

    public static void UpdateFileSinkSettings(string filePath,
        long? newFileSizeLimitBytes,
        int? newRetainedFileCountLimit)
    {
        if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
        {
            Log.Error("Could not find local appsettings file '{FilePath}'", filePath);
            return;
        }

        // At least one limit must be given. Each one is written only when non-null, so passing
        // only a size, e.g. 10485760, leaves retainedFileCountLimit untouched.
        if (newFileSizeLimitBytes == null && newRetainedFileCountLimit == null)
        {
            Log.Debug("Rolling file sink settings are empty. Skipping overwrite");
            return;
        }

        string readAllText = null;
        try
        {
            readAllText = File.ReadAllText(filePath);
        }
        catch (Exception e)
        {
            Log.Error(e, "Could not access appsettings file {FilePath}", filePath);
            return;
        }
        var jsonNode = JsonNode.Parse(readAllText)?.AsObject();
        if (jsonNode == null)
        {
            Log.Error($"Cant overwrite Serilog settings. Invalid JSON appsettings file");
            return;
        }

        var serilogRoot = jsonNode["Serilog"]?.AsObject();
        if (serilogRoot == null)
        {
            Log.Error($"Could not locate 'Serilog' node in app settings");
            return;
        }
        var serilogWriteToList = serilogRoot["WriteTo"]?.AsArray();
        if (serilogWriteToList == null)
        {
            Log.Error($"Could not locate 'Serilog.WriteTo' node in app settings");
            return;
        }

        foreach (var obj in serilogWriteToList)
        {
            var item = obj?.AsObject();
            if (item == null)
                continue;

            // Edits only the first sink named "File".
            if (item["Name"]?.GetValue<string>() != "File")
                continue;
            var itemArgs = item["Args"]?.AsObject();
            if (itemArgs == null)
            {
                Log.Error($"Could not locate 'Serilog.WriteTo.Sink.Args' node in app settings");
                return;
            }

            if (newFileSizeLimitBytes != null)
            {
                itemArgs["fileSizeLimitBytes"] = newFileSizeLimitBytes;
            }
            if (newRetainedFileCountLimit != null)
            {
                itemArgs["retainedFileCountLimit"] = newRetainedFileCountLimit;
            }
            break;
        }

        var options = new JsonSerializerOptions
        {
            WriteIndented = true
        };

        File.WriteAllText(filePath, jsonNode.ToJsonString(options));
    }

    /// <summary>
    /// Updates the base address of the logging service appender in a .config file
    /// </summary>
    /// <param name="xmlFileName">Absolut file path</param>
    /// <param name="newValue">the address of the new LS instance</param>
    public static void UpdateLoggingAppenderAddress(string xmlFileName, string newValue)
    {
        // A path such as "App.exe" becomes "App.exe.config".
        if (!xmlFileName.EndsWith(".config"))
        {
            xmlFileName += ".config";
        }

        try
        {
            var myConfigDoc = new System.Xml.XmlDocument();
            myConfigDoc.Load(xmlFileName);

            // Finds the baseAddress element under the appender named LoggingServiceAppender at any
            // depth of the document.
            var nodeQuery = @"//log4net/appender[@name='LoggingServiceAppender']/baseAddress";
            var myNode = myConfigDoc.SelectSingleNode(nodeQuery);

            if (myNode != null)
            {
                Log.Debug("  baseAddress > {NewValue}", newValue);
                // Writes the element's first attribute, whatever its name. An element without
                // attributes fails here and ends in the warning below.
                myNode.Attributes[0].Value = newValue;
                myConfigDoc.Save(xmlFileName);
            }
            else
            {
                Log.Warning("Could not locate node {NodeQuery} in {XmlFileName}", nodeQuery, xmlFileName);
            }
        }
        catch (Exception ex)
        {
            // Every error, including a failed load or save, is logged as a warning and not
            // rethrown.
            Log.Warning(ex, "Could not open {XmlFileName}", xmlFileName);
        }
    }
}
