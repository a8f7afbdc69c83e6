/*
 * Serves a health report for the logging service on GET api/health-check. The constructor builds
 * one HealthCheckState from the configured address and component id, with Status set to true. Each
 * request then probes the log database, records memory use and the time, and replaces the
 * certificate list with one entry describing the stored HTTPS certificate. The database probe is
 * recorded as a sub-component entry, so a database failure shows up there while the top-level
 * Status stays true. The report object is locked while it is updated and returned.
 */
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.HealthCheck;
using Dratavo.IoT.LoggingService.Api.Options;
using Dratavo.IoT.LoggingService.Database;
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;

namespace Dratavo.IoT.LoggingService.Api.Controllers
{
    [ApiController]
    public class HealthCheckController : ControllerBase
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly CertificateInMemoryStorage certificateStorage;
        private readonly ILogDatabaseService logDatabaseService;
        /// <summary>
        /// Built once per controller instance and changed in place on every call to
        /// GetHealthCheckState.
        /// </summary>
        private readonly HealthCheckState healthStatus;
        private readonly LoggingServiceOptions loggingServiceOptions;

        public HealthCheckController(
            CertificateInMemoryStorage certificateStorage,
            ILogDatabaseService logDatabaseService,
            IOptions<LoggingServiceOptions> loggingServiceOptions)
        {
            this.certificateStorage = certificateStorage;
            this.logDatabaseService = logDatabaseService;
            this.loggingServiceOptions = loggingServiceOptions.Value;
            healthStatus = new HealthCheckState
            {
                Status = true,
                Address = this.loggingServiceOptions.LoggingServiceFqdn,
                ComponentId = this.loggingServiceOptions.ComponentId,
                ComponentType = ComponentType.LoggingService,
                Name = ComponentType.LoggingService.ToString(),
                SubComponentHealthStates = new List<HealthCheckState>(),
                CertificateList = new List<CertificateData>()
            };
        }

        [HttpGet("api/health-check")]
        public IActionResult GetHealthCheckState()
        {
            // Holds the lock while the sub-state list, timestamps and certificate list are
            // changed, so another call on this instance cannot interleave with the update.
            lock (healthStatus)
            {
                // Appends a new database entry on each call; entries added by earlier calls on the
                // same instance are kept.
                AddSqlHealthStatus();
                healthStatus.MemoryUsageInMb = HealthCheckState.GetMemoryUsageInMb();
                healthStatus.Timestamp = DateTime.UtcNow;

                var cert = certificateStorage.Select(null, null);
                var data = new CertificateData(
                    cert.Thumbprint,
                    ComponentType.CertificateStore,
                    cert.NotAfter,
                    CertificateType.Certificate,
                    Protocol.Https,
                    ComponentType.LoggingService,
                    loggingServiceOptions.Port,
                    false,
                    false);
                // The list is replaced, not appended to, so after each call it holds exactly this
                // one certificate.
                healthStatus.CertificateList = new List<CertificateData> { data };

                return Ok(healthStatus);
            }
        }

        private void AddSqlHealthStatus()
        {
            var subHealthStatus = new HealthCheckState()
            {
                Address = loggingServiceOptions.DbServerName,
                ComponentId = ComponentType.DatabaseStore.ToString(),
                ComponentType = ComponentType.DatabaseStore,
                Name = ComponentType.DatabaseStore + " (Logging Service)"
            };

            try
            {
                // Serves only as a connectivity probe: the size is discarded, and any exception
                // from this call marks the database as down.
                logDatabaseService.GetLogsSize();
                subHealthStatus.Status = true;
                subHealthStatus.Timestamp = DateTime.UtcNow;
            }
            catch (Exception ex)
            {
                subHealthStatus.Status = false;
                subHealthStatus.Timestamp = DateTime.UtcNow;
                // The message joins the service's loggable connection description with the
                // exception text.
                subHealthStatus.ErrorMessage = "Failed to connect to Database at " + logDatabaseService.GetLoggableString() +
                    " : " + ex.Message;
            }
            healthStatus.SubComponentHealthStates.Add(subHealthStatus);
        }
    }
}
