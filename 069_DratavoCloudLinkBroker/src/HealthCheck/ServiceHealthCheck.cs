/*
 * A health check that always reports Healthy with the description "Healthy" and ignores its
 * context and cancellation token, so a response shows only that the process answered.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Diagnostics.HealthChecks;

namespace Dratavo.CloudLink.Broker.HealthCheck
{
    public sealed class ServiceHealthCheck : IHealthCheck
    {
        public Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = default)
        {
            return Task.FromResult(HealthCheckResult.Healthy("Healthy"));
        }
    }
}
