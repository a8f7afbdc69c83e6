/*
 * Connects the management server to a remote ticketing client: it reads the stored ticketing
 * settings record, pushes credentials, a certificate and a group id into the client, then creates
 * tickets, searches tickets per device and changes ticket status through it. RefreshConfig is the
 * only method that calls SetConfig, so the other calls rely on it having already run with an
 * enabled record. Each remote call is wrapped so that any exception is logged, classified by words
 * in its message and rethrown as one of the server's own exception types. Successful creations and
 * status changes are recorded through the audit logging service.
 */
using Serilog;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.XsightIntegration;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.Connect.ManagementServer.Services;

public class XsightTicketService : IXsightTicketService
{
    private IXsightClientAPI client;
    /// <summary>
    /// These three values are copied from MSParameterInfo once, in the constructor, so an existing
    /// instance does not see later changes there; method and status go with every created ticket,
    /// while assignee is only written to the debug log.
    /// </summary>
    private string assignee;
    private string method;
    private string status;
    /// <summary>
    /// The logger is tagged with this class as its source context, found by reflection on the
    /// static initializer that is running.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log
       .ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    public XsightTicketService(IXsightClientAPI xSightClientApi, ISettingsDatabaseService settingsDatabaseService, IAuditLoggingService auditLoggingService)
    {
        this.client = xSightClientApi;
        this.SettingsDatabaseService = settingsDatabaseService;
        this.AuditLoggingService = auditLoggingService;
        this.assignee = MSParameterInfo.DratavoXsightTicketAssignee;
        this.method = MSParameterInfo.DratavoXsightTicketMethod;
        this.status = MSParameterInfo.DratavoXsightTicketStatus;
    }

    private ISettingsDatabaseService SettingsDatabaseService { get; }

    private IAuditLoggingService AuditLoggingService { get; }

    /// <summary>
    /// A missing or disabled record makes this return without touching the client, unlike
    /// GetEnabledXsightConfig, which throws in those cases.
    /// </summary>
    public void RefreshConfig(ApplicationDbContext context)
    {
        Log.Debug("updating XSight Config from DB");
        var settings = SettingsDatabaseService.FindSettingByName<XsightConfig>(context, "XsightConfig");
        if (settings == null || !settings.Enabled) return;

        //url null or empty
        if (string.IsNullOrWhiteSpace(settings.Url))
            throw new InvalidArgumentException(ErrorCode.SettingsInvalidUrl, "url", "url null or empty");

        // Malformed Base64 makes Convert.FromBase64String throw FormatException, and a GroupId
        // with no value makes .Value throw InvalidOperationException; both happen before
        // SetConfig, so this call leaves the client unchanged.
        X509Certificate2 cert = new X509Certificate2(Convert.FromBase64String(settings.CertificateBase64));
        client.SetConfig(settings.UserName, settings.Password, settings.ClientId, settings.ClientSecret, cert, settings.Url, settings.GroupId.Value);
    }

