/*
 * Extension methods that read settings from an InputNG message's Resource. Each pulls a named
 * string property and hands it to JsonParserUtils as a prefixed JSON array or object. Each returns
 * null and logs at info level when nothing usable comes out.
 */
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.Json;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;
using Dratavo.IoT.Protocols.Utilities.PACommon;
using Dratavo.IoT.Protocols.Utilities.PACommon.PayloadParser;

namespace Dratavo.IoT.Protocols.Stacks.Base;

///<summary>
/// Helper methods for deserializing PA NG Messages
///</summary>
public static class SettingsParsingUtilities
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType);
    /// <summary>
    /// Shared default options, used to read the string property from the Resource node.
    /// </summary>
    private static readonly JsonSerializerOptions JsonSerializerOptions = JsonSerializerUtilities.DefaultOptions;

    public static List<T>? ParseRegistrationSettings<T>(this InputNG msg)
    {
        // A null Resource short-circuits to null content, which the parser turns into the null
        // result handled below.
        var content = msg.Resource?.GetValueOrDefault<string>("RegisterAPISettings", JsonSerializerOptions);
        var instanceConfigs = JsonParserUtils.DeserializePrefixedJsonArrayString<T>(content, true);

        if (instanceConfigs is null)
        {
            Log.Info($"No registration settings were provided for API {msg.ApiId}");
            return null;
        }

        return instanceConfigs;
    }

    public static T? ParseClusterSettings<T>(this InputNG msg) where T : BaseClusterSettingsNG
    {
        var content = msg.Resource?.GetValueOrDefault<string>("ClusterSettings", JsonSerializerOptions);
        // Reads ClusterSettings as a single object of type T instead of a list.
        var instanceConfigs = JsonParserUtils.DeserializePrefixedJsonObjectString<T>(content);

        // Settings with a blank ClusterPaComponentId are reported and returned exactly as if none
        // were given.
        if (instanceConfigs is null || string.IsNullOrWhiteSpace(instanceConfigs.ClusterPaComponentId))
        {
            Log.Info($"No cluster settings were provided for API {msg.ApiId}");
            return null;
        }

        return instanceConfigs;
    }
}
