namespace Dratavo.HelpDesk.Service.Contracts.Search
{
    /// <summary>
    /// Settings of the search service.
    /// </summary>
    public class SearchConfig
    {
        /// <summary>
        /// The most tickets asked of the ticket service in one request.
        /// </summary>
        public int TicketSearchMax { get; set; }
    }
}