    public async Task<string> Create(ApplicationDbContext context, XsightIncident ticket, IEnumerable<string> deviceNames)
    {
        // Validation runs before the settings lookup, so a bad ticket is reported even while the
        // integration is missing or disabled.
        ValidateXsightTicket(ticket);
        XsightConfig settings = GetEnabledXsightConfig(context);

        var devices = new List<string>();
        //this overrides the actual devices for testing.
        var ticketDevicesString = MSParameterInfo.DratavoXsightTicketDeviceIds;
        // A non-blank configured list replaces the ticket's own devices: for example "a, b ,,c"
        // becomes ["a", "b", "c"], with empty entries dropped and each entry trimmed.
        if (!string.IsNullOrWhiteSpace(ticketDevicesString))
        {
            Log.Warning("Using configured DeviceIds instead of real ones");
            devices = ticketDevicesString.Split(',', StringSplitOptions.RemoveEmptyEntries)
                                         .Select(p => p.Trim())
                                         .ToList();
        }
        else
        {
            // Each device id is turned into text with ToString for the client; deviceNames is used
            // only for the audit entry.
            devices = ticket.DeviceIds.Select(d => d.ToString() ).ToList();
        }
            
        Log.Debug("attempting to create ticket: title=[{TicketTitle}] assignee=[{Assignee}] priority=[{TicketPriority}] method=[{Method}] status=[{Status}] group=[{XsightConfigGroupId} reporter=[{XsightConfigReporterPublicGuid}] ]", ticket.Title, this.assignee, ticket.Priority, this.method, this.status, settings.GroupId, settings.ReporterPublicGuid);
        try
        {
            // A malformed ReporterPublicGuid throws FormatException here, inside the try, so the
            // catch below handles it like a failed remote call.
            var reporterguid = new Guid(settings.ReporterPublicGuid);
            var ticketId = await client.CreateTicket(ticket.Title, ticket.Description, ticket.Priority, this.method, reporterguid, this.status, devices).ConfigureAwait(false);
            // The audit entry is written only after the client returns an id, and an exception
            // from the audit call lands in the same catch.
            this.AuditLoggingService.XsightTicketCreated(ticketId, ticket, deviceNames);
            return ticketId;
        }
        catch (Exception e)
        {
            Log.Error(e, "Xsight Ticket Creation");

            // Only a bad request maps to an argument error here; a not-found message, like any
            // other failure, ends as FailedServiceCallException.
            if (ParseXsightException(e) == XsightErrorCode.BadRequest)
                throw new InvalidArgumentException(ErrorCode.XsightIncidentCreationError, "ticket", "Xsight service returned a bad request.");

            throw new FailedServiceCallException(ErrorCode.XsightIncidentCreationError, "Xsight service call failed.");
        }
    }

    public async Task<PaginatedItems<XsightIncidentView>> GetTicketsForDevice(string deviceId, string query, string sortProperty, bool sortAsc, int skip, int take)
    {
        // Paging arguments are checked before any remote call: skip must be 0 or more and take at
        // least 1, so skip=20, take=10 passes and take=0 is rejected.
        if (skip < 0)
        {
            throw new InvalidArgumentException(ErrorCode.InvalidSkipParameter, nameof(skip));
        }

        if (take < 1)
        {
            throw new InvalidArgumentException(ErrorCode.InvalidTakeParameter, nameof(take));
        }

        if (sortProperty == null)
        {
            throw new InvalidArgumentException(ErrorCode.InvalidSortProperty, nameof(sortProperty));
        }

        Log.Debug("attempting to search tickets for device {DeviceId}, query {Query}", deviceId, query);
        
        try
        {
            // Unlike Create, this await has no ConfigureAwait(false), so the continuation resumes
            // on the captured context if there is one.
            TicketSearchResult result = await client.SearchTicketsByDevice(deviceId, query, sortProperty, sortAsc, skip, take);
            List<GetTicket> tickets = result.Results;
            List<XsightIncidentView> xsightIcidientViewList = new();
            foreach (GetTicket ticket in tickets)
            {
                xsightIcidientViewList.Add(new XsightIncidentView()
                {
                    TicketId = ticket.TicketId,
                    Description = ticket.Description,
                    Status = ticket.Status,
                    Priority = ticket.Priority,
                    Title = ticket.Title
                });

            }
            // TotalCount comes from the search result's Total, not from counting the mapped Items.
            return new PaginatedItems<XsightIncidentView>
            {
                Items = xsightIcidientViewList,
                TotalCount = result.Total
            };
        }
        catch (Exception e)
        {
            Log.Error(e, "Error getting tickets for device");
            XsightErrorCode parse = ParseXsightException(e);
            // A not-found message is reported against the device id, because the search is keyed
            // by it.
            if (parse == XsightErrorCode.NotFound)
            
                throw new EntityNotFoundException(ErrorCode.XsightDeviceNotFound, deviceId, $"Xsight service returned a not found for device '{deviceId}'");
            
            if (parse == XsightErrorCode.BadRequest)
                throw new InvalidArgumentException(ErrorCode.XsightIncidentRetrievalError, null, "Xsight service returned a bad request.");
            
            throw new FailedServiceCallException(ErrorCode.XsightIncidentRetrievalError, "Xsight service call failed.");
        }
    }

