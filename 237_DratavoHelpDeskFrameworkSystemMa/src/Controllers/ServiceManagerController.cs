using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using log4net;
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Client.Models;
using Dratavo.HelpDesk.Framework.Client.Services;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.RestApi.Controllers;
using Dratavo.HelpDesk.Framework.RestApi.Security;
using Dratavo.HelpDesk.Framework.SelfHost;
using Dratavo.HelpDesk.Framework.SystemManagement.RestApi.Models;
using Dratavo.HelpDesk.Framework.System.RestApi.Properties;

namespace Dratavo.HelpDesk.Framework.SystemManagement.RestApi.Controllers
{
    /// <summary>
    /// Controller which manages service status over the rest api
    /// </summary>
    [RoutePrefix("services")]
    [Authorize]
    [ClaimAuthorize("SystemAdmin", "true")]
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "IDisposable is implemented correctly, this error is (incorrectly) triggered by inheritence")]
    public class ServiceManagerController : BasicController, IServiceManagerService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ServiceManagerController));

        private IHost Host { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceManagerController" /> class.
        /// </summary>
        /// <param name="host">Self host that manages services.</param>
        public ServiceManagerController(IHost host)
        {
            Host = host;
        }

        /// <summary>
        /// Retrieves all registered services.
        /// </summary>
        /// <returns>Collection of <see cref="ServiceModel" /></returns>
        [HttpGet]
        [Route("")]
        public Task<IEnumerable<ServiceModel>> GetServices()
        {
            // The toggle is checked before anything else so that, when disabled, every endpoint
            // answers NotFound as if the routes did not exist.
            ValidateFeatureToggle();
            Log.TraceBegin();
            // Select is lazy, so services are mapped to models only when the result is serialized.
            var services = Host.Services.Values.Select(service => service.ToModel());
            Log.TraceEnd();
            return Task.FromResult(services);
        }

        /// <summary>
        /// Retrieves the specified service.
        /// </summary>
        /// <param name="id">Id of the service name param</param>
        /// <returns><see cref="ServiceModel" /> if service is successfully found.</returns>
        /// <exception cref="NotFoundException">Thrown when specified service cannot be found.</exception>
        [HttpGet]
        [Route("{id}")]
        public Task<ServiceModel> GetService(string id)
        {
            ValidateFeatureToggle();
            Log.TraceBegin();
            var service = GetHostedService(id).ToModel();
            Log.TraceEnd();
            return Task.FromResult(service);
        }

        /// <summary>
        /// Starts the specified service.
        /// </summary>
        /// <param name="id">Id of the service name param</param>
        /// <exception cref="NotFoundException">Thrown when the specified service cannot be found.</exception>
        /// <exception cref="InvalidInputException">Returned when service management is not enabled on the specified service.</exception>
        [HttpPost]
        [Route("{id}/start")]
        public Task StartService(string id)
        {
            ValidateFeatureToggle();
            Log.TraceBegin();
            var service = GetHostedService(id);
            // Services that opt out of management are refused with a formatted error that names
            // the id, and no change is made.
            if (service.SupportsServiceManagement == false)
            {
                throw new InvalidInputException(string.Format(CultureInfo.CurrentCulture,
                    Resources.Error_ServiceManagementNotSupported,
                    id));
            }

            // Any status other than Started, not only Stopped, causes a start attempt. Repeating
            // the request on a started service is a no-op that is only logged.
            if (service.Status != ServiceStatus.Started)
            {
                // PostStartup must run after StartService has completed against the host
                // container.
                service.StartService(Host.Container);
                service.PostStartup();
            }
            else
            {
                Log.DebugFormat("Service {0} is already started", id);
            }
            Log.TraceEnd();
            // FromResult(0) supplies an already-completed Task because the method has no result
            // value.
            return Task.FromResult(0);
        }

        /// <summary>
        /// Stops the specified service.
        /// </summary>
        /// <param name="id">Id of the service name param</param>
        /// <exception cref="NotFoundException">Thrown when the specified service cannot be found.</exception>
        /// <exception cref="InvalidInputException">Returned when service management is not enabled on the specified service.</exception>
        [HttpPost]
        [Route("{id}/stop")]
        public Task StopService(string id)
        {
            ValidateFeatureToggle();
            Log.TraceBegin();
            var service = GetHostedService(id);
            if (service.SupportsServiceManagement == false)
            {
                throw new InvalidInputException(string.Format(CultureInfo.CurrentCulture,
                    Resources.Error_ServiceManagementNotSupported,
                    id));
            }

            // Any status other than Stopped causes a stop attempt, and an already stopped service
            // is only logged.
            if (service.Status != ServiceStatus.Stopped)
            {
                service.StopService();
            }
            else
            {
                Log.DebugFormat("Service {0} is already stopped", id);
            }
            Log.TraceEnd();
            return Task.FromResult(0);
        }

        private static void ValidateFeatureToggle()
        {
            if (FeatureToggles.IsEnabled("ServiceManagement") == false)
            {
                throw new NotFoundException();
            }
        }

        private IServiceHost GetHostedService(string id)
        {
            IServiceHost service;
            // TryGetValue leaves service null on a miss, so the null check covers both a missing
            // key and a stored null value.
            Host.Services.TryGetValue(id, out service);
            if (service == null)
            {
                throw new NotFoundException();
            }
            return service;
        }
    }
}
