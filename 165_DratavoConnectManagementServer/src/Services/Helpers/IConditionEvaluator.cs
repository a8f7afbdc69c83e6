using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ProtocolDefinitions.Models.State;
using Dratavo.Connect.SemanticEngine.Models.Data;

namespace Dratavo.Connect.ManagementServer.Services.Helpers;

/// <summary>
/// Evaluates a condition against a device and its state.
/// </summary>
public interface IConditionEvaluator
{
    /// <summary>
    /// Evaluate a condition for a single device.
    /// </summary>
    /// <param name="state">Current device state.</param>
    /// <param name="device">Device to evaluate.</param>
    /// <param name="condition">Condition to evaluate.</param>
    /// <returns>True if the condition matches.</returns>
    bool Evaluate(StateLite state, IDevice device, ICondition condition);

    /// <summary>
    /// Evaluate a condition for a batch fo devices.
    /// </summary>
    /// <param name="condition">Condition to evaluate.</param>
    /// <param name="devices">Collection of devices to evaluate.</param>
    /// <param name="deviceStates">Dictionary of device id and device restriction states.</param>
    /// <returns>Collection of booleans for every element of <paramref name="devices"/> and <paramref name="deviceStates"/>.</returns>
    IReadOnlyList<bool> EvaluateBatch(ICondition condition, IEnumerable<IDevice> devices, Dictionary<int, StateLite> deviceStates);
}
