/*
 * Answers a printer registry refresh request by turning its device type name filters and model
 * list into a device query, streaming the matching devices from the database, and building one
 * printer snapshot per device from that device's cached state. Each device's state is read through
 * a semantic map built from its device type's profile, and maps are kept per type for the length
 * of one request. Missing filters, or device type filters that match no type, yield a message
 * string instead of a payload, so each call yields exactly one item.
 */
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.Profiles;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ProtocolDefinitions.Models.State;
using Dratavo.PrintServer.Common.Definitions;
using Dratavo.PrintServer.Common.Definitions.Payload;
using Dratavo.Connect.ManagementServer.Services.Printer;

namespace Dratavo.Connect.ManagementServer.Services.PrintServer
{
    public class PrintServerRequestHandlerService : IPrintServerRequestHandlerService
    {
        private IMsDbContextFactory _dbContextFactory;
        private IDevicesDatabaseService _devicesDatabaseService;
        private IProfileAndStateParserService _profileAndStateParserService;
        private IDeviceTypesInMemoryService _deviceTypesInMemoryService;
        private ICacheManager _cacheManager;

        public PrintServerRequestHandlerService(
            IMsDbContextFactory dbContextFactory,
            IDevicesDatabaseService devicesDatabaseService,
            IProfileAndStateParserService profileAndStateParserService,
            IDeviceTypesInMemoryService deviceTypesInMemoryService,
            ICacheManager cacheManager)
        {
            _dbContextFactory = dbContextFactory;
            _devicesDatabaseService = devicesDatabaseService;
            _profileAndStateParserService = profileAndStateParserService;
            _deviceTypesInMemoryService = deviceTypesInMemoryService;
            _cacheManager = cacheManager;
        }

        /// <summary>
        /// Runs as an async iterator, and the checks run in order: the first failed check yields
        /// its message and stops, otherwise the full payload is yielded once all devices are read.
        /// </summary>
        public async IAsyncEnumerable<IPrintServerRequestHandlerService.HandlingResult<PrinterRegistryRefreshResponseMessagePayload>> OnPrinterRegistryRefreshRequest(PrinterRegistryRefreshRequestMessagePayload request)
        {
            if (request.DeviceTypeFilters == null || request.DeviceTypeFilters.Count == 0)
            {
                yield return "Device type filter was not specified";
            }
            else if (request.Models == null || request.Models.Count == 0)
            {
                yield return "Model filter was not specified";
            }
            else
            {
                // A device type matches when its name contains any filter as a case-sensitive
                // substring, so the filter "Printer" selects a type named "LabelPrinter".
                var deviceTypeIds = _deviceTypesInMemoryService
                    .Filter(dt => request.DeviceTypeFilters.Any(f => dt.Name.Contains(f)), x => x.Id);

                if (deviceTypeIds == null || deviceTypeIds.Count == 0)
                {
                    yield return "Could not find device types";
                }
                else
                {
                    // Folds the models into a left-nested OR of equality tests, so models A, B and
                    // C give ((model-id == A) OR (model-id == B)) OR (model-id == C); the null
                    // seed lets the first test stand alone, and the non-empty check above keeps
                    // the result non-null.
                    var filter = request.Models
                        .Select(model => new FilterExBoolEq()
                        {
                            Left = new FilterExIdentifier { Name = "base-module#model-id" },
                            Right = new FilterExStringLiteral { Value = model },
                        })
                        .Aggregate(
                            seed: (FilterExBoolBase)null,
                            func: (acc, next) => acc == null ? next : new FilterExBoolOr { Left = acc, Right = next });

                    // Parsing a profile into a map happens once per device type per request; later
                    // devices of the same type reuse the stored map.
                    var profileSemanticMapPerType = new Dictionary<int, PropertySemanticMap>();

                    var printers = new List<PrinterStateSnapshot>();

                    // Fetched once before the loop and shared by every device read below.
                    var cacheManagerDevice = _cacheManager.GetCacheManagerDevice();
                    // The context's scope includes the final yield, so it stays open until the
                    // enumeration finishes or the enumerator is disposed.
                    await using var context = _dbContextFactory.CreateNewApplicationDbContext();
                    // Only approved, non-deleted devices in any group are read, in ascending Id
                    // order, so printers keep that order.
                    await foreach (var device in _devicesDatabaseService.GetDevicesStreamFromRawSqlData(
                        context: context,
                        approved: true,
                        includeDeleted: false,
                        searchQuery: filter,
                        groupIds: null,
                        includeSubGroups: false,
                        deviceTypeIds: deviceTypeIds,
                        sortByField: "Id",
                        sortAsc: true))
                    {
                        // Throws if a streamed device has no device type id.
                        var deviceTypeId = device.DeviceTypeId!.Value;

                        if (!profileSemanticMapPerType.TryGetValue(deviceTypeId, out var semanticMap))
                        {
                            var profile = _profileAndStateParserService.GetProfile(deviceTypeId);
                            semanticMap = PropertySemanticMap.FromProfile(profile!);
                            profileSemanticMapPerType.Add(deviceTypeId, semanticMap);
                        }

                        // The map's HasProperty check is passed along when the state copy is
                        // taken.
                        var state = cacheManagerDevice.GetDeviceStateCopy(device.Id, semanticMap.HasProperty);

                        // ConnectionStatus is true only for Connected and false for every other
                        // status; each time field is null when its source is null, and converted
                        // to UTC otherwise.
                        printers.Add(new PrinterStateSnapshot
                        {
                            DeviceName = device.Name,
                            Address = GetAddress(semanticMap, state),
                            TcpPort = semanticMap.GetTcpPort(state),
                            Manufacturer = semanticMap.GetManufacturer(state),
                            SerialNumber = semanticMap.GetSerialNumber(state),
                            Model = semanticMap.GetModel(state),
                            PrintLanguage = semanticMap.GetPrintLanguage(state),
                            ActiveEncodingForLabels = semanticMap.GetActiveEncodingForLabels(state),
                            Darkness = semanticMap.GetDarkness(state),
                            Dpi = semanticMap.GetDpi(state),
                            LabelHeight = semanticMap.GetLabelHeight(state),
                            LabelWidth = semanticMap.GetLabelWidth(state),
                            MediaType = semanticMap.GetMediaType(state),
                            Location = semanticMap.GetLocation(state),
                            PrintSpeed = semanticMap.GetPrintSpeed(state),
                            ConnectionStatus = device.ConnectionStatus == DataStructures.SystemComponentEntities.ConnectionStatus.Connected,
                            LastSeenTimeUtc = device.LastSeenTime?.UtcDateTime,
                            LastConnectionUpdateTimeUtc = device.LastConnectionUpdateTime?.UtcDateTime,
                            LastUpdateTimeUtc = device.LastUpdate?.UtcDateTime,
                        });
                    }

                    // An empty query result still yields a payload with an empty printer list, not
                    // a message.
                    yield return new PrinterRegistryRefreshResponseMessagePayload
                    {
                        Printers = printers
                    };
                }
            }
        }

        internal static string? GetAddress(PropertySemanticMap map, StateLite state)
        {
            var address = map.GetFqdn(state);

            if (!string.IsNullOrEmpty(address))
            {
                return address;
            }

            address = map.GetIPv4(state);

            if (!string.IsNullOrEmpty(address))
            {
                return address;
            }

            address = map.GetIPv6(state);

            if (!string.IsNullOrEmpty(address))
            {
                return address;
            }

            return null;
        }
    }
}
