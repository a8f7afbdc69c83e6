/*
 * Turns a "synthetic#" property id into a display string for one device. Device data comes from
 * the device and group caches, and names come from the device type and protocol adapter services.
 * TryResolveSyntheticProperty builds a private resolver struct and hands it to
 * PropertyHelper.SwitchSyntheticProperty, which calls one of the resolver's members for the id.
 * The resolver's NotFound flag then tells the caller whether the id was handled. Missing data
 * mostly comes back as an empty string, though a few cases return null.
 */
using System;
using System.Linq;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.Definitions.ParsingUtilities;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;

namespace Dratavo.Connect.ManagementServer.Services;

public class SyntheticPropertyResolveService : ISyntheticPropertyResolveService
{
    private readonly ICacheManagerDevice cacheManagerDevice;

    private readonly ICacheManagerDeviceGroup cacheManagerDeviceGroup;
    private readonly ICacheManager cacheManager;

    private readonly IProtocolAdaptersService protocolAdaptersService;

    private readonly IDeviceTypesInMemoryService deviceTypesInMemoryService;

    /// <summary>
    /// The device and group managers are fetched once here and reused for every lookup; the general
    /// cacheManager is kept as well.
    /// </summary>
    public SyntheticPropertyResolveService(IProtocolAdaptersService protocolAdaptersService, IDeviceTypesInMemoryService deviceTypesInMemoryService, ICacheManager cacheManager
        )
    {
        cacheManagerDevice = cacheManager.GetCacheManagerDevice();
        cacheManagerDeviceGroup = cacheManager.GetCacheManagerDeviceGroup();
        this.protocolAdaptersService = protocolAdaptersService;
        this.deviceTypesInMemoryService = deviceTypesInMemoryService;
        this.cacheManager = cacheManager;
    }

    public bool TryResolveSyntheticProperty(string propertyId, int deviceId, out string value)
    {
        value = null;

        // Null, empty or non-"synthetic#" ids are rejected before any cache lookup, and value
        // stays null.
        if (string.IsNullOrEmpty(propertyId) || !propertyId.StartsWith("synthetic#"))
        {
            return false;
        }

        var resolver = new SyntheticPropertyResolver(deviceId, this);

        // The resolver is passed by ref because it is a struct. Default sets NotFound on it, and
        // only a by-ref call leaves that change in the local copy read on the next line.
        value = PropertyHelper.SwitchSyntheticProperty<string, SyntheticPropertyResolver>(propertyId, ref resolver);

        return !resolver.NotFound;
    }

    /// <summary>
    /// Carries the device id and the owning service, whose private caches and services the Case
    /// methods read. NotFound starts false.
    /// </summary>
    private struct SyntheticPropertyResolver(int deviceId, SyntheticPropertyResolveService environment, bool notFound = false) : ISyntheticPropertyVisitor<string>
    {
        public bool NotFound = notFound;

        public string CaseSyntheticDeviceName()                     => environment.cacheManagerDevice.GetName(deviceId);

        public string CaseSyntheticDeviceStatus()                   => environment.cacheManagerDevice.GetDeviceStatus(deviceId).ToString();

        public string CaseSyntheticActiveIpAddress()                => environment.cacheManagerDevice.GetActiveIpAddress(deviceId);

        /// <summary>
        /// Optional timestamps use the "F" full date/time pattern of the current culture and become
        /// an empty string when absent.
        /// </summary>
        public string CaseSyntheticLastSeenTime()                   => environment.cacheManagerDevice.GetLastSuccessfulContactTime(deviceId)
                ?.ToString("F") ?? string.Empty;

        public string CaseSyntheticConnectionStatus()               => environment.cacheManagerDevice.GetConnectionStatus(deviceId).ToString();

        public string CaseSyntheticLastConnectionCheckTime()        => environment.cacheManagerDevice.GetLastAttemptedContactTime(deviceId)?.ToString("F")
            ?? string.Empty;

