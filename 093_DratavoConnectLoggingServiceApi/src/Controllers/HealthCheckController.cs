/*
 * Reports the logging service's health. Each GET probes the log database, records memory use and
 * the time, attaches the HTTP server certificate, and returns one state object. The constructor
 * fills the fixed identity fields from options. The request handler then changes that same object
 * under a lock before serializing it.
 */
using System;
using System.Reflection;

using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.HealthCheck;
using Dratavo.Connect.LoggingService.Api.Options;
using Dratavo.Connect.LoggingService.Database;
using ILogger = Serilog.ILogger;

namespace Dratavo.Connect.LoggingService.Api.Controllers;


[ApiController]
public class HealthCheckController : LsControllerBase
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);
    private readonly CertificateInMemoryStorage certificateStorage;
    private readonly ILogDatabaseService logDatabaseService;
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
        // Identity fields are read from options once. Status is set to true here and nothing below
        // changes it, so the top-level state reports true even when the database probe fails.
        healthStatus = new HealthCheckState
        {
            Status = true,
            Address = this.loggingServiceOptions.LoggingServiceFqdn,
            ComponentId = this.loggingServiceOptions.ComponentId,
            ComponentType = ComponentType.LoggingService,
            Name = ComponentType.LoggingService.ToString(),
            SubComponentHealthStates = [],
            CertificateList = []
        };
    }

    [HttpGet("api/health-check")]
    public IActionResult GetHealthCheckState()
    {
        // Locking the state object keeps the sub-component, memory, timestamp and certificate
        // updates from interleaving when one instance serves overlapping calls.
        lock (healthStatus)
        {
            // This appends to SubComponentHealthStates and never clears it, so repeated calls on
            // the same instance add one more SQL entry each time.
            AddSqlHealthStatus();
            healthStatus.MemoryUsageInMb = HealthCheckState.GetMemoryUsageInMb();
            healthStatus.Timestamp = DateTime.UtcNow;

            CertificateData cd = certificateStorage.HttpCertificate.MapToCertificateData(
                component: ComponentType.LoggingService,
                certificateType: CertificateType.server,
                protocol: Protocol.Http,
                port: loggingServiceOptions.Port,
                isFromTrustStore: false
            );
            // Assigning a new list, rather than adding to it, keeps exactly one certificate entry
            // in the response.
            healthStatus.CertificateList = [cd];

            return Ok(healthStatus);
        }
    }

    private void AddSqlHealthStatus()
    {
        HealthCheckState sqlState = new()
        {
            Address = loggingServiceOptions.DbServerName,
            ComponentId = ComponentType.SQL.ToString(),
            ComponentType = ComponentType.SQL,
            Name = ComponentType.SQL + " (Logging Service)"
        };

        try
        {
            // The returned size is ignored, because the call only serves as a connectivity probe.
            // Any exception it throws marks the SQL sub-component as down, with the exception
            // message in ErrorMessage.
            logDatabaseService.GetLogsSize();
            sqlState.Status = true;
            sqlState.Timestamp = DateTime.UtcNow;
        }
        catch (Exception e)
        {
            sqlState.Status = false;
            sqlState.Timestamp = DateTime.UtcNow;
            sqlState.ErrorMessage = $"Failed to connect to Database at {logDatabaseService.GetLoggableString()} : {e.Message}";
        }

        healthStatus.SubComponentHealthStates.Add(sqlState);
    }
}
