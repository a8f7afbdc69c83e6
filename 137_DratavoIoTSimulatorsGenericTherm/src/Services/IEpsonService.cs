/*
 * Contract for a device service whose queries return System.Text.Json JsonNode trees rather than
 * typed models. SetDeviceStateAsync is synchronous, because C# async methods cannot have out
 * parameters. It reports success as a bool and hands back an operation token through out.
 */
using Dratavo.IoT.Simulators.GenericThermal.Models.Epson;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.IoT.Simulators.GenericThermal.Services;

public interface IEpsonService
{
    public void InitPic(string PicSerialNumber);

    public JsonNode DiscoverDevices(string id);

    public JsonNode GetDevice(string id);

    public JsonNode GetPic(string id);

    public Task StartRegistrationTaskAsync(string url, string tenantId);

    public bool SetDeviceStateAsync(string id, JsonNode payload, out string operationToken);

    public Task<JsonNode> SubscribeAsync(EpsonSubscribeBody body, CancellationToken cancellationToken);
}