        public string CaseSyntheticLastConnectionUpdateTime()       => environment.cacheManagerDevice.GetLastConnectionUpdateTime(deviceId)
                ?.ToString("F") ?? string.Empty;

        public string CaseSyntheticLastUpdate()                     => environment.cacheManagerDevice.GetLastStateUpdateTime(deviceId)
                ?.ToString("F") ?? string.Empty;

        public string CaseSyntheticApprovalDate()                   => environment.cacheManagerDevice.GetApprovalDate(deviceId)?.ToString("F") ?? string.Empty;

        /// <summary>
        /// Unlike the other dates, the discover date is formatted without a null check.
        /// </summary>
        public string CaseSyntheticDiscoverDate()                   => environment.cacheManagerDevice.GetDiscoverDate(deviceId).ToString("F");

        /// <summary>
        /// Full paths of all the device's groups, joined with ';' like the group names.
        /// </summary>
        public string CaseSyntheticFullGroupPath()                  => string.Join(';', environment.cacheManagerDeviceGroup
                .GetFullGroupPathsByIds(environment.cacheManagerDeviceGroup.GetAllGroupIdsForDevice(deviceId)).Values);

        public string CaseSyntheticComplianceStatus()               => environment.cacheManagerDevice.GetComplianceStatus(deviceId).ToString();

        /// <summary>
        /// Group names are joined with ';' and no spaces. A device in no groups gets an empty
        /// string without any group lookup.
        /// </summary>
        public string CaseSyntheticGroupName()
        {
            var groupIds = environment.cacheManagerDeviceGroup.GetAllGroupIdsForDevice(deviceId);

            if (groupIds.Count > 0)
            {
                var groups = environment.cacheManagerDeviceGroup.GetGroupsByIds(groupIds).ToList();

                return string.Join(';', groups.Select(g => g.GroupName));
            }

            return string.Empty;
        }

        public string CaseSyntheticDeviceTypeName()
        {
            var deviceTypeId   = environment.cacheManagerDevice.GetDeviceTypeId(deviceId);
            var deviceTypeName = environment.deviceTypesInMemoryService.FindById(deviceTypeId)?.Name;

            return deviceTypeName ?? string.Empty;
        }

        /// <summary>
        /// No adapter id gives an empty string. An id that the adapter service does not find also
        /// gives an empty string, through the null-conditional.
        /// </summary>
        public string CaseSyntheticProtocolAdapterName()
        {
            var protocolAdapterId = environment.cacheManagerDevice.GetProtocolAdapterId(deviceId);

            if (!protocolAdapterId.HasValue)
            {
                return string.Empty;
            }

            var name = environment.protocolAdaptersService.GetProtocolAdapterById(protocolAdapterId)?.Name;

            return name ?? string.Empty;
        }

        public string CaseSyntheticProtocolInstanceName()
        {
            var protocolInstanceId = environment.cacheManagerDevice.GetProtocolInstanceId(deviceId);

            if (!protocolInstanceId.HasValue)
            {
                return string.Empty;
            }

            var name = environment.protocolAdaptersService.GetProtocolInstanceById(protocolInstanceId)?.Name;

            return name ?? string.Empty;
        }

        /// <summary>
        /// Returns null, not an empty string, when no protocol matches the id.
        /// CaseSyntheticActiveProtocol returns this same value.
        /// </summary>
        public string CaseSyntheticProtocolName()
        {
            var protocolId = environment.cacheManagerDevice.GetProtocolId(deviceId);

            return environment.protocolAdaptersService.GetProtocolById(protocolId)?.Name;
        }

        public string CaseSyntheticActiveProtocol()
        {
            return CaseSyntheticProtocolName();
        }

