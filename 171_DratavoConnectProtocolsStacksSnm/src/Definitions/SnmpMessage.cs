using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Lextm.SharpSnmpLib;

namespace Dratavo.Connect.Protocols.Stacks.Snmp.Utilities.Definitions
{
    public class SnmpMessage
    {
        /// <summary>
        /// Identifies the definition (of a given module type).
        /// Service messages reference this name; must be unique within a module/stack version.
        /// Used for logging and discovery-to-telemetry mapping.
        /// </summary>
        public string Name { get; set; } = null!;
        /// <summary>
        /// Absolute SNMP OID identifying the device (typically a serial number on network devices).
        /// Must be unambiguous across supported devices for this stack.
        /// </summary>
        public string DeviceIdPath { get; set; } = "1.3.6.1.2.1.47.1.1.1.1.11.0"; //this is a mandatory oid (serial number)
        /// <summary>
        /// Literal string or pattern indicating success in GET responses for discovery.
        /// Matches payload values where DeviceId exists. Use "*" to allow any payload value.
        /// Wildcard matching is regex-based (e.g., "Oui*" matches "Ouinet").
        /// </summary>
        public string SuccessResponseMessageId { get; set; } = "Success";
        /// <summary>
        /// Absolute OID for device type/model string.
        /// Used during discovery for BulkGet/GetExpect consistency.
        /// Can include spaces to extract the correct device type from the model string.
        /// </summary>
        public string DeviceTypePath { get; set; } = null!;
        /// <summary>
        /// Absolute OID for firmware version string (optional).
        /// When present, service messages can capture initial and updated firmware versions for UpdateFirmware.
        /// </summary>
        public string? DeviceFirmwareVersionPath { get; set; }
        /// <summary>
        /// Network timeout in seconds for the SNMP request.
        /// Defaults to 20.
        /// </summary>
        public int Timeout { get; set; } = 20; // 20 seconds
        /// <summary>
        /// Maximum consecutive retry attempts after a device exchange failure.
        /// Typical range: 3–10. Defaults to 3.
        /// </summary>
        public int NumberOfRetries { get; set; } = 3;
        /// <summary>
        /// Optional ETL/Watcher parameter overrides.
        /// Must contain (or be supplemented with) DeviceBidirectionalAsset for this stack.
        /// Typically configured via UI; definitions should include all mandatory properties.
        /// Fields may include Port, Oids, Timeouts, CredentialProfiles, DeviceTimezone, etc.
        /// </summary>
        public Dictionary<string, string>? ETLParams { get; set; }
        /// <summary>
        /// When true (or unspecified), populate SNMP response metadata and key-value payload into Watcher property.
        /// When false and Watcher is configured, payload is skipped to save bandwidth.
        /// </summary>
        public bool? PopulateResponsePayload { get; set; }
        /// <summary>
        /// Indicates which main-thread cycle should handle the message.
        /// When set to Trap, the TrapTemplate must be provided.
        /// </summary>
        public RequestProcessingFlag RequestProcessingFlag { get; set; }
        /// <summary>
        /// Preconfigured SNMP variables used by the Get/Set request.
        /// For read actions (Get/DiscoverDevices/UpdateFirmware) the payload is an ordered list of OID/value bindings to retrieve.
        /// For Set payloads each entry defines an OID/value binding; a ValueTemplate may be supplied to generate or compute the value.
        /// If ValueTemplate is supplied there is no need to set the ServiceMessage KVP input fields—the value will be generated.
        /// If all payload entries are defined and you must still provide input variables, add `Set=1` to the service message input parameters to indicate that kvp contains expected input values and to populate them accordingly.
        /// </summary>
        public List<SnmpPayloadData>? Payload { get; set; }
        /// <summary>
        /// Prepared variables list for Get/DiscoverDevices requests; initialized after deserialization from Payload.
        /// </summary>
        [XmlIgnore]
        public List<Variable>? GetRequestConstantPayloadVariableList { get; private set; }
        /// <summary>
        /// Set request payload entries with a ValueTemplate; these are populated from the service message before issuing a Set.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, SnmpPayloadData>? SetRequestTemplatedPayloadVariableDefinitionsByOid { get; private set; }
        /// <summary>
        /// Set request payload entries that accept user-assigned input (variableInput); prepared for direct variable injection.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, SnmpPayloadData>? SetRequestUserAssignedPayloadVariableDefinitionsByOid { get; private set; }
        /// <summary>
        /// Optional name of the service message to trigger upon trap ingestion.
        /// </summary>
        public string? ServiceMessageDefinitionName { get; set; }
        /// <summary>
        /// When RequestProcessingFlag is Trap, an embedded template used to match and construct service messages at receipt.
        /// </summary>
        public TrapTemplate? TrapTemplate { get; set; }
        /// <summary>
        /// Optional string formatting for the discovered device type (uses .NET composite formatting with the {0} key).
        /// Use with DeviceTypeExtractorRegex to format the extracted device type.
        /// Empty or null format strings are ignored. Defaults to null.
        /// </summary>
        public string? DeviceTypeFormatter { get; set; }
        /// <summary>
        /// Optional regex used to extract the device type from raw payload data.
        /// Use with DeviceTypeFormatter to format the extracted device type.
        /// </summary>
        public string? DeviceTypeExtractorRegex
        {
            get => _deviceTypeExtractorRegex;
            set
            {
                _deviceTypeExtractorRegex = value;
                if (!string.IsNullOrEmpty(value))
                {
                    // The regex is rebuilt only for a non-empty value; setting null or empty keeps
                    // any previously compiled regex in use. The one-second timeout bounds matching
                    // on device-supplied strings.
                    DeviceTypeRegex = new Regex(DeviceTypeExtractorRegex!, RegexOptions.Compiled, TimeSpan.FromSeconds(1));
                }
            }
        }
        [XmlIgnore]
        private Regex? DeviceTypeRegex { get; set; }
        [XmlIgnore]
        private string? _deviceTypeExtractorRegex;

