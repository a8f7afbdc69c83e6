using System.Collections.Generic;
using System.Threading.Tasks;

using Dratavo.HelpDesk.Service.Contracts.Device;
using Dratavo.HelpDesk.Service.Contracts.Snapshot;

namespace Dratavo.HelpDesk.Service.Snapshot.RestApi.Providers
{
    /// <summary>
    /// Represents the provider that works with device snapshot acquisition.
    /// </summary>
    public interface ISnapshotAcquisitionProvider
    {
        /// <summary>
        /// Request device snapshot from MobiControl server.
        /// </summary>
        /// <param name="deviceModel">The device model.</param>
        /// <param name="mcTokens">The MobiControl tokens.</param>
        /// <returns>An instance of <see cref="SnapshotModel"/> for requested device.</returns>
        Task<SnapshotModel> GetDeviceSnapshotFromMobiControlAsync(DeviceModel deviceModel, Dictionary<string, string> mcTokens);
    }
}
