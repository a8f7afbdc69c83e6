/*
 * Exposes the system clock's UTC time through IDateTimeProvider, read afresh on every UtcNow
 * access.
 */
namespace Dratavo.IoT.ManagementServer.Services.ClusterOrchestration;

public class DateTimeProvider : IDateTimeProvider
{
    public DateTimeOffset UtcNow => DateTimeOffset.UtcNow;
}
