namespace Dratavo.HelpDesk.Framework.Client.Connection
{
    using System;
    using System.Threading.Tasks;
    using Dratavo.HelpDesk.Framework.Client.Models;
    using Dratavo.HelpDesk.Framework.Security.Clients;

    /// <summary>
    /// A client of another service over its REST API connection.
    /// </summary>
    public interface IBasicConnection : IDisposable
    {
        IRestApiConnection Connection { get; }

        /// <summary>
        /// Whether the service is one of the HelpDesk's own services.
        /// </summary>
        bool IsLocalService { get; }

        Task<HealthCheckResult> HealthCheck(params string[] parameters);

        /// <summary>
        /// Replaces one user by another in what the service holds (privacy: anonymizing a user).
        /// </summary>
        Task<ResultModel> ReplaceUser(int fromUserId, int toUserId);

        /// <summary>
        /// Removes what the service holds of a ticket.
        /// </summary>
        Task<ResultModel> PurgeTicket(string ticketId);
    }
}
