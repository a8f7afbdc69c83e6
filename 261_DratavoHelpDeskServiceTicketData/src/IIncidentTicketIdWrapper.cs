namespace Dratavo.HelpDesk.Service.Ticket.Database.Interface
{
    /// <summary>
    /// Interface for the incident ticket id data provider
    /// </summary>
    public interface IIncidentTicketIdWrapper
    {
        /// <summary>
        /// Fetches the next count for the prefix
        /// </summary>
        /// <param name="prefix">The prefix for the incident ticket</param>
        /// <returns>Returns the next count</returns>
        string GetNextCountForPrefix(string prefix);
    }
}
