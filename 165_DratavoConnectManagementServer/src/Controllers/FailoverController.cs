/*
 * Exposes read-only HTTP GET endpoints under api/failover/systemConfig that return the management
 * server's system configuration, encryption keys, database settings and certificates. Each action
 * is tagged with ConnectAuthorize for Administration with Read, and hands straight off to the
 * injected ISystemConfigurationService without transforming the result. The system configuration
 * and certificate calls pass the controller's DatabaseContext to the service. The encryption key
 * and database calls take no context and run synchronously.
 */
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using Serilog;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.Filters;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Controllers
{
    /// <summary>
    /// Failover controller
    /// </summary>
    public class FailoverController : BaseApiController
    {
        /// <summary>
        /// Serilog logger whose source context is the declaring type, so entries from this
        /// controller can be filtered by class name.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

        /// <summary>
        /// Initializes a new instance of the <see cref="FailoverController"/> class.
        /// </summary>
        public FailoverController(ISystemConfigurationService systemConfigService)
        {
            // The service instance comes from the constructor, so the dependency injection
            // registration decides its lifetime; all four endpoints go through it.
            SystemConfigService = systemConfigService;
        }

        private ISystemConfigurationService SystemConfigService { get; }

        /// <summary>
        /// Gets the MS system configuration, appSettings.
        /// </summary>
        [ConnectAuthorize(PermissionTypes.Administration, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ConfigSystemView), Description = "On success, system configuration")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/failover/systemConfig")]
        [HttpGet]
        public Task<ConfigSystemView> GetSystemConfiguration()
        {
            // The service task is returned without awaiting it here. ASP.NET Core awaits it and
            // serializes the ConfigSystemView, and the same DatabaseContext the controller exposes
            // is used for the read.
            return SystemConfigService.GetSystemConfigurationAsync(DatabaseContext);
        }

        /// <summary>
        /// Gets the MS encryption config keys.
        /// </summary>
        [ConnectAuthorize(PermissionTypes.Administration, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ConfigEncryptionKeyView), Description = "On success, ecryption keys")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/failover/systemConfig/encryptionKeys")]
        [HttpGet]
        public IEnumerable<ConfigEncryptionKeyView> GetEncriptionKeys()
        {
            // Synchronous call with no database context, so the keys come back as a plain sequence
            // that MVC serializes as a JSON array.
            return SystemConfigService.GetEncryptionKeys();
        }

        /// <summary>
        /// Gets the MS databases configuration.
        /// </summary>
        [ConnectAuthorize(PermissionTypes.Administration, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ConfigDatabaseView), Description = "On success, databases configuration")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/failover/systemConfig/databases")]
        [HttpGet]
        public IEnumerable<ConfigDatabaseView> GetDatabaseConfiguration()
        {
            // Like the encryption keys, the database settings are fetched without a database
            // context and returned as an enumerable.
            return SystemConfigService.GetDatabaseConfiguration();
        }

        /// <summary>
        /// Gets the MS certificates configuration.
        /// </summary>
        [ConnectAuthorize(PermissionTypes.Administration, FunctionPermissions.Read)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(ConfigCertificateView), Description = "On success, certificates")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/failover/systemConfig/certificates")]
        [HttpGet]
        public Task<IEnumerable<ConfigCertificateView>> GetCertificates()
        {
            // Certificates are read asynchronously with the DatabaseContext, and the task is
            // passed through unawaited just as in GetSystemConfiguration.
            return SystemConfigService.GetCertificatesAsync(DatabaseContext);
        }
    }
}
