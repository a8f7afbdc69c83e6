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
        /// Removes what this service holds of a ticket; a service that holds nothing of tickets has nothing to purge.
        /// </summary>
        [NonAction]
        public virtual Task<ResultModel> PurgeTicket(string ticketId)
        {
            return Task.FromResult(new ResultModel { Success = true });
        }
    }
}