    /// <summary>
    /// Neither argument is checked here; the client decides what is valid, and its errors are
    /// mapped in the catch.
    /// </summary>
    public async Task SetStatus(string ticketId, string status)
    {

        try
        {
            await this.client.SetTicketStatus(ticketId, status);
            // The audit entry is written only after the remote status change returns without
            // throwing.
            this.AuditLoggingService.XsightTicketStatusUpdated(ticketId, status);
        }
        catch (Exception e)
        {
            Log.Error(e, "Error setting ticket status");

            var parse = ParseXsightException(e);
            if (parse == XsightErrorCode.NotFound)
                throw new EntityNotFoundException(ErrorCode.XsighIncidentNotFound, ticketId, $"Xsight service returned a not found for ticket '{ticketId}'");
            if (parse == XsightErrorCode.BadRequest)
                throw new InvalidArgumentException(ErrorCode.XsightIncidentSetStatusError, null, "Xsight service returned a bad request.");
            throw new FailedServiceCallException(ErrorCode.XsightIncidentSetStatusError, "Xsight service call failed.");
        }
    }

    public async Task CheckHealthStatus(ApplicationDbContext context)
    {

        // This call is made only for its checks: a missing or disabled record throws before the
        // token test runs, and the returned settings are discarded.
        GetEnabledXsightConfig(context);

        await client.TestGetToken();
    }


    /// <summary>
    /// A missing record and a disabled record each throw FailedOperationException with its own
    /// code; the missing case is logged as an error, the disabled case only at debug level.
    /// </summary>
    public XsightConfig GetEnabledXsightConfig(ApplicationDbContext context)
    {
        XsightConfig? settings = SettingsDatabaseService.FindSettingByName<XsightConfig>(context, "XsightConfig");
        if (settings == null)
        {
            string configNotFound = $"Xsight server configuration is missing.";
            Log.Error(configNotFound);
            throw new FailedOperationException(ErrorCode.NotFoundXsightConfigSetting, configNotFound);
        }
        if (!settings.Enabled)
        {
            string disabled = "Xsight server is disabled. ";
            Log.Debug(disabled);
            throw new FailedOperationException(ErrorCode.XsightDisabledError, disabled);
        }
        return settings;
    }

    /// <summary>
    /// Title and Description must be non-empty, while DeviceIds must be non-null but may be empty.
    /// </summary>
    private void ValidateXsightTicket(XsightIncident ticket)
    {
        if (ticket == null) throw new InvalidArgumentException(ErrorCode.XsightIncidentNullXsightIncident, "ticket");
        if (ticket.DeviceIds == null) throw new InvalidArgumentException(ErrorCode.XsightIncidentNullDeviceIds, "DeviceIds");
        if (string.IsNullOrEmpty(ticket.Title)) throw new InvalidArgumentException(ErrorCode.XsightIncidentNullXsightIncidentTitle, "Title");
        if (string.IsNullOrEmpty(ticket.Description)) throw new InvalidArgumentException(ErrorCode.XsightIncidentNullXsightIncidentDescription, "Description");
    }

    private enum XsightErrorCode
    {
        NotFound,
        BadRequest,
        Other
    }
    /// <summary>
    /// The exception is classified only by a case-insensitive substring of its message, not by its
    /// type: "Response: Bad Request" gives BadRequest, and a message containing both phrases gives
    /// NotFound because that check runs first.
    /// </summary>
    private XsightErrorCode ParseXsightException(Exception e)
    {
        if (e.Message.IndexOf("not found", StringComparison.InvariantCultureIgnoreCase) >= 0)
            return XsightErrorCode.NotFound;

        if (e.Message.IndexOf("bad request", StringComparison.InvariantCultureIgnoreCase) >= 0)
            return XsightErrorCode.BadRequest;

        return XsightErrorCode.Other;
    }
}
