namespace Dratavo.HelpDesk.Service.Contracts.Ticket
{
    using Dratavo.HelpDesk.Framework.Client.Connection;

    /// <summary>
    /// The tag service of the ticket module.
    /// </summary>
    public interface ITicketTagsService : IBasicConnection
    {
    }
}
