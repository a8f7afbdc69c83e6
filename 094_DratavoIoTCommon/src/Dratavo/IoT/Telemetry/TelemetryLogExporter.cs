using Dratavo.IoT.Common.Logging;
using System.Text;
using OpenTelemetry;
using OpenTelemetry.Metrics;

namespace Dratavo.IoT.Telemetry;

public class TelemetryLogExporter : BaseExporter<Metric>
{
    protected static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper<TelemetryLogExporter>();

    private string GetTagsOneLine(MetricPoint metricPoint)
    {
        // An empty string keeps untagged points free of a trailing " []".
        if (metricPoint.Tags.Count == 0)
        {
            return string.Empty;
        }

        StringBuilder sb = new StringBuilder(" [");
        bool isFirst = true;
        foreach (var tag in metricPoint.Tags)
        {
            if (!isFirst)
            {
                sb.Append(", ");
            }
            // Values are written with their default ToString, so null shows as empty.
            sb.Append($"{tag.Key}={tag.Value}");
            isFirst = false;
        }
        sb.Append("]");
        return sb.ToString();
    }
}
