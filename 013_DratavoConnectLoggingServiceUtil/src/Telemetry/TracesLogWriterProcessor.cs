/*
 * An OpenTelemetry processor that writes each finished Activity to the injected Serilog logger at
 * Fatal level, as one JSON-shaped entry with source name, display name, start time, duration and
 * tags.
 */
using OpenTelemetry;
using Serilog;
using System.Diagnostics;
using System.Linq;

namespace Dratavo.Connect.Common.Telemetry
{
    internal class TracesLogWriterProcessor : BaseProcessor<Activity>
    {
        private ILogger logger;

        public TracesLogWriterProcessor(ILogger logger)
        {
            this.logger = logger;
        }

        public override void OnEnd(Activity data)
        {
            // Activities whose trace flags equal 13 are not logged.
            if (data.ActivityTraceFlags != (ActivityTraceFlags)13)
            {
                // Doubled braces become literal braces in the template, and @Tags destructures the
                // tag dictionary.
                logger.Fatal("{{\"SourceName\":\"{SourceName}\",\"DisplayName\":\"{DisplayName}\",\"StartTimeUtc\":{StartTimeUtc},\"Duration\":{Duration},\"Tags\":{@Tags}}}",
                    data.Source.Name,
                    data.DisplayName,
                    data.StartTimeUtc,
                    data.Duration,
                    data.TagObjects?.ToDictionary(k => k.Key, v => v.Value));
            }
        }
    }
}
