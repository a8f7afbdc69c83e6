/*
 * Central place for the separators, identifier rules and synthetic property ids shared across this
 * code, plus small reflection and string helpers. Synthetic ids share the "synthetic#" prefix.
 * AllSyntheticPropertyIds is computed once by reflecting over this class's constants, while
 * IgnoredSyntheticPropertyIds and the two linked sets are written out by hand.
 * SwitchSyntheticProperty routes an id to a visitor method, and the id validators reject reserved
 * separator characters. GetLongNameWithIndex copies array indexes from an id into its display
 * name. Problems are logged through a lazily created logger and reported as false, not thrown.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dratavo.Connect.Common.Definitions.ParsingUtilities;

namespace Dratavo.Connect.Common.Definitions
{
    public static class PropertyHelper
    {
        private static readonly Lazy<ILogger>
            LazyLog = new Lazy<ILogger>(() => Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType!));

        private static ILogger Log  => LazyLog.Value;

        public const string IdSeparatorAfterModule = "#";
        public const string IdSeparator = ":";
        public const string NameSeparator = " > ";
        public const string ArrayIndexBracketLeft = "[";
        public const string ArrayIndexBracketRight = "]";
        public const string PropertyPathSeparator = "/";
        public const string ArrayTypeProfileIdSuffix = "[]"; // Order properties in array type profiles using this suffix
        public const string DictionaryTypeProfileIdSuffix = "{}"; // Map properties in dictionary type profiles using this suffix
        /// <summary>
        /// Same character as IdSeparator, so splitting on either gives the same pieces.
        /// </summary>
        public const string CompositePropertySeparator = ":";
        public const string ReferencePathSeperator = ".";
        
        /// <summary>
        /// Characters that make IsValidRestrictedId fail. The list equals the generic list below
        /// plus '#'.
        /// </summary>
        private static readonly char[] InvalidRestrictedIdCharacters = "'/\\:><=[]()#{}\",$&|!".ToCharArray();
        /// <summary>
        /// Because '#' is absent here, an id such as "NetworkInfo#ipaddress" passes the generic
        /// check but fails the restricted one.
        /// </summary>
        private static readonly char[] InvalidGenericIdCharacters = "'/\\[]():><={}\",$&|!".ToCharArray();

        // We use this special prefix to avoid "$(property.key)" reference clash when ProfileProperty #Id is used as object key or ProfileProperty
        // is fed into Dictionary data container.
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
        public const string SyntheticLastUpdate = "synthetic#last_update";
        public const string SyntheticComplianceStatus = "synthetic#compliance_status";
        public const string SyntheticNewFirmwareAvailable = "synthetic#new_firmware_available";
        public const string SyntheticApprovalDate = "synthetic#approval_date";
        public const string SyntheticDiscoverDate = "synthetic#discover_date";
        public const string SyntheticLinkedPrinterId = "synthetic#linked_printer_id";
        public const string SyntheticLinkedPrinterName = "synthetic#linked_printer_name";
        public const string SyntheticLinkedAgentId = "synthetic#linked_agent_id";
        public const string SyntheticLinkedAgentName = "synthetic#linked_agent_name";

        public const string SyntheticGroupName = "synthetic#group_name";
        public const string SyntheticFullGroupPath = "synthetic#full_group_path";
        public const string SyntheticDeviceTypeName = "synthetic#device_type_name";
        public const string SyntheticProtocolAdapterName = "synthetic#protocol_adapter_name";
        public const string SyntheticProtocolInstanceName = "synthetic#protocol_instance_name";
        public const string SyntheticProtocolName = "synthetic#protocol_name";

        public const string SyntheticDeviceHistoryRuleId = "synthetic#history_rule_id";

        public const string ActiveIpAddressProfilePropertyId = "NetworkInfo#ipaddress";

        /// <summary>
        /// Covers all 25 synthetic ids declared above, plus the non-prefixed
        /// ActiveIpAddressProfilePropertyId. It excludes the seven certificate-validity ids
        /// declared further down. LINQ Contains on this interface still uses the HashSet lookup.
        /// </summary>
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
            SyntheticLastUpdate,
            SyntheticComplianceStatus,
            SyntheticNewFirmwareAvailable,
            SyntheticApprovalDate,
            SyntheticDiscoverDate,
            SyntheticGroupName,
            SyntheticFullGroupPath,
            SyntheticDeviceTypeName,
            SyntheticProtocolAdapterName,
            SyntheticProtocolInstanceName,
            SyntheticProtocolName,
            SyntheticDeviceHistoryRuleId,
            ActiveIpAddressProfilePropertyId, // To make discovery work without the need to unsubscribe ActiveIpAddress
            SyntheticLinkedAgentId,
            SyntheticLinkedAgentName,
            SyntheticLinkedPrinterId,
            SyntheticLinkedPrinterName
        };

        /// <summary>
        /// Holds the linked agent id and name constants.
        /// </summary>
        public static readonly IReadOnlyCollection<string> LinkedPrinterProperties = new HashSet<string>
        {
            SyntheticLinkedAgentId,
            SyntheticLinkedAgentName
        };
        /// <summary>
        /// Holds the linked printer id and name constants.
        /// </summary>
        public static readonly IReadOnlyCollection<string> LinkedAgentProperties = new HashSet<string>
        {
            SyntheticLinkedPrinterId,
            SyntheticLinkedPrinterName
        };

        /// <summary>
        /// Built once at type initialization from public static fields that are literal constants.
        /// It keeps string values that start with the prefix and are longer than it, so
        /// SyntheticPrefix itself and ActiveIpAddressProfilePropertyId are left out. Const values
        /// do not depend on declaration order, so the certificate ids below are included too,
        /// giving 32 ids. Every literal here is a string; a non-string public const would make the
        /// (string?) cast throw during type initialization.
        /// </summary>
        public static readonly IReadOnlyCollection<string> AllSyntheticPropertyIds =
            typeof(PropertyHelper).GetFields(
                    BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                .Where(f => f.IsLiteral && !f.IsInitOnly)
                .Select(f => (string?)f.GetValue(null))
                .Where(value => value != null && value.StartsWith(SyntheticPrefix) && value.Length > SyntheticPrefix.Length)
                .ToHashSet()!;

        public const string SyntheticCertValidToUtcWifi = "synthetic#cert_valid_to_wifi";
        public const string SyntheticCertValidToUtcFilestore = "synthetic#cert_valid_to_filestore";
        public const string SyntheticCertValidToUtcMqtt = "synthetic#cert_valid_to_mqtt";
        public const string SyntheticCertValidToUtcEthernet = "synthetic#cert_valid_to_ethernet";
        public const string SyntheticCertValidToUtcGeneric = "synthetic#cert_valid_to_generic";
        public const string SyntheticCertValidToUtcDeviceRegistry =
            "synthetic#cert_valid_to_deviceregistry";
        public const string SyntheticCertValidToUtcHttpServer = "synthetic#cert_valid_to_httpserver";

        public const string ExpressionDeviceSemanticType = "$DeviceType";
        
        /// <summary>
        /// Maps each of the 32 synthetic ids to its own visitor case by exact, case-sensitive
        /// match. Anything else goes to visitor.Default(), including null, the bare prefix and
        /// ActiveIpAddressProfilePropertyId. A new synthetic constant needs a case here and a
        /// visitor method, or it falls to Default. Passing the visitor by ref with a generic
        /// constraint lets a struct visitor keep state across the call without being copied or
        /// boxed.
        /// </summary>
        public static TResult SwitchSyntheticProperty<TResult, TVisitor>(string propertyId, ref TVisitor visitor) where TVisitor: ISyntheticPropertyVisitor<TResult> {
            return propertyId switch
            {
                SyntheticDeviceName => visitor.CaseSyntheticDeviceName(),
                SyntheticDeviceStatus => visitor.CaseSyntheticDeviceStatus(),
                SyntheticActiveIpAddress => visitor.CaseSyntheticActiveIpAddress(),
                SyntheticLastSeenTime => visitor.CaseSyntheticLastSeenTime(),
                SyntheticConnectionStatus => visitor.CaseSyntheticConnectionStatus(),
                SyntheticLastConnectionCheckTime => visitor.CaseSyntheticLastConnectionCheckTime(),
                SyntheticLastConnectionUpdateTime => visitor.CaseSyntheticLastConnectionUpdateTime(),
                SyntheticLastUpdate => visitor.CaseSyntheticLastUpdate(),
                SyntheticApprovalDate => visitor.CaseSyntheticApprovalDate(),
                SyntheticDiscoverDate => visitor.CaseSyntheticDiscoverDate(),
                SyntheticComplianceStatus => visitor.CaseSyntheticComplianceStatus(),
                SyntheticGroupName => visitor.CaseSyntheticGroupName(),
                SyntheticFullGroupPath => visitor.CaseSyntheticFullGroupPath(),
                SyntheticDeviceTypeName => visitor.CaseSyntheticDeviceTypeName(),
                SyntheticProtocolAdapterName => visitor.CaseSyntheticProtocolAdapterName(),
                SyntheticProtocolInstanceName => visitor.CaseSyntheticProtocolInstanceName(),
                SyntheticProtocolName => visitor.CaseSyntheticProtocolName(),
                SyntheticActiveProtocol => visitor.CaseSyntheticActiveProtocol(),
                SyntheticSupportedProtocols => visitor.CaseSyntheticSupportedProtocols(),
                SyntheticDeviceHistoryRuleId => visitor.CaseSyntheticDeviceHistoryRuleId(),
                SyntheticNewFirmwareAvailable => visitor.CaseSyntheticNewFirmwareAvailable(),
                SyntheticLinkedPrinterId => visitor.CaseSyntheticLinkedPrinterId(),
                SyntheticLinkedPrinterName => visitor.CaseSyntheticLinkedPrinterName(),
                SyntheticLinkedAgentId => visitor.CaseSyntheticLinkedAgentId(),
                SyntheticLinkedAgentName => visitor.CaseSyntheticLinkedAgentName(),
                SyntheticCertValidToUtcWifi => visitor.CaseSyntheticCertValidToUtcWifi(),
                SyntheticCertValidToUtcFilestore => visitor.CaseSyntheticCertValidToUtcFilestore(),
                SyntheticCertValidToUtcMqtt => visitor.CaseSyntheticCertValidToUtcMqtt(),
                SyntheticCertValidToUtcEthernet => visitor.CaseSyntheticCertValidToUtcEthernet(),
                SyntheticCertValidToUtcGeneric => visitor.CaseSyntheticCertValidToUtcGeneric(),
                SyntheticCertValidToUtcDeviceRegistry => visitor.CaseSyntheticCertValidToUtcDeviceRegistry(),
                SyntheticCertValidToUtcHttpServer => visitor.CaseSyntheticCertValidToUtcHttpServer(),
                _ => visitor.Default()
            };
        }

        /// <summary>
        /// Rejects null, empty or whitespace-only ids and any character from the restricted list.
        /// Unless allowDots is true, it also rejects any '.'. Each rejection logs the id. For
        /// example, "temp_1" passes, "Module#temp" fails on '#', and "a.b" fails unless dots are
        /// allowed.
        /// </summary>
        public static bool IsValidRestrictedId(string id, bool allowDots = false)
        {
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

            if(!allowDots && id.Contains('.'))
            {
                Log.Error("Invalid identifier:{Id}", id);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Entity item, segment and reference ids all use the generic rule with dots disallowed, so
        /// changing IsValidGenericId changes all three.
        /// </summary>
        public static bool IsValidEntityItemId(string id)
        {
            return IsValidGenericId(id);
        }

        public static bool IsValidSegmentId(string id)
        {
            return IsValidGenericId(id);
        }

        public static bool IsValidReferenceId(string id)
        {
            return IsValidGenericId(id);
        }

        /// <summary>
        /// Checks presence only: any non-null object passes, including an empty string. A null logs
        /// the given name as undefined.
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

        /// <summary>
        /// Finds a public property named keyName, case-sensitively, on the static type T. It
        /// succeeds only when the value is a non-null string. A missing property, a non-string
        /// value such as an int, or null each give false with key left null.
        /// </summary>
        public static bool GetStringProperty<T>(T t, string keyName, out string? key)
        {
            key = null;
            if (t == null || keyName == null)
                return false;

            PropertyInfo? prop = typeof(T).GetProperty(keyName);
            if (prop == null)
                return false;

            object? value = prop.GetValue(t, null);
            key = value as string;
            return key != null;
        }

        /// <summary>
        /// Copies array index suffixes from an id into its long name, chunk by chunk. Both are
        /// split on ':', after the long name's " &gt; " separators are turned into ':' so the
        /// chunks line up. For example, id "a:b[2]:c" with long name "A &gt; B &gt; C" gives "A
        /// &gt; B[2] &gt; C". When the chunk counts differ, the long name comes back unchanged;
        /// this includes a long name chunk that itself contains ':'.
        /// </summary>
        public static string GetLongNameWithIndex(string id, string profileLongName)
        {
            if (!id.Contains(ArrayIndexBracketLeft))
                return profileLongName;

            string[] idChunks = id.Split(GetIdSeperator());
            string[] profileLongNameChunks = profileLongName.Replace(NameSeparator, IdSeparator).Split(GetIdSeperator());
            if (idChunks.Length != profileLongNameChunks.Length)
            {
                Log.Error("Property id {Id} mismatch with corresponding ProfileProperty long name {ProfileLongName}.", id, profileLongName);
                return profileLongName;
            }

            for (int i = 0; i < idChunks.Length; i++)
            {
                if (idChunks[i].EndsWith(ArrayIndexBracketRight))
                {
                    // Only the last bracket group of a chunk is copied, so "b[1][2]" contributes
                    // "[2]".
                    var indexStart = idChunks[i].LastIndexOf(ArrayIndexBracketLeft, StringComparison.Ordinal);
                    // A chunk ending in ']' with no '[' of its own is logged and left without an
                    // index, and the loop goes on.
                    if (indexStart < 0)
                    {
                        Log.Error("Square bracket is not showing as pair.");
                    }
                    else
                    {
                        profileLongNameChunks[i] += idChunks[i].Substring(indexStart);
                    }
                }
            }

            return string.Join(NameSeparator, profileLongNameChunks);
        }

        /// <summary>
        /// Same checks as IsValidRestrictedId but with the generic character list, which permits
        /// '#'. The three wrappers in this class pass no allowDots, so dots are rejected for all of
        /// them.
        /// </summary>
        private static bool IsValidGenericId(string? id, bool allowDots = false)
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

            if(!allowDots && id.Contains('.'))
            {
                Log.Error("Invalid identifier:{Id}", id);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each of these three getters returns a new char array from its one-character separator
        /// string, so a caller can change the result without affecting others.
        /// </summary>
        public static char[] GetPropertyPathSeperator()
        {
            return PropertyPathSeparator.ToCharArray();
        }

        public static char[] GetIdSeperator()
        {
            return IdSeparator.ToCharArray();
        }

        public static char[] GetReferencePathSeperator()
        {
            return ReferencePathSeperator.ToCharArray();
        }
    }
}
