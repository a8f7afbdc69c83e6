/*
 * Declares an Epson-style contract that exchanges JsonNode payloads: device and PIC lookups by id,
 * a registration task started from a URL and tenant, device-state changes and subscriptions.
 */
using System.Text.Json.Nodes;
using Dratavo.Connect.Simulators.GenericThermal.Models.Epson;

namespace Dratavo.Connect.Simulators.GenericThermal.Services;

public interface IEpsonService
{
    void InitPic(string PicSerialNumber);

    JsonNode DiscoverDevices(string id);

    JsonNode GetDevice(string id);

    JsonNode GetPic(string id);

    Task StartRegistrationTaskAsync(string url, string tenantId);

    /// <summary>
    /// Synchronous despite its name. The bool result and the operation token come back through the
    /// return value and out parameter before the call ends.
    /// </summary>
    bool SetDeviceStateAsync(string id, JsonNode payload, out string operationToken);

    Task<JsonNode> SubscribeAsync(EpsonSubscribeBody body, CancellationToken cancellationToken);
}
