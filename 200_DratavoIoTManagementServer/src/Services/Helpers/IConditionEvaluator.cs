using Dratavo.IoT.ManagementServer.Database.Entities.Devices;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ProtocolDefinitions.Models.State;
using Dratavo.IoT.SemanticEngine.Models.Data;

namespace Dratavo.IoT.ManagementServer.Services.Helpers;

/// <summary>
/// Evaluate checks one device. EvaluateBatch is the bulk form, and its results are matched to
/// devices by position.
/// </summary>
public interface IConditionEvaluator
{
    /// <summary>
    /// Evaluates the condition for one device against the state supplied by the caller, not a state
    /// looked up from deviceStates.
    /// </summary>
    bool Evaluate(StateLite state, IDevice device, ICondition condition);

    /// <summary>
    /// Evaluates a condition against multiple devices in a single batch operation.
    /// Processes all device options in one call to minimize overhead.
    /// </summary>
    /// <param name="condition">The condition to evaluate.</param>
    /// <param name="devices">The devices to evaluate against.</param>
    /// <param name="deviceStates">Dictionary mapping device IDs to their state.</param>
    /// <returns>List of booleans indicating whether each device matches the condition, in the same order as the input devices.</returns>
    IReadOnlyList<bool> EvaluateBatch(ICondition condition, IEnumerable<IDevice> devices, Dictionary<int, StateLite> deviceStates);
}
