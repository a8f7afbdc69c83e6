/*
 * Records what the group-mapping evaluation decided for one device and how much work it did, and
 * turns that into one log-style line. The constructor starts a stopwatch and callers set the
 * public fields. StopTimer freezes the elapsed time, and ToString reports the decision, the
 * counters and the elapsed ticks.
 */
using System.Diagnostics;
using System.Text;
using Dratavo.Connect.ManagementServer.Services.Macros;

namespace Dratavo.Connect.ManagementServer.Services.GroupMappings;

/// <summary>
///     Outcome of evaluating the group mappings for a single device.
/// </summary>
internal class GroupMappingResult
{
    public int DeviceId;
    public int? MoveDeviceToGroupId;
    public IMacroProbe? AutoNameMacro;
    public int MappingsTested;
    public int NumSkippedDueToNoIp;
    public int NumSkippedDueToNoFQDN;
    public int NumSkippedDueToNoProperty;
    /// <summary>
    /// Started in the constructor, so it measures from creation until StopTimer. If StopTimer is
    /// never called, ToString reads the still-running value.
    /// </summary>
    private readonly Stopwatch _stopwatch;

    public GroupMappingResult(int forDeviceId)
    {
        DeviceId = forDeviceId;
        _stopwatch = Stopwatch.StartNew();
    }

    public void StopTimer()
    {
        _stopwatch.Stop();
    }

    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.Append($"Mapping Result - DeviceId:{DeviceId} ");

        // A null group id means no move. The rename template is printed only together with a move,
        // so a macro set without a group id does not appear.
        if (MoveDeviceToGroupId.HasValue)
        {
            builder.Append($"Move to group:{MoveDeviceToGroupId} ");
            if (AutoNameMacro != null)
            {
                builder.Append($"Rename by template: {AutoNameMacro.StringWithMacros} ");
            }
        }
        else
        {
            builder.Append("No Action. ");
        }

        builder.Append($"Mappings Tested:{MappingsTested} ");

        if (NumSkippedDueToNoIp > 0)
        {
            builder.Append($"#Skipped due to No IP:{NumSkippedDueToNoIp} ");
        }

        if (NumSkippedDueToNoFQDN > 0)
        {
            builder.Append($"#Skipped due to No FQDN:{NumSkippedDueToNoFQDN} ");
        }

        if (NumSkippedDueToNoProperty > 0)
        {
            builder.Append($"#Skipped due to No Property:{NumSkippedDueToNoProperty} ");
        }

        // These are Stopwatch ticks, whose length depends on Stopwatch.Frequency, not
        // 100-nanosecond TimeSpan ticks.
        builder.Append($"took {_stopwatch.ElapsedTicks} ticks");
        return builder.ToString();
    }
}