        /// <summary>
        /// Both the device type and the current protocol are looked up and handed on together. The
        /// names that come back are joined with a comma and a space.
        /// </summary>
        public string CaseSyntheticSupportedProtocols()
        {
            var deviceTypeId = environment.cacheManagerDevice.GetDeviceTypeId(deviceId);
            var deviceType = environment.deviceTypesInMemoryService.FindById(deviceTypeId);
            var protocolId = environment.cacheManagerDevice.GetProtocolId(deviceId);
            var protocol = environment.protocolAdaptersService.GetProtocolById(protocolId);

            var supportedProtocols = environment.protocolAdaptersService.GetSupportedProtocolNamesForDevice(deviceType, protocol);

            return string.Join(", ", supportedProtocols);
        }

        // deprecated
        public string CaseSyntheticDeviceHistoryRuleId()            => null;

        public string CaseSyntheticNewFirmwareAvailable()           => environment.cacheManagerDevice.GetNewFirmwareAvailable(deviceId).ToString();
        /// <summary>
        /// Each certificate expiry is stored as a device property under its own synthetic id and
        /// reformatted by ReadDeviceStateUtcDateTime.
        /// </summary>
        public string CaseSyntheticCertValidToUtcWifi()             => ReadDeviceStateUtcDateTime("synthetic#cert_valid_to_wifi");
        public string CaseSyntheticCertValidToUtcFilestore()        => ReadDeviceStateUtcDateTime("synthetic#cert_valid_to_filestore");
        public string CaseSyntheticCertValidToUtcMqtt()             => ReadDeviceStateUtcDateTime("synthetic#cert_valid_to_mqtt");
        public string CaseSyntheticCertValidToUtcEthernet()         => ReadDeviceStateUtcDateTime("synthetic#cert_valid_to_ethernet");
        public string CaseSyntheticCertValidToUtcGeneric()          => ReadDeviceStateUtcDateTime("synthetic#cert_valid_to_generic");
        public string CaseSyntheticCertValidToUtcDeviceRegistry()   => ReadDeviceStateUtcDateTime("synthetic#cert_valid_to_deviceregistry");
        public string CaseSyntheticCertValidToUtcHttpServer()       => ReadDeviceStateUtcDateTime("synthetic#cert_valid_to_httpserver");

        /// <summary>
        /// The linked printer and agent cases return the stored legacy property text unchanged, or
        /// null when the device has none, rather than an empty string.
        /// </summary>
        public string CaseSyntheticLinkedPrinterId()
        {
            return environment.cacheManagerDevice.TryGetDeviceProp_Legacy(deviceId, "synthetic#linked_printer_id", out var value) ? value : null;
        }

        public string CaseSyntheticLinkedPrinterName()
        {
            return environment.cacheManagerDevice.TryGetDeviceProp_Legacy(deviceId, "synthetic#linked_printer_name", out var value) ? value : null;
        }

        public string CaseSyntheticLinkedAgentId()
        {
            return environment.cacheManagerDevice.TryGetDeviceProp_Legacy(deviceId, "synthetic#linked_agent_id", out var value) ? value : null;
        }

        public string CaseSyntheticLinkedAgentName()
        {
            return environment.cacheManagerDevice.TryGetDeviceProp_Legacy(deviceId, "synthetic#linked_agent_name", out var value) ? value : null;
        }

        /// <summary>
        /// Setting NotFound here is what makes TryResolveSyntheticProperty return false; no other
        /// member changes the flag.
        /// </summary>
        public string Default()
        {
            NotFound = true;
            return null;
        }

        /// <summary>
        /// The stored text is parsed with DateTimeOffset.TryParse under the current culture and
        /// re-rendered with the "F" pattern plus a " (UTC)" suffix. A missing property, or text
        /// that does not parse, gives an empty string.
        /// </summary>
        private string ReadDeviceStateUtcDateTime(string propId)
        {
            if (environment.cacheManager.GetCacheManagerDevice().TryGetDeviceProp_Legacy(deviceId, propId, out var propValue)
                && DateTimeOffset.TryParse(propValue, out var dto))
            {
                return ($"{dto:F} (UTC)");
            }

            return string.Empty;
        }
    }
}
