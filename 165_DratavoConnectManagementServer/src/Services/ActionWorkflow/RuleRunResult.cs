using System.Collections.Generic;

namespace Dratavo.Connect.ManagementServer.Services.ActionWorkflow;

/// <summary>
/// Represents rule run result.
/// </summary>
public readonly record struct RuleRunResult(int MaxTotalPerDevice, int MinSuccessfulPerDevice)
{
    /// <summary>
    /// Combines multiple <see cref="RuleRunResult"/> into one.
    /// </summary>
    /// <param name="list"> A list of rule run results. </param>
    /// <returns> An instance of <see cref="RuleRunResult"/> aggregated from list of inputs. </returns>
    public static RuleRunResult Aggregate(IReadOnlyList<RuleRunResult> list)
    {
        // Starts from (0, 0); an empty list yields (0, 0), which reads as no device having run any
        // action.
        var result = new RuleRunResult();
        foreach (var item in list)
        {
            result = result.Add(item.MaxTotalPerDevice, item.MinSuccessfulPerDevice);
        }

        return result;
    }

    /// <summary>
    /// Aggregates multiple actions execution result into one per device result.
    /// </summary>
    /// <param name="list"> The list of action execution results. </param>
    /// <returns><see cref="RuleRunResult"/> that represents run on single device. It aggregates multiple actions result into one. </returns>
    internal static RuleRunResult Aggregate(IReadOnlyList<DeviceWorkflowResult> list)
    {
        var result = new RuleRunResult();
        foreach (var item in list)
        {
            result = result.Add(item);
        }

        return result;
    }

    internal RuleRunResult Add(DeviceWorkflowResult deviceWorkflowResult)
        => Add(deviceWorkflowResult.Total, deviceWorkflowResult.Successful);

    /// <summary>
    /// Entries with no actions are skipped so they neither raise the max nor pull the minimum to
    /// zero. Example: (0,0) then (3,2) gives (3,2); adding (5,1) gives (5,1).
    /// </summary>
    private RuleRunResult Add(int nextTotal, int nextSuccessful)
    {
        if (nextTotal < 1)
        {
            return this;
        }

        var max = nextTotal > MaxTotalPerDevice ? nextTotal : MaxTotalPerDevice;

        // While MaxTotalPerDevice is 0 nothing has been recorded yet, so the first real entry's
        // successful count is taken as the minimum instead of comparing against the default 0.
        var min = nextSuccessful < MinSuccessfulPerDevice || MaxTotalPerDevice == 0
            ? nextSuccessful
            : MinSuccessfulPerDevice;

        return new RuleRunResult(max, min);
    }
}
