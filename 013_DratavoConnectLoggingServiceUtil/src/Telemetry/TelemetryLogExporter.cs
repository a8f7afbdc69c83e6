/*
 * Turns each exported batch of OpenTelemetry metrics into log lines, one per metric point, at the
 * level last given to MetricsStaticService.Configure.
 */
using Dratavo.Connect.Common.Logging;
using System.Text;
using OpenTelemetry;
using OpenTelemetry.Metrics;

namespace Dratavo.Connect.Telemetry;

public class TelemetryLogExporter : BaseExporter<Metric>
{
    protected static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper<TelemetryLogExporter>();

    /// <summary>
    /// Writes one log line per metric point, "name [tags]: value", at the telemetry log level.
    /// </summary>
    public override ExportResult Export(in Batch<Metric> batch)
    {
        foreach (var metric in batch)
        {
            foreach (ref readonly var metricPoint in metric.GetMetricPoints())
            {
                // Sums and gauges print one number; any other type, such as a histogram, prints
                // its count and sum instead.
                string value = metric.MetricType switch
                {
                    MetricType.LongSum or MetricType.LongSumNonMonotonic => metricPoint.GetSumLong().ToString(),
                    MetricType.DoubleSum or MetricType.DoubleSumNonMonotonic => metricPoint.GetSumDouble().ToString(),
                    MetricType.LongGauge => metricPoint.GetGaugeLastValueLong().ToString(),
                    MetricType.DoubleGauge => metricPoint.GetGaugeLastValueDouble().ToString(),
                    _ => $"count {metricPoint.GetHistogramCount()}, sum {metricPoint.GetHistogramSum()}",
                };
                string line = $"{metric.Name}{GetTagsOneLine(metricPoint)}: {value}";
                // The level is read for every line, so a later Configure call changes the level
                // mid-stream; any value other than the four listed logs as Fatal.
                switch (MetricsStaticService.LogLevel)
                {
                    case TelemetryLogLevel.Debug: Log.Debug(line); break;
                    case TelemetryLogLevel.Info: Log.Info(line); break;
                    case TelemetryLogLevel.Warn: Log.Warn(line); break;
                    case TelemetryLogLevel.Error: Log.Error(line); break;
                    default: Log.Fatal(line); break;
                }
            }
        }

        // Success is returned even for an empty batch, since logging failures are not detected
        // here.
        return ExportResult.Success;
    }

    private string GetTagsOneLine(MetricPoint metricPoint)
    {
        // An empty string keeps untagged points free of a trailing " []".
        if (metricPoint.Tags.Count == 0)
        {
            return string.Empty;
        }

        // For tags host=a and port=5 the result is " [host=a, port=5]", appended right after the
        // metric name.
        StringBuilder sb = new StringBuilder(" [");
        bool isFirst = true;
        foreach (var tag in metricPoint.Tags)
        {
            // The flag puts the separator only between tags, never before the first.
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