        /// <summary>
        /// Formats the device type using the configured DeviceTypeFormatter and DeviceTypeExtractorRegex.
        /// </summary>
        /// <param name="deviceModel">The raw device model string from the device.</param>
        /// <returns>The formatted device type string.</returns>
        public string FormatDeviceType(string deviceModel)
        {
            // Without a regex, or when the first capture group does not match, the whole raw model
            // string is used.
            var modelToProcess = deviceModel;

            if (DeviceTypeRegex != null)
            {
                var match = DeviceTypeRegex!.Match(deviceModel);
                // Only capture group 1 is used; a pattern with no group leaves the model string
                // unchanged.
                if (match is { Success: true, Groups.Count: > 1 } && match.Groups[1].Success)
                {
                    modelToProcess = match.Groups[1].Value;
                }
            }

            // Null or empty formatters are skipped here. A
            // formatter with an index above {0} throws FormatException.
            return !string.IsNullOrEmpty(DeviceTypeFormatter)
                ? string.Format(DeviceTypeFormatter, modelToProcess)
                : modelToProcess;
        }

        public bool IsSetRequest()
        {
            return RequestProcessingFlag == RequestProcessingFlag.Set;
        }

        /// <summary>
        /// Prepares runtime variable collections based on the payload entries.
        /// For Get: builds a constant variable list. For Set: partitions entries into templated and user-assigned.
        /// </summary>
        public void InitializePayloadRelatedValues()
        {
            // With no payload, all runtime collections stay null, including for Set definitions.
            if (Payload == null) { return; }
            switch (RequestProcessingFlag)
            {
                case RequestProcessingFlag.DiscoverDevices:
                case RequestProcessingFlag.Get:
                case RequestProcessingFlag.UpdateFirmware:
                    InitializePayloadValuesForGetRequest();
                    break;
                case RequestProcessingFlag.Set:
                    InitializePayloadValuesForSetRequest();
                    break;
                case RequestProcessingFlag.Trap:
                case RequestProcessingFlag.DownloadFile:
                case RequestProcessingFlag.ExecuteFile:
                case RequestProcessingFlag.DownloadCertificate:
                    break;
                // Every enum value must be listed here.
                default:
                    throw new ArgumentOutOfRangeException(
                        $"Method for initializing payload-related values for request processing flag {RequestProcessingFlag} are not defined");
            }
        }

        private void InitializePayloadValuesForGetRequest()
        {
            // Guarantees the device id OID is always read, so discovery and reads can identify the
            // device. The Payload list is mutated in place, so calling this twice does not add a
            // duplicate.
            if (Payload!.All(v => v.Key != DeviceIdPath))
            {
                Payload!.Add(new SnmpPayloadData(DeviceIdPath));
            }

            GetRequestConstantPayloadVariableList = Payload!.Select(p => p.AsConstantVariable()).ToList();
        }

        private void InitializePayloadValuesForSetRequest()
        {
            // Whitespace-only templates count as absent, so those entries fall into the
            // user-assigned set.
            var templatedPayload = Payload!.Where(p => !string.IsNullOrWhiteSpace(p.ValueTemplate));
            var userDefinedPayload = Payload!.Where(p => string.IsNullOrWhiteSpace(p.ValueTemplate));

            // Duplicate keys within either partition make ToDictionary throw ArgumentException.
            SetRequestTemplatedPayloadVariableDefinitionsByOid = templatedPayload.ToDictionary(p => p.Key, p => p);
            SetRequestUserAssignedPayloadVariableDefinitionsByOid = userDefinedPayload.ToDictionary(p => p.Key, p => p);
        }
    }
}
