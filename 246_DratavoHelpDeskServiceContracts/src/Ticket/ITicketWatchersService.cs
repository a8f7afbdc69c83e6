namespace Dratavo.HelpDesk.Service.Contracts.Ticket
{
    using Dratavo.HelpDesk.Framework.Client.Connection;

    /// <summary>
    /// The ticket watcher service of the ticket module.
    /// </summary>
    public interface ITicketWatchersService : IBasicConnection
    {
    }
}
