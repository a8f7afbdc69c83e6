namespace Dratavo.HelpDesk.Framework.Client.Models
{
    using System.Collections.Generic;
    using System.Linq;

    public enum HealthStatus
    {
        Down = 0,
        Up = 1,
        Healthy = Up
    }

    /// <summary>
    /// The health of a service or of one of its parts, with the results it is made of.
    /// </summary>
    public class HealthCheckResult
    {
        public string Name { get; set; }

        public string Type { get; set; }

        public HealthStatus Status { get; set; }

        public string Message { get; set; }

        public IEnumerable<HealthCheckResult> Results { get; set; }

        /// <summary>
        /// Up when every result is up (or there is none), else Down.
        /// </summary>
        public static HealthStatus GetAggregatedStatus(IEnumerable<HealthCheckResult> results)
        {
            return (results ?? Enumerable.Empty<HealthCheckResult>()).All(result => result.Status == HealthStatus.Up) ? HealthStatus.Up : HealthStatus.Down;
        }
    }
}
