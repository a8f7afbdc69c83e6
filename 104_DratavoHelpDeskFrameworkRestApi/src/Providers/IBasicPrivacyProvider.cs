namespace Dratavo.HelpDesk.Framework.RestApi.Providers
{
    using System.Threading.Tasks;
    using Dratavo.HelpDesk.Framework.Client.Models;

    /// <summary>
    /// What a service does for the privacy service: hand one user's records to another, and purge a ticket.
    /// </summary>
    public interface IBasicPrivacyProvider
    {
        Task<ResultModel> ReplaceUser(int fromUserId, int toUserId);

        Task<ResultModel> PurgeTicket(string ticketId);
    }
}
