namespace Dratavo.HelpDesk.Service.Contracts.Ticket
{
    using Dratavo.HelpDesk.Framework.Client.Connection;

    /// <summary>
    /// The ticket service.
    /// </summary>
    public interface ITicketService : IBasicConnection
    {
    }
}
