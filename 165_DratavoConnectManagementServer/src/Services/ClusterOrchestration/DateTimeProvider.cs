/*
 * Supplies the current system UTC time for code that reads time through IDateTimeProvider.
 */
namespace Dratavo.Connect.ManagementServer.Services.ClusterOrchestration
{
    public class DateTimeProvider : IDateTimeProvider
    {
        public DateTimeOffset UtcNow => DateTimeOffset.UtcNow;
    }
}
