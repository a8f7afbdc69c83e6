using System.Linq;
using System.Reflection;
using Serilog;

namespace Dratavo.IoT.Common.Definitions.ParsingUtilities;

/// <summary>
/// Helper class for Profile Properties
/// </summary>
public static class PropertyHelper
{
    private static readonly Lazy<ILogger> LazyLog = new(() => Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!)!);

    private static ILogger Log => LazyLog.Value;
    /// <summary>
    /// The property path element name separator.
    /// This is initially '#' and is used when using local auth over onboard tokens as onboaring device module names need to include the Vendor:Model:Module identifiers.
    /// </summary>
    public const string IdSeparatorAfterModule = "#";

    /// <summary>
    /// The old style property path element name separator.
    /// </summary>
    public const string IdSeparator = ":";

    /// <summary>
    /// The property path element name separator.
    /// </summary>
    public const string NameSeparator = " > ";
    public const string ArrayIndexBracketLeft = "[";
    public const string ArrayIndexBracketRight = "]";
    public const string PropertyPathSeparator = "/";
    public const string ArrayTypeProfileIdSuffix = "[]";
    public const string DictionaryTypeProfileIdSuffix = "{}";
    public const string CompositePropertySeparator = ":";
    public const string ReferencePathSeperator = ".";
    /// <summary>
    /// The restricted set also forbids '#', which the generic set allows.
    /// </summary>
    private static readonly char[] InvalidRestrictedIdCharacters = "'/\\.:><=[]()#{}\",$&|!".ToCharArray();
    private static readonly char[] InvalidGenericIdCharacters = "'/\\[]().:><={}\",$&|!".ToCharArray();

    /// <summary>
    /// Every synthetic id starts with this prefix; AllSyntheticPropertyIds depends on it.
    /// </summary>
    public const string SyntheticPrefix = "synthetic#";
    public const string SyntheticDeviceName = "synthetic#device_name";
    public const string SyntheticDeviceStatus = "synthetic#device_status";
    public const string SyntheticActiveIpAddress = "synthetic#active_ip_address";
    public const string SyntheticActiveProtocol = "synthetic#active_protocol";
    public const string SyntheticSupportedProtocols = "synthetic#supported_protocols";
    public const string SyntheticLastSeenTime = "synthetic#last_seen_time";
    public const string SyntheticConnectionStatus = "synthetic#connection_status";
    public const string SyntheticLastConnectionCheckTime = "synthetic#last_connection_check_time";
    public const string SyntheticLastConnectionUpdateTime = "synthetic#last_connection_update_time";
    public const string SyntheticComplianceStatus = "synthetic#compliance_status";
    public const string SyntheticNewFirmwareAvailable = "synthetic#new_firmware_available";
    public const string SyntheticLinkedPrinterId = "synthetic#linked_printer_id";
    public const string SyntheticLinkedPrinterName = "synthetic#linked_printer_name";
    public const string SyntheticLinkedAgentId = "synthetic#linked_agent_id";
    public const string SyntheticLinkedAgentName = "synthetic#linked_agent_name";
    public const string SyntheticGroupName = "synthetic#group_name";
    public const string SyntheticDeviceTypeName = "synthetic#device_type_name";
    public const string SyntheticProtocolAdapterName = "synthetic#protocol_adapter_name";
    public const string SyntheticProtocolInstanceName = "synthetic#protocol_instance_name";
    public const string SyntheticProtocolName = "synthetic#protocol_name";
    public const string SyntheticDeviceHistoryRuleId = "synthetic#history_rule_id";
    /// <summary>
    /// Not synthetic, but still listed in IgnoredSyntheticPropertyIds.
    /// </summary>
    public const string ActiveIpAddressProfilePropertyId = "NetworkInfo#ipaddress";

    public static readonly IReadOnlyCollection<string> IgnoredSyntheticPropertyIds = new HashSet<string>
    {
      SyntheticDeviceName,
      SyntheticDeviceStatus,
      SyntheticActiveIpAddress,
      SyntheticActiveProtocol,
      SyntheticSupportedProtocols,
      SyntheticLastSeenTime,
      SyntheticConnectionStatus,
      SyntheticLastConnectionCheckTime,
      SyntheticLastConnectionUpdateTime,
      SyntheticComplianceStatus,
      SyntheticNewFirmwareAvailable,
      SyntheticGroupName,
      SyntheticDeviceTypeName,
      SyntheticProtocolAdapterName,
      SyntheticProtocolInstanceName,
      SyntheticProtocolName,
      SyntheticDeviceHistoryRuleId,
      ActiveIpAddressProfilePropertyId,
      SyntheticLinkedAgentId,
      SyntheticLinkedAgentName,
      SyntheticLinkedPrinterId,
      SyntheticLinkedPrinterName
    };

    /// <summary>
    /// Named for printers yet holds the agent ids; the set lists what a printer links to, not its
    /// own properties.
    /// </summary>
    public static readonly IReadOnlyCollection<string> LinkedPrinterProperties = new HashSet<string>
    {
      SyntheticLinkedAgentId,
      SyntheticLinkedAgentName
    };

    public static readonly IReadOnlyCollection<string> LinkedAgentProperties = new HashSet<string>
    {
      SyntheticLinkedPrinterId,
      SyntheticLinkedPrinterName
    };

    /// <summary>
    /// Collected by reflection from the public string constants that start with the prefix, so a
    /// new synthetic constant is picked up here without editing this list; the prefix constant
    /// itself is left out by the length check.
    /// </summary>
    public static readonly IReadOnlyCollection<string> AllSyntheticPropertyIds = typeof(PropertyHelper)
        .GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
        .Where(f => f.IsLiteral && !f.IsInitOnly)
        .Select(f => (string)f.GetValue(null)!)
        .Where(value => value != null && value.StartsWith(SyntheticPrefix) && value.Length > SyntheticPrefix.Length)
        .ToHashSet();

    public const string ExpressionDeviceSemanticType = "$DeviceType";

    /// <summary>
    /// Switch over synthetic property ids
    /// </summary>
    /// <param name="propertyId">Property id to switch</param>
    /// <param name="visitor">Visitor that can create TResult for each synthetic property id and default (not synthetic).</param>
    /// <typeparam name="TResult">Result type of switch over</typeparam>
    /// <typeparam name="TVisitor">Some visitor class type</typeparam>
    public static TResult SwitchSyntheticProperty<TResult, TVisitor>(string propertyId, ref TVisitor visitor) where TVisitor : ISyntheticPropertyVisitor<TResult>
    {
        // A constant pattern needs compile time constants, which is why these ids are const and
        // not static readonly; an unknown id or null goes to Default.
        return propertyId switch
        {
            SyntheticDeviceName => visitor.CaseSyntheticDeviceName(),
            SyntheticDeviceStatus => visitor.CaseSyntheticDeviceStatus(),
            SyntheticActiveIpAddress => visitor.CaseSyntheticActiveIpAddress(),
            SyntheticLastSeenTime => visitor.CaseSyntheticLastSeenTime(),
            SyntheticConnectionStatus => visitor.CaseSyntheticConnectionStatus(),
            SyntheticLastConnectionCheckTime => visitor.CaseSyntheticLastConnectionCheckTime(),
            SyntheticLastConnectionUpdateTime => visitor.CaseSyntheticLastConnectionUpdateTime(),
            SyntheticComplianceStatus => visitor.CaseSyntheticComplianceStatus(),
            SyntheticGroupName => visitor.CaseSyntheticGroupName(),
            SyntheticDeviceTypeName => visitor.CaseSyntheticDeviceTypeName(),
            SyntheticProtocolAdapterName => visitor.CaseSyntheticProtocolAdapterName(),
            SyntheticProtocolInstanceName => visitor.CaseSyntheticProtocolInstanceName(),
            SyntheticProtocolName => visitor.CaseSyntheticProtocolName(),
            SyntheticActiveProtocol => visitor.CaseSyntheticActiveProtocol(),
            SyntheticSupportedProtocols => visitor.CaseSyntheticSupportedProtocols(),
            SyntheticDeviceHistoryRuleId => visitor.CaseSyntheticDeviceHistoryRuleId(),
            SyntheticNewFirmwareAvailable => visitor.CaseSyntheticNewFirmwareAvailable(),
            SyntheticLinkedPrinterId =>  visitor.CaseSyntheticLinkedPrinterId(),
            SyntheticLinkedPrinterName=>  visitor.CaseSyntheticLinkedPrinterName(),
            SyntheticLinkedAgentId=>  visitor.CaseSyntheticLinkedAgentId(),
            SyntheticLinkedAgentName=>  visitor.CaseSyntheticLinkedAgentName(),
            _ => visitor.Default()
        };
    }

    /// <summary>
    /// Is this a valid ID.
    /// </summary>
    /// <param name="id">Restricted ID to check.</param>
    /// <returns>True if this is a valid ID</returns>
    /// <remarks>A restricted ID is a more restricted form of the above IDs, it only allows more restricted characters</remarks>
    public static bool IsValidRestrictedId(string id)
    {
        // Whitespace-only ids are rejected as well as null and empty ones.
        if (string.IsNullOrWhiteSpace(id))
        {
            Log.Error("Invalid identifier:{Id}. String is null", id);
            return false;
        }

        if (id.IndexOfAny(InvalidRestrictedIdCharacters) != -1)
        {
            Log.Error("Invalid identifier:{Id}", id);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Is this a valid ID.
    /// </summary>
    /// <param name="id">ID to check.</param>
    /// <returns>True if this is a valid ID</returns>
    public static bool IsValidEntityItemId(string id)
    {
        return IsValidGenericId(id);
    }

    /// <summary>
    /// Is this a valid ID.
    /// </summary>
    /// <param name="id">ID to check.</param>
    /// <returns>True if this is a valid ID</returns>
    public static bool IsValidSegmentId(string id)
    {
        return IsValidGenericId(id);
    }

    /// <summary>
    /// Is this a valid ID.
    /// </summary>
    /// <param name="id">ID to check.</param>
    /// <returns>True if this is a valid ID</returns>
    public static bool IsValidReferenceId(string id)
    {
        return IsValidGenericId(id);
    }


    /// <summary>
    /// Logs the given name when the object is null, so callers can pass the parameter name being
    /// validated.
    /// </summary>
    public static bool Exists(object? obj, string name)
    {
        if (obj != null)
        {
            return true;
        }
        Log.Error("{Name} needs to be defined", name);
        return false;
    }

    public static bool GetStringProperty<T>(T? t, string keyName, out string key)
    {
        key = null!;
        if (t == null || keyName == null)
        {
            return false;
        }

        // Uses the static type T, not the runtime type, so a property that only exists on a
        // derived class is not found.
        var fieldInfo = typeof(T).GetProperty(keyName);

        if (fieldInfo == null)
        {
            return false;
        }

        var val = fieldInfo.GetValue(t, null);
        // A non-string property value gives a null key and a false result instead of a conversion.
        key = val as string;
        return key != null;
    }

    public static string GetLongNameWithIndex(string id, string profileLongName)
    {
        // Ids without brackets need no index copied, so the long name is returned as it is.
        if (!id.Contains("["))
        {
            return profileLongName;
        }

        var idArr = id.Split(PropertyHelper.GetIdSeperator());
        // The long name is split on ":" after its " > " separators are swapped in, so segment
        // counts match the id.
        var profileLongNameArr = profileLongName.Replace(NameSeparator, ":").Split(PropertyHelper.GetIdSeperator());

        // The segments are paired by position, so differing counts cannot be matched.
        if (idArr.Length != profileLongNameArr.Length)
        {
            Log.Error("Property id {Id} mismatch with corresponding ProfileProperty long name {ProfileLongName}.", id, profileLongName);
            return profileLongName;
        }

        for (var i = 0; i < idArr.Length; i++)
        {
            if (!idArr[i].EndsWith("]"))
            {
                continue;
            }

            var index = idArr[i].LastIndexOf("[", StringComparison.Ordinal);
            if (index < 0)
            {
                Log.Error("Square bracket is not showing as pair.");
                continue;
            }

            // Copies the index suffix onto the name, e.g. id "A:B[2]" with long name "Alpha >
            // Beta" gives "Alpha > Beta[2]".
            profileLongNameArr[i] = profileLongNameArr[i] + idArr[i].Substring(index);
        }

        return string.Join(NameSeparator, profileLongNameArr);
    }

    /// <summary>
    /// Is this a valid ID.
    /// </summary>
    /// <param name="id">ID to check.</param>
    /// <returns>True if this is a valid ID</returns>
    private static bool IsValidGenericId(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            Log.Error("Invalid identifier:{Id}. String is null", id);
            return false;
        }

        if (id.IndexOfAny(InvalidGenericIdCharacters) != -1)
        {
            Log.Error("Invalid identifier:{Id}", id);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Gets a char array with the property path separator.
    /// </summary>
    public static char[] GetPropertyPathSeperator()
    {
        return PropertyPathSeparator.ToCharArray();
    }

    /// <summary>
    /// Gets a char array with the id separator.
    /// </summary>
    public static char[] GetIdSeperator()
    {
        return IdSeparator.ToCharArray();
    }

    /// <summary>
    /// Gets a char array with the reference path separator.
    /// </summary>
    public static char[] GetReferencePathSeperator()
    {
        return ReferencePathSeperator.ToCharArray();
    }
}
