namespace Dratavo.HelpDesk.Service.Contracts.TicketStatistics
{
    using Dratavo.HelpDesk.Framework.Client.Connection;

    /// <summary>
    /// The ticket statistics service of the ticket module.
    /// </summary>
    public interface ITicketStatisticsService : IBasicConnection
    {
    }
}
