namespace Dratavo.HelpDesk.Service.Contracts.Search
{
    using Dratavo.HelpDesk.Framework.Client.Connection;

    /// <summary>
    /// The search service: tickets searched across the ticket, reporter and user services.
    /// </summary>
    public interface ISearchService : IBasicConnection
    {
    }
}
