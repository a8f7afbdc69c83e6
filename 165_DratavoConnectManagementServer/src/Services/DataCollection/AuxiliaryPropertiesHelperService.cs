/*
 * Builds the "synthetic#" name/value pairs shown alongside a historical data entry by reading
 * fields of a DataModel and appending them to a list the caller supplies. The public method runs
 * the device pass and then the protocol pass, so device pairs come before protocol pairs in the
 * list. Blank or missing values are skipped rather than added empty, and status values go through
 * the translation service. The supported-protocol list is looked up from the device-type and
 * protocol-adapter services by the entry's ids. The list is changed in place and nothing is
 * returned.
 */
using System.Collections.Generic;

using Dratavo.Connect.ManagementServer.DataStructures.HistoricalData;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ProtocolDefinitions.Models.State;

namespace Dratavo.Connect.ManagementServer.Services.DataCollection;

public class AuxiliaryPropertiesHelperService : IAuxiliaryPropertiesHelperService
{
    /// <summary>
    /// Stores the three lookup services; no per-entry state is kept, so one instance can serve any
    /// number of entries.
    /// </summary>
    public AuxiliaryPropertiesHelperService(
        ITranslationService translationService,
        IProtocolAdaptersService protocolAdaptersService,
        IDeviceTypesInMemoryService deviceTypesInMemoryService
    )
    {
        TranslationService = translationService;
        ProtocolAdaptersService = protocolAdaptersService;
        DeviceTypesInMemoryService = deviceTypesInMemoryService;
    }

    private ITranslationService TranslationService { get; }
    private IProtocolAdaptersService ProtocolAdaptersService { get; }
    private IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; }

    /// <summary>
    /// Appends to the existing list without clearing or de-duplicating it; calling twice with the
    /// same list adds every pair twice.
    /// </summary>
    public void AddSyntheticPropertiesToPropertyView(DataModel entry, List<PropertyLiteView> propertyLiteViews)
    {
        AddDevicePropertiesToPropertyView(entry, propertyLiteViews);
        AddProtocolPropertiesToPropertyView(entry, propertyLiteViews);
    }

    private void AddDevicePropertiesToPropertyView(DataModel entry, List<PropertyLiteView> propertyLiteViews)
    {
        string deviceName = entry.DeviceName;
        string deviceStatus = entry.DeviceStatus.ToString();
        string deviceComplianceStatus = entry.DeviceComplianceStatus.ToString();
        string activeIpAddress = entry.ActiveIpAddress;
        string groupName = entry.GroupName;
        string deviceTypeName = entry.DeviceTypeName;
        bool newFirmwareAvailable = entry.NewFirmwareAvailable;

        // A text field is added only when it has visible characters, so null, "" and
        // whitespace-only values leave no pair behind.
        if (!string.IsNullOrWhiteSpace(deviceName))
        {
            propertyLiteViews.Add(new PropertyLiteView("synthetic#device_name", deviceName));
        }

        // The status text becomes a lookup key: a status that prints as Online looks up
        // "status_Online". If the translation service has no value for the key, the pair is left
        // out rather than falling back to the raw text.
        if (!string.IsNullOrWhiteSpace(deviceStatus) &&
            TranslationService.TryGetTranslatedValue("status_" + deviceStatus, out string translatedDeviceStatus))
        {
            propertyLiteViews.Add(new PropertyLiteView("synthetic#device_status", translatedDeviceStatus));
        }

        // Same pattern with the "compliance_status_" prefix; an untranslated compliance status is
        // dropped.
        if (!string.IsNullOrWhiteSpace(deviceComplianceStatus) &&
            TranslationService.TryGetTranslatedValue("compliance_status_" + deviceComplianceStatus,
                                                     out string translatedDeviceComplianceStatus))
        {
            propertyLiteViews.Add(new PropertyLiteView("synthetic#compliance_status", translatedDeviceComplianceStatus));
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

        // Added unconditionally, as "True" or "False", because a bool has no empty state.
        propertyLiteViews.Add(new PropertyLiteView("synthetic#new_firmware_available", newFirmwareAvailable.ToString()));
    }

    private void AddProtocolPropertiesToPropertyView(DataModel entry, List<PropertyLiteView> propertyLiteViews)
    {
        string protocolInstanceName = entry.ProtocolInstanceName;
        string protocolName = entry.ProtocolName;
        string protocolAdapterName = entry.ProtocolAdapterName;
        // The null-conditional turns a missing timestamp into null, which the blank checks below
        // treat as absent; present timestamps use the current culture's default formatting.
        string lastConnectionCheckTime = entry.LastConnectionCheckTime?.ToString();
        string lastConnectionUpdateTime = entry.LastConnectionUpdateTime?.ToString();
        string lastSeenTime = entry.LastSeenTime?.ToString();
        string lastUpdate = entry.LastUpdate?.ToString();

        if (!string.IsNullOrWhiteSpace(lastConnectionCheckTime))
        {
            propertyLiteViews.Add(new PropertyLiteView("synthetic#last_connection_check_time", lastConnectionCheckTime));
        }

        if (!string.IsNullOrWhiteSpace(lastConnectionUpdateTime))
        {
            propertyLiteViews.Add(new PropertyLiteView("synthetic#last_connection_update_time",
                                                       lastConnectionUpdateTime));
        }

        if (!string.IsNullOrWhiteSpace(lastSeenTime))
        {
            propertyLiteViews.Add(new PropertyLiteView("synthetic#last_seen_time", lastSeenTime));
        }

        if (!string.IsNullOrWhiteSpace(lastUpdate))
        {
            propertyLiteViews.Add(new PropertyLiteView("synthetic#last_update", lastUpdate));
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

        // Reads the same ProtocolName value as the check above, so a non-blank protocol name
        // yields both a protocol_name pair and an active_protocol pair with equal values.
        if (!string.IsNullOrWhiteSpace(entry.ProtocolName))
        {
            propertyLiteViews.Add(new PropertyLiteView("synthetic#active_protocol", entry.ProtocolName));
        }

        // Both lookups must succeed before the supported list is built; an unknown device type or
        // protocol id adds no supported_protocols pair at all.
        var deviceType = DeviceTypesInMemoryService.FindById(entry.DeviceTypeId);
        var protocol = ProtocolAdaptersService.GetProtocolById(entry.ProtocolId);
        if (deviceType is not null && protocol is not null)
        {
            List<string> supportedProtocolNamesForDevice =
                ProtocolAdaptersService.GetSupportedProtocolNamesForDevice(deviceType, protocol);
            // Names are joined with ", ", so ["A","B"] gives "A, B"; an empty list gives an empty
            // value that is still added.
            string concatenatedProtocolNames = string.Join(", ", supportedProtocolNamesForDevice);
            propertyLiteViews.Add(new PropertyLiteView("synthetic#supported_protocols", concatenatedProtocolNames));
        }
    }
}
