/*
 * Declares a single source of the current UTC time as a DateTimeOffset.
 */
namespace Dratavo.IoT.ManagementServer.Services.ClusterOrchestration;
public interface IDateTimeProvider
{
    DateTimeOffset UtcNow { get; }
}
