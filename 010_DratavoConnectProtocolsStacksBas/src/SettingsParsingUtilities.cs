/*
 * Pulls JSON-encoded settings strings out of an incoming message's resource node and turns them
 * into typed objects: a list of registration settings, or one cluster settings object. Both
 * methods log at info level and return null when nothing usable is found. Callers should therefore
 * read null as "not configured" rather than as an error.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Utilities.PACommon.PayloadParser;

namespace Dratavo.Connect.Protocols.Stacks.Base;

public static class SettingsParsingUtilities
{
    public static List<T>? ParseRegistrationSettings<T>(InputNG msg)
    {
        JsonNode? resource = msg.Resource;
        // A null resource short-circuits to a null string before deserialization is attempted.
        var jsonSettings = resource?.GetValueOrDefault<string>("RegisterAPISettings", JsonSerializerOptions);

        List<T>? registrationSettings = JsonParserUtils.DeserializePrefixedJsonArrayString<T>(jsonSettings, true);
        if (registrationSettings is null)
        {
            Log.Info($"No registration settings were provided for API {msg.ApiId}");
            return null;
        }

        return registrationSettings;
    }
    
    public static T? ParseClusterSettings<T>(InputNG msg) where T : BaseClusterSettingsNG
    {
        JsonNode? resource = msg.Resource;

        var jsonSettings = resource?.GetValueOrDefault<string>("ClusterSettings", JsonSerializerOptions);
        T? clusterSettings = JsonParserUtils.DeserializePrefixedJsonObjectString<T>(jsonSettings);
        // Settings that deserialize but carry a blank or whitespace-only ClusterPaComponentId
        // count as absent, so callers never receive an object without that id.
        if (clusterSettings is null || string.IsNullOrWhiteSpace(clusterSettings.ClusterPaComponentId))
        {
            Log.Info($"No cluster settings were provided for API {msg.ApiId}");
            return default;
        }

        return clusterSettings;
    }

    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);
    private static readonly JsonSerializerOptions JsonSerializerOptions = JsonSerializerUtilities.DefaultOptions;
}
