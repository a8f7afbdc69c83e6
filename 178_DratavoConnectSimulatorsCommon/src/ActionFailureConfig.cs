namespace Dratavo.Connect.Simulators.Common;

/// <summary>
/// Configuration for simulating failure when performing meta transaction actions.
/// </summary>
public class ActionFailureConfig
{
    /// <summary>
    /// True if timeout simulation is active.
    /// </summary>
    public bool ActionTimeOutSimulationEnabled { get; set; }

    /// <summary>
    /// True if failure simulation is active.
    /// </summary>
    public bool ActionFailureSimulationEnabled { get; set; }

    /// <summary>
    /// True if meta transaction action failure alert enables simulation.
    /// </summary>
    public bool ShouldMetaTransactionSendAlert { get; set; }

    /// <summary>
    /// List of meta transaction actions that need to be configured for failure testing. Can be a meta transaction action name or ID.
    /// </summary>
    public HashSet<string> ListOfActionsToFail = [];
}
