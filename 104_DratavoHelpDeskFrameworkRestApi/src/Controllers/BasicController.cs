namespace Dratavo.HelpDesk.Framework.RestApi.Controllers
{
    using System.Threading.Tasks;
    using System.Web.Http;
    using System.Web.Http.Description;
    using Dratavo.HelpDesk.Framework.Client.Connection;
    using Dratavo.HelpDesk.Framework.Client.Models;
    using Dratavo.HelpDesk.Framework.Security.Clients;

    /// <summary>
    /// Base of the HelpDesk Web API controllers. A controller that implements its service
    /// interface is the service itself, so it answers the client-connection members locally.
    /// </summary>
    public abstract class BasicController : ApiController
    {
        [ApiExplorerSettings(IgnoreApi = true)]
        public IRestApiConnection Connection
        {
            get { return null; }
        }

        [ApiExplorerSettings(IgnoreApi = true)]
        public bool IsLocalService
        {
            get { return true; }
        }

        [NonAction]
        public virtual Task<HealthCheckResult> HealthCheck(params string[] parameters)
        {
            return Task.FromResult(new HealthCheckResult { Name = GetType().Name, Type = "Controller", Status = HealthStatus.Up });
        }

        /// <summary>
        /// Replaces a user in what this service holds; a service that holds no users has nothing to replace.
        /// </summary>
        [NonAction]
        public virtual Task<ResultModel> ReplaceUser(int fromUserId, int toUserId)
        {
            return Task.FromResult(new ResultModel { Success = true });
        }

        /// <summary>
        /// Removes what this service holds of a ticket; a service that holds nothing of tickets has nothing to purge.
        /// Not marked NonAction: an override is served at its own route (the attribute would be inherited by it), and
        /// without a route attribute the method is not served.
        /// </summary>
        public virtual Task<ResultModel> PurgeTicket(string ticketId)
        {
            return Task.FromResult(new ResultModel { Success = true });
        }
    }
}
