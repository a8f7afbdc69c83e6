/*
 * Edits service configuration files in place for the installer. The JSON methods read an
 * appsettings file into a mutable JsonNode tree, walk down Serilog → WriteTo (or Serilog → Using),
 * change values on the first sink with a given Name, and write the whole tree back indented.
 * GetLoggingServiceBaseAddress reads the same structure read-only through JsonDocument.
 * UpdateLoggingAppenderAddress makes the equivalent change in a log4net XML file. Problems are
 * reported through the class's own Log field, and the method returns early without writing. The
 * methods share no state other than that logger and need no call order.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Dratavo.Connect.Installer.Common;

using System;
using System.IO;
using System.Xml;

using Serilog;

using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Common.Logging;


public static class CustomAppConfigurator
{
    /// <summary>
    /// Sets Args.baseAddress on the first Serilog.WriteTo entry whose Name is "LoggingServiceSink"
    /// and leaves every other sink untouched.
    /// </summary>
    public static void UpdateLoggingServiceSinkAddress(string filePath, string newBaseAddress)
    {
        if (string.IsNullOrWhiteSpace(filePath) && !File.Exists(filePath))
        {
            Log.Error("Could not find local appsettings file '{FilePath}'", filePath);
            return;
        }

        // Only null skips the update; an empty string passes this check and is written into the
        // file.
        if (newBaseAddress == null)
        {
            Log.Debug("Logging service address supplied for sink settings is empty. Skipping overwrite");
            return;
        }

        string jsonString;
        try
        {
            jsonString = File.ReadAllText(filePath);
        }
        catch (Exception e)
        {
            Log.Error(e, "Could not access appsettings file {FilePath}", filePath);
            return;
        }

        // Parse returns null only for a literal JSON null. Its default options reject comments and
        // trailing commas, which GetLoggingServiceBaseAddress does accept.
        var appSettings = JsonNode.Parse(jsonString)?.AsObject();
        if (appSettings == null)
        {
            Log.Error("Cant overwrite Serilog settings. Invalid JSON appsettings file");
            return;
        }

        var serilogNode = appSettings["Serilog"]?.AsObject();
        if (serilogNode == null)
        {
            Log.Error("Could not locate 'Serilog' node in app settings");
            return;
        }

        var sinkNode = serilogNode["WriteTo"]?.AsArray();
        if (sinkNode == null)
        {
            Log.Error("Could not locate 'Serilog.WriteTo' node in app settings");
            return;
        }

        foreach (var node in sinkNode)
        {
            var sink = node?.AsObject();
            if (sink == null)
            {
                continue;
            }
            // Sinks are matched by an exact, case-sensitive Name.
            if (sink["Name"]?.GetValue<string>() != "LoggingServiceSink")
            {
                continue;
            }
            var providerSettings = sink["Args"]?.AsObject();
            // A matching sink without Args stops the whole update before anything is written.
            if (providerSettings == null)
            {
                Log.Error("Could not locate 'Serilog.WriteTo.Sink.Args' node in app settings");
                return;
            }
            providerSettings["baseAddress"] = newBaseAddress;
            // Only the first matching sink is changed.
            break;
        }

        var jsonFormatOptions = new JsonSerializerOptions()
        {
            WriteIndented = true,
        };
        // The tree is written back even when no sink matched, so the file can change its
        // indentation without changing its values.
        File.WriteAllText(filePath, appSettings.ToJsonString(jsonFormatOptions));
    }

    /// <summary>
    /// Locate the 'baseAddress' in the LoggingServiceSink section of the Serilog configuration.
    /// </summary>
    /// <param name="appsettingsPath"></param>
    /// <returns>'baseAddress' value or 'null' if not present or failed to parse the file</returns>
    public static string? GetLoggingServiceBaseAddress(string appsettingsPath)
    {
        // Every failure ends in null: a missing Serilog node is logged, a missing or non-array
        // WriteTo is not, and read or parse errors are caught below.
        try
        {
            using var jsonDocument = JsonDocument.Parse(File.ReadAllText(appsettingsPath), new JsonDocumentOptions
            {
                CommentHandling = JsonCommentHandling.Skip,
                AllowTrailingCommas = true
            });
            var root = jsonDocument.RootElement;

            if(!root.TryGetProperty("Serilog", out JsonElement serilog))
            {
                Log.Error("Could not locate 'Serilog' node in app settings");
                return null;
            }

            if (!serilog.TryGetProperty("WriteTo", out JsonElement writeTo) || writeTo.ValueKind != JsonValueKind.Array)
            {
                return null;
            }

            foreach (var sink in writeTo.EnumerateArray())
            {
                // The conditions short-circuit from left to right, so Args is looked up only on a
                // sink whose Name is exactly "LoggingServiceSink".
                if (sink.TryGetProperty("Name", out var nameProp) && nameProp.ValueEquals("LoggingServiceSink") &&
                    sink.TryGetProperty("Args", out var args) &&
                    args.TryGetProperty("baseAddress", out var baseAddress))
                {
                    // GetString returns null for a JSON null and throws for a number or object;
                    // the catch below turns that into null as well.
                    return baseAddress.GetString();
                }
            }

            return null;
        }
        catch (Exception e)
        {
            Log.Error(e, "Could not access appsettings file {AppSettingsPath}", appsettingsPath);
        }

        return null;
    }

    /// <summary>
    /// Updates the first Serilog sink named "File". Each limit is written only when supplied, and
    /// on Linux its path is also moved into the Linux log directory.
    /// </summary>
    public static void UpdateFileSinkSettings(string filePath, long? newFileSizeLimitBytes, int? newRetainedFileCountLimit)
    {
        if (string.IsNullOrWhiteSpace(filePath) && !File.Exists(filePath))
        {
            Log.Error("Could not find local appsettings file '{FilePath}'", filePath);
            return;
        }

        var isLinux = OperatingSystem.IsLinux();
        // On Linux the method continues even when both limits are null, because the sink's path
        // still has to be rewritten.
        if (!newFileSizeLimitBytes.HasValue && !newRetainedFileCountLimit.HasValue && !isLinux)
        {
            Log.Debug("Rolling file sink settings are empty. Skipping overwrite");
            return;
        }

        string jsonString;
        try
        {
            jsonString = File.ReadAllText(filePath);
        }
        catch (Exception e)
        {
            Log.Error(e, "Could not access appsettings file {FilePath}", filePath);
            return;
        }

        var appSettings = JsonNode.Parse(jsonString)?.AsObject();
        if (appSettings == null)
        {
            Log.Error("Cant overwrite Serilog settings. Invalid JSON appsettings file");
            return;
        }

        var serilogNode = appSettings["Serilog"]?.AsObject();
        if (serilogNode == null)
        {
            Log.Error("Could not locate 'Serilog' node in app settings");
            return;
        }

        var sinkNode = serilogNode["WriteTo"]?.AsArray();
        if (sinkNode == null)
        {
            Log.Error("Could not locate 'Serilog.WriteTo' node in app settings");
            return;
        }

        foreach (var node in sinkNode)
        {
            var sink = node?.AsObject();
            if (sink == null)
            {
                continue;
            }
            if (sink["Name"]?.GetValue<string>() != "File")
            {
                continue;
            }
            var providerSettings = sink["Args"]?.AsObject();
            if (providerSettings == null)
            {
                Log.Error("Could not locate 'Serilog.WriteTo.Sink.Args' node in app settings");
                return;
            }
            // A null limit leaves the value already in Args unchanged.
            if (newFileSizeLimitBytes.HasValue)
            {
                providerSettings["fileSizeLimitBytes"] = newFileSizeLimitBytes;
            }
            if (newRetainedFileCountLimit.HasValue)
            {
                providerSettings["retainedFileCountLimit"] = newRetainedFileCountLimit;
            }
            // On other platforms the configured path is kept as is.
            if (!isLinux)
            {
                break;
            }
            // Linux: adjust the 'path' to point to the Linux log directory
            var fileName = Path.GetFileName(providerSettings["path"]?.GetValue<string>()?.Replace("\\", "/"));
            // Backslashes become slashes first because Path.GetFileName on Linux splits only on
            // '/'. For example, "C:\Logs\svc.log" becomes "C:/Logs/svc.log", then "svc.log", which
            // is combined with Paths.GetPathLog().
            providerSettings["path"] = Path.Combine(Paths.GetPathLog(), fileName);
            break;
        }

        var jsonFormatOptions = new JsonSerializerOptions()
        {
            WriteIndented = true,
        };
        File.WriteAllText(filePath, appSettings.ToJsonString(jsonFormatOptions));
    }

    /// <summary>
    /// Updates the location of the Logging service to write to.
    /// </summary>
    /// <param name="xmlFileName">The xml configuration file where the log appender exists.</param>
    /// <param name="newValue">The new log service address.</param>
    public static void UpdateLoggingAppenderAddress(string xmlFileName, string newValue)
    {
        // Lets callers pass the executable name, so "Svc.exe" becomes "Svc.exe.config". The check
        // is case-sensitive.
        if (xmlFileName.EndsWith(".config") == false)
        {
            xmlFileName += ".config";
        }

        try
        {
            var doc = new XmlDocument();
            doc.Load(xmlFileName);

            // Selects the first baseAddress element under the appender named
            // LoggingServiceAppender inside any log4net element.
            const string nodeQuery = "//log4net/appender[@name='LoggingServiceAppender']/baseAddress";
            var configurationNode = doc.SelectSingleNode(nodeQuery);

            if (configurationNode != null)
            {
                Log.Debug("  baseAddress > {NewValue}", newValue);
                // The new value goes into the node's first attribute, so baseAddress must carry
                // its address as its first attribute. The file is saved only on this branch.
                configurationNode.Attributes[0].Value = newValue;
                doc.Save(xmlFileName);
            }
            else
            {
                Log.Warning("Could not locate node {NodeQuery} in {XmlFileName}", nodeQuery, xmlFileName);
            }
        }
        catch (Exception e)
        {
            // Load, lookup and save errors are logged as warnings and swallowed, so the caller
            // continues.
            Log.Warning(e, "Could not open {XmlFileName}", xmlFileName);
        }
    }

    /// <summary>
    /// Renames the logging client assembly in Serilog.Using from the IoT namespace to the Connect
    /// namespace. A missing or empty Using array still leads to the file being rewritten.
    /// </summary>
    public static void UpdateLoggingServiceSinkNamespace(string filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath) && !File.Exists(filePath))
        {
            Log.Error("Could not find local appsettings file '{FilePath}'", filePath);
            return;
        }

        string jsonString;
        try
        {
            jsonString = File.ReadAllText(filePath);
        }
        catch (Exception e)
        {
            Log.Error(e, "Could not access appsettings file {FilePath}", filePath);
            return;
        }

        var appSettings = JsonNode.Parse(jsonString)?.AsObject();
        if (appSettings == null)
        {
            Log.Error("Cant overwrite Serilog settings. Invalid JSON appsettings file");
            return;
        }

        var serilogNode = appSettings["Serilog"]?.AsObject();
        if (serilogNode == null)
        {
            Log.Error("Could not locate 'Serilog' node in app settings");
            return;
        }

        var usingNode = serilogNode["Using"]?.AsArray();
        if (usingNode != null && usingNode.Count > 0)
        {
            // Case-insensitive, so entries differing only in letter case are replaced too.
            usingNode.ReplaceStringLiteral(
                "Dratavo.IoT.LoggingService.Client",
                "Dratavo.Connect.LoggingService.Client",
                StringComparison.InvariantCultureIgnoreCase);
        }

        var jsonFormatOptions = new JsonSerializerOptions()
        {
            WriteIndented = true,
        };
        File.WriteAllText(filePath, appSettings.ToJsonString(jsonFormatOptions));
    }

    /// <summary>
    /// Replaces, in place, every element that is a JSON string equal to from. Numbers, objects and
    /// null elements are skipped, and a null array does nothing. Comparison is ordinal unless the
    /// caller chooses otherwise.
    /// </summary>
    public static void ReplaceStringLiteral(this JsonArray array, string from, string to, StringComparison comparison = StringComparison.Ordinal)
    {
        if (array == null)
        {
            return;
        }

        for (var i = 0; i < array.Count; i++)
        {
            if (array[i] is JsonValue v && v.TryGetValue(out string s)
                && string.Equals(s, from, comparison))
            {
                array[i] = to;
            }
        }
    }

    /// <summary>
    /// Inside this class the name Log resolves to this field rather than Serilog's static Log
    /// class, so every Log call above goes through this instance.
    /// </summary>
    private static readonly Serilog.ILogger Log = new LazyLogger(typeof(CustomAppConfigurator));
}
