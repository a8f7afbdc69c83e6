using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading.Tasks;
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Security.Models;
using Dratavo.HelpDesk.Service.Contracts.Device;

namespace Dratavo.HelpDesk.Service.Client
{
    /// <summary>
    /// Client of the device service.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class DeviceServiceClient : BasicConnection, IDeviceService
    {
        public DeviceServiceClient(IRestApiConfig config)
        {
            InitConnectionWithDefaults(config, new RestApiConfigModel
            {
                Name = "Device",
                BaseUri = "https://localhost/sotixsight/device/",
                PortNumber = 443,
                ApiEndPoints = new List<IEndPointConfig>
                {
                    new EndPointConfigElement { Name = "Devices", Path = "devices" },
                    new EndPointConfigElement { Name = "Device", Path = "devices/{0}" }
                }
            });
        }

        public async Task<DeviceModel> GetDevice(string deviceId)
        {
            // The id is escaped so characters like "/" or "?" stay within one path segment. For
            // example, "a/b" becomes "a%2Fb".
            using (var response = await Connection.HttpGetAsync("Device", null, System.Uri.EscapeDataString(deviceId)))
            {
                EnsureSuccessStatusCode(response);
                return await response.Content.ReadAsAsync<DeviceModel>();
            }
        }

        public async Task<IEnumerable<DeviceModel>> GetDevicesInfo(IEnumerable<string> deviceIds)
        {
            var parms = new Dictionary<string, object>();
            // The ids go as one comma-separated "deviceIds" value. A null list adds no parameter,
            // so the request carries no id filter.
            QueryParameters.AddCsv(parms, "deviceIds", deviceIds);
            using (var response = await Connection.HttpGetAsync("Devices", parms))
            {
                EnsureSuccessStatusCode(response);
                return await response.Content.ReadAsAsync<IEnumerable<DeviceModel>>();
            }
        }
    }
}
