/*
 * Writes the given key/value pairs into the "AppSettings" section of a JSON config file in program
 * data, optionally for a named component. It returns true on success, or logs any exception as an
 * error and returns false instead of throwing.
 */
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.Logging;
using Serilog;

namespace Dratavo.Connect.Common;

public static class AppSettingsUtilities
{
    private static readonly ILogger Log = new LazyLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

    public static bool TryUpdateCustomAppConfigData(Dictionary<string, string> configDictionary, string? component = null)
    {
        Log.Information("Updating {ConfigDictionaryCount} App config key value pair", configDictionary.Count);
        try
        {
            var jsonConfig = new JsonConfig(Log.Wrap());
            jsonConfig.UpdateJsonConfigFileInProgramData(component, configDictionary, "AppSettings");
            return true;
        }
        catch (Exception ex)
        {
            // Only the exception message is logged, not the exception object or its stack trace.
            Log.Error("Exception in updating App config with exception {EMessage}", ex.Message);
            return false;
        }
    }
}
