using Dratavo.IoT.ManagementServer.Rules.Engine2.Outputs;
using Dratavo.IoT.ProtocolDefinitions.Models.State;
using Dratavo.IoT.TransactionEngine.Communication;
namespace Dratavo.IoT.ManagementServer.Services.Rules;

/// <summary>
/// Feeds device state changes and newly discovered devices into the rule engine. Run must start the
/// service before updates are handled, and it is disposable, so the owner must dispose it on
/// shutdown. Each discovered device is passed as a pair of device id and device type id.
/// </summary>
public interface IRuleEngineStateManagementService : IDisposable
{
    /// <summary>
    /// Starts RuleEngine state management service.
    /// </summary>
    void Run();

    /// <summary>
    /// Called when a State was updated for a known device in the cache.
    /// </summary>
    /// <param name="deviceId">The Database Id of the device which state was updated.</param>
    /// <param name="deviceName">Device name</param>
    /// <param name="actionResponse">The ActionResponse returned by Transaction Engine.</param>
    /// <param name="updatedStateLite">The State which contains list of properties and they updates.</param>
    Task IncomingStateUpdateAsync(int deviceId, string deviceName, ActionResponse actionResponse, StateLite updatedStateLite);

    /// <summary>
    /// Called when a new device has been found by discovery.
    /// </summary>
    Task NewDevicesFoundAsync(IEnumerable<(int deviceId, int deviceTypeId)> devices, RuleEvalTrigger ruleEvalTrigger);
}
