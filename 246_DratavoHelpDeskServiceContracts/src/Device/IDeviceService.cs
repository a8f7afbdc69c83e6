namespace Dratavo.HelpDesk.Service.Contracts.Device
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Dratavo.HelpDesk.Framework.Client.Connection;

    /// <summary>
    /// The device service: the devices of the management server.
    /// </summary>
    public interface IDeviceService : IBasicConnection
    {
        Task<DeviceModel> GetDevice(string deviceId);

        /// <summary>
        /// The devices of the ids; a failed request throws RestRequestException.
        /// </summary>
        Task<IEnumerable<DeviceModel>> GetDevicesInfo(IEnumerable<string> deviceIds);
    }
}
