/*
 * Calls the calendar time-zone REST endpoints over a single connection. The constructor sets that
 * connection up from the supplied config plus built-in defaults. Each method sends one request by
 * endpoint name, checks the response status, then deserializes the body as the contract type. The
 * methods share the connection and need no particular call order.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading.Tasks;
using log4net;
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.Security.Models;
using Dratavo.HelpDesk.Service.Contracts.Calendar;

namespace Dratavo.HelpDesk.Service.Client
{
    [ExcludeFromCodeCoverage]
    public class TimeZoneServiceClient : BasicConnection, ITimeZoneService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(TimeZoneServiceClient));

        public TimeZoneServiceClient(IRestApiConfig config)
        {
            Log.Debug(config);
            // Each endpoint name maps to a path relative to the base URI. The methods below refer
            // to endpoints by these names, so any rename here must be matched there.
            var endPoints = new List<IEndPointConfig>
                {
                    new EndPointConfigElement
                    {
                        Name = "TimeZonesResourceCollection",
                        Path = "timeZones"
                    },
                    new EndPointConfigElement
                    {
                        Name = "TimeZoneConfig",
                        Path = "config/timeZone"
                    }
                };
            var endPointConfig = new RestApiConfigModel
            {
                Name = "CalendarTimeZone",
                BaseUri = "https://localhost/sotixsight/calendar/",
                CertificatePath = string.Empty,
                CertificateSerialNumber = string.Empty,
                ApiEndPoints = endPoints,
                IsUntrustedCertificate = false,
                PortNumber = 443
            };
            // The supplied config and these defaults go to the base connection setup before any
            // request can be sent.
            InitConnectionWithDefaults(config, endPointConfig);
        }

        public async Task<IEnumerable<TimeZoneModel>> GetTimeZonesAsync()
        {
            Log.TraceBegin();
            var webResponse = await Connection.HttpGetAsync("TimeZonesResourceCollection", null, null);
            // The status is checked before the body is read, so an error response is not
            // deserialized as time zones.
            EnsureSuccessStatusCode(webResponse);
            var response = await webResponse.Content.ReadAsAsync<IEnumerable<TimeZoneModel>>();
            Log.TraceEnd();
            return response;
        }

        public async Task<TimeZoneConfig> GetTimeZoneConfigAsync()
        {
            Log.TraceBegin();
            var webResponse = await Connection.HttpGetAsync("TimeZoneConfig");
            EnsureSuccessStatusCode(webResponse);
            var response = await webResponse.Content.ReadAsAsync<TimeZoneConfig>();
            Log.TraceEnd();
            return response;
        }

        public async Task<TimeZoneConfig> UpdateTimeZoneConfigAsync(TimeZoneConfig timeZoneConfig)
        {
            Log.TraceBegin();
            // Sends the config as JSON with PUT and returns the config read from the response
            // body, not the object passed in.
            var webResponse = await Connection.HttpPutJsonAsync("TimeZoneConfig", timeZoneConfig);
            EnsureSuccessStatusCode(webResponse);
            var response = await webResponse.Content.ReadAsAsync<TimeZoneConfig>();
            Log.TraceEnd();
            return response;
        }
    }
}
