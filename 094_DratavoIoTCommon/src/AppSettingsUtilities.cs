using Dratavo.IoT.Common.Json;
using Dratavo.IoT.Common.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Dratavo.IoT.Common;

/// <summary>
/// Provides utilities for updating application configuration settings programmatically.
/// </summary>
public static class AppSettingsUtilities
{
    private static readonly Serilog.ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// Attempts to update custom application configuration data with additional key-value pairs.
    /// </summary>
    /// <param name="configDictionary">The custom configuration settings to add.</param>
    /// <param name="component">The application component name.</param>
    /// <returns>True if the configuration was successfully updated; otherwise, false.</returns>
    public static bool TryUpdateCustomAppConfigData(Dictionary<string, string> configDictionary, string? component = null)
    {
        // Throws NullReferenceException on a null dictionary, before the try block, so the caller
        // sees an exception instead of false.
        Log.Information("Updating {ConfigDictionaryCount} App config key value pair", configDictionary.Count);

        try
        {
            // A null component is passed through unchanged; the entries are written under the
            // "AppSettings" section of the stored configuration.
            new JsonConfig(Log.Wrap()).UpdateJsonConfigFileInProgramData(component, configDictionary, "AppSettings");
            return true;
        }

        catch (Exception ex)
        {
            // Every exception is swallowed and reported only as a false result; the stack trace is
            // not logged, only the message.
            Log.Error("Exception in updating App config with exception {EMessage}", ex.Message);
            return false;
        }
    }
}
