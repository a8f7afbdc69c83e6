/*
 * Builds extra display properties, each keyed with a "synthetic#" prefix, from a historical data
 * entry and appends them to a list the caller supplies. The public method adds the device-level
 * properties first and the protocol-level ones second, so device keys come before protocol keys in
 * the list. Status and compliance values go through the translation service and are dropped when
 * no translation is found. Most other strings are added only when they are not null or whitespace.
 * The supported-protocols property needs two successful lookups: the device type from the
 * in-memory cache and the protocol definition.
 */
using Dratavo.IoT.ManagementServer.DataStructures.HistoricalData;
using Dratavo.IoT.ManagementServer.Services.DeviceTypes;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services.DataCollection;

public class AuxiliaryPropertiesHelperService : IAuxiliaryPropertiesHelperService
{
    /// <summary>
    /// The three injected services are kept in read-only properties and only read by the private
    /// helpers.
    /// </summary>
    public AuxiliaryPropertiesHelperService(
        ITranslationService translationService,
        IProtocolAdaptersService protocolAdaptersService,
        IDeviceTypesInMemoryService deviceTypesInMemoryService)
    {
        TranslationService = translationService;
        ProtocolAdaptersService = protocolAdaptersService;
        DeviceTypesInMemoryService = deviceTypesInMemoryService;
    }

    private ITranslationService TranslationService { get; }
    private IProtocolAdaptersService ProtocolAdaptersService { get; }
    private IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; }

    /// <summary>
    /// Items are only appended to the list and nothing checks for keys already present, so calling
    /// this twice with the same list adds every key twice.
    /// </summary>
    public void AddSyntheticPropertiesToPropertyView(DataModel entry,
        List<PropertyLiteView> propertyLiteViews)
    {
        AddDevicePropertiesToPropertyView(entry, propertyLiteViews);
        AddProtocolPropertiesToPropertyView(entry, propertyLiteViews);
    }

    private void AddDevicePropertiesToPropertyView(DataModel entry, List<PropertyLiteView> propertyLiteViews)
    {
        string deviceName = entry.DeviceName;
        // The status value is turned into a string and used to build a translation key. For
        // example, a status string "Online" becomes the lookup key "status_Online".
        string deviceStatus = entry.DeviceStatus.ToString();
        string deviceComplianceStatus = entry.DeviceComplianceStatus.ToString();
        string activeIpAddress = entry.ActiveIpAddress;
        string groupName = entry.GroupName;
        string deviceTypeName = entry.DeviceTypeName;
        bool newFirmwareAvailable = entry.NewFirmwareAvailable;

        if (!string.IsNullOrWhiteSpace(deviceName))
        {
            propertyLiteViews.Add(new PropertyLiteView("synthetic#device_name", deviceName));
        }

        if (!string.IsNullOrWhiteSpace(deviceStatus))
        {
            // If the translation lookup fails, nothing is added; the raw status is not used as a
            // fallback.
            if (TranslationService.TryGetTranslatedValue($"status_{deviceStatus}", out string deviceStatusTranslated))
            {
                propertyLiteViews.Add(new PropertyLiteView("synthetic#device_status", deviceStatusTranslated));
            }
        }

        if (!string.IsNullOrWhiteSpace(deviceComplianceStatus))
        {
            // Same pattern as the device status, with the key prefix "compliance_status_".
            if (TranslationService.TryGetTranslatedValue($"compliance_status_{deviceComplianceStatus}", out string complianceStatusTranslated))
            {
                propertyLiteViews.Add(new PropertyLiteView("synthetic#compliance_status", complianceStatusTranslated));
            }
        }

        if (!string.IsNullOrWhiteSpace(activeIpAddress))
        {
            propertyLiteViews.Add(new PropertyLiteView("synthetic#active_ip_address", activeIpAddress));
        }

        if (!string.IsNullOrWhiteSpace(groupName))
        {
            propertyLiteViews.Add(new PropertyLiteView("synthetic#group_name", groupName));
        }

        if (!string.IsNullOrWhiteSpace(deviceTypeName))
        {
            propertyLiteViews.Add(new PropertyLiteView("synthetic#device_type_name", deviceTypeName));
        }

        // The firmware flag is added with no check, as the text "True" or "False".
        propertyLiteViews.Add(new PropertyLiteView("synthetic#new_firmware_available", newFirmwareAvailable.ToString()));
    }

    private void AddProtocolPropertiesToPropertyView(DataModel entry, List<PropertyLiteView> propertyLiteViews)
    {
        string protocolInstanceName = entry.ProtocolInstanceName;
        string protocolName = entry.ProtocolName;
        string protocolAdapterName = entry.ProtocolAdapterName;
        // The null-conditional operator leaves the string null when there is no last-seen time, so
        // the whitespace check below skips the property.
        string lastSeenTime = entry.LastSeenTime?.ToString();

        if (!string.IsNullOrWhiteSpace(lastSeenTime))
        {
            propertyLiteViews.Add(new PropertyLiteView("synthetic#last_seen_time", lastSeenTime));
        }

        if (!string.IsNullOrWhiteSpace(protocolAdapterName))
        {
            propertyLiteViews.Add(new PropertyLiteView("synthetic#protocol_adapter_name", protocolAdapterName));
        }

        if (!string.IsNullOrWhiteSpace(protocolInstanceName))
        {
            propertyLiteViews.Add(new PropertyLiteView("synthetic#protocol_instance_name", protocolInstanceName));
        }

        if (!string.IsNullOrWhiteSpace(protocolName))
        {
            propertyLiteViews.Add(new PropertyLiteView("synthetic#protocol_name", protocolName));
        }

        // The same protocol name is added a second time under the active_protocol key, so both
        // keys carry the same value.
        if (!string.IsNullOrWhiteSpace(entry.ProtocolName))
        {
            propertyLiteViews.Add(new PropertyLiteView("synthetic#active_protocol", entry.ProtocolName));
        }

        // Get the device type from in-memory service
        var deviceType = DeviceTypesInMemoryService.FindById(entry.DeviceTypeId);
        // Get the protocol definition for the current protocol
        var protocolDefinition = ProtocolAdaptersService.GetProtocolById(entry.ProtocolId);

        // If either lookup returns null, the supported_protocols property is left out.
        if (deviceType is not null && protocolDefinition is not null)
        {
            // Get the list of supported protocol names for the current device type and protocol
            var supportedProtocols = ProtocolAdaptersService.GetSupportedProtocolNamesForDevice(deviceType, protocolDefinition);

            // Join the list into a comma-separated string
            string supportedProtocolsString = string.Join(", ", supportedProtocols);

            propertyLiteViews.Add(new PropertyLiteView("synthetic#supported_protocols", supportedProtocolsString));
        }
    }
}
