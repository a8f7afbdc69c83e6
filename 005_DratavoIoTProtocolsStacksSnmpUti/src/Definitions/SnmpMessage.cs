using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Lextm.SharpSnmpLib;

namespace Dratavo.IoT.Protocols.Stacks.Snmp.Utilities.Definitions
{
    /// <summary>
    /// A helper class for the SNMP message definition.
    /// </summary>
    public class SnmpMessage
    {
        [XmlIgnore]
        private string _deviceTypeExtractorRegex;
      
        public string Name { get; set; }
        /// <summary>
        /// The device id defaults to the serial number OID, and Get-style initialization adds it to
        /// the payload.
        /// </summary>
        public string DeviceIdPath { get; set; } = Definitions.SnmpGenericDefinitions.DefaultSerialNumberOid;
        public string DeviceTypePath { get; set; }
        public string DeviceFirmwareVersionPath { get; set; }
        public Dictionary<string, string> ETLParams { get; set; }
        public bool? PopulateResponsePayload { get; set; }
        public string SuccessResponseMessageId { get; set; } = "Success";
        public RequestProcessingFlag RequestProcessingFlag { get; set; }
        public List<SnmpPayloadData> Payload { get; set; }

        /// <summary>
        /// A list representing payload variables with values that will always be included in the SNMP GET request message.
        /// </summary>
        [XmlIgnore]
        public List<Variable> GetRequestConstantPayloadVariableList { get; private set; }

        /// <summary>
        /// A collection of mappings from OIDs to corresponding variables with value templates, for use in SNMP SET request messages.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, SnmpPayloadData> SetRequestTemplatedPayloadVariableDefinitionsByOid { get; private set; }

        /// <summary>
        /// A collection of mappings from OIDs to corresponding variables without value templates (which means values of these variables will be assigned by the user), for use in SNMP SET request messages.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, SnmpPayloadData> SetRequestUserAssignedPayloadVariableDefinitionsByOid { get; private set; }

        public string ServiceMessageDefinitionName { get; set; }
        public TrapTemplate TrapTemplate { get; set; }

        /// <summary>
        /// gets or sets the device type formatter.
        /// </summary>
        public string DeviceTypeFormatter { get; set; }

        /// <summary>
        /// gets or sets the device type extractor regex.
        /// </summary>
        public string DeviceTypeExtractorRegex
        {
            get
            {
                return _deviceTypeExtractorRegex;
            }

            set
            {
                _deviceTypeExtractorRegex = value;
                if (!string.IsNullOrEmpty(value))
                {
                    // Setting the pattern to null or empty keeps any earlier compiled regex in
                    // place. Matching times out after one second.
                    DeviceTypeRegex = new Regex(DeviceTypeExtractorRegex, RegexOptions.Compiled, TimeSpan.FromSeconds(1));
                }
            }
        }

        /// <summary>
        /// Gets or sets the timeout value of packet when sending the request using snmp protocol.
        /// </summary>
        public int Timeout { get; set; } = 20;

        /// <summary>
        /// Gets or sets the number of retries for sending the request.
        /// </summary>
        public int NumberOfRetries { get; set; } = 3;

        [XmlIgnore]
        private Regex DeviceTypeRegex { get; set; }

        /// <summary>
        /// Method that extracts formatted device type using regex and formatter.
        /// </summary>
        /// <param name="deviceModel">device model.</param>
        /// <returns>formatted device type.</returns>
        public string FormatDeviceType(string deviceModel)
        {
            // Without a regex, or when group 1 does not match, the whole model string is passed on
            // unchanged.
            string extractedDeviceType = deviceModel;
            if (DeviceTypeRegex != null)
            {
                var extractedDeviceTypeResult = DeviceTypeRegex.Match(deviceModel);
                // Only capture group 1 is used, so the pattern needs at least one group to have
                // any effect.
                if (extractedDeviceTypeResult.Success && extractedDeviceTypeResult.Groups[1].Success)
                {
                    extractedDeviceType = extractedDeviceTypeResult.Groups[1].Value;
                }
            }

            if (!string.IsNullOrEmpty(DeviceTypeFormatter))
            {
                // The formatter receives the extracted type as argument {0}.
                return string.Format(DeviceTypeFormatter, extractedDeviceType);
            }

            return extractedDeviceType;
        }

        public bool IsSetRequest()
        {
            return RequestProcessingFlag == RequestProcessingFlag.Set;
        }

        /// <summary>
        /// Initializes the OID-related collections and PA property mappings
        /// by extracting and processing payload definitions from the payload list.
        /// This method is executed once during initialization to prepare the data
        /// for subsequent SNMP message construction and PA property mapping.
        /// </summary>
        public void InitializePayloadRelatedValues()
        {
            // Without a payload, the derived collections stay null.
            if (Payload == null)
            {
                return;
            }

            // DownloadCertificate builds no derived collections, like DownloadFile.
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

                default:
                    // Trap, DownloadFile and ExecuteFile deliberately build no derived
                    // collections.
                    throw new ArgumentOutOfRangeException($"Method for initializing payload-related values for request processing flag {RequestProcessingFlag} are not defined");
            }
        }

        private void InitializePayloadValuesForGetRequest()
        {
            // Appends the device id OID when it is missing, so every Get response carries the id.
            // This changes Payload itself.
            if (Payload.All(v => v.Key != DeviceIdPath))
            {
                Payload.Add(new SnmpPayloadData(DeviceIdPath));
            }

            // Entries with a value template turn into null items here, as do keys that are not
            // numeric dotted OIDs.
            GetRequestConstantPayloadVariableList = Payload
                .Select(p => p.AsConstantVariable())
                .ToList();
        }

        private void InitializePayloadValuesForSetRequest()
        {
            // A template made only of whitespace counts as no template, so the two groups split
            // the payload completely.
            IEnumerable<SnmpPayloadData> payloadDataWithValueTemplates = Payload.Where(p => !string.IsNullOrWhiteSpace(p.ValueTemplate));
            IEnumerable<SnmpPayloadData> payloadDataWithoutValueTemplates = Payload.Where(p => string.IsNullOrWhiteSpace(p.ValueTemplate));

            // ToDictionary throws when two entries in the same group share a key.
            SetRequestTemplatedPayloadVariableDefinitionsByOid = payloadDataWithValueTemplates.ToDictionary(p => p.Key, p => p);
            SetRequestUserAssignedPayloadVariableDefinitionsByOid = payloadDataWithoutValueTemplates.ToDictionary(p => p.Key, p => p);
        }
    }
}
