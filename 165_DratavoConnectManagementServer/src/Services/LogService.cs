/*
 * Sits between the management API and a separate logging service: it validates log queries, turns
 * device ids into internal ids through the EF database context, forwards requests through the
 * logging API client and reshapes the answers. Log entry lists have their Domain replaced by
 * display names drawn from three database tables, and only count headers are copied onto the
 * outgoing response. Zip downloads are streamed back with a rebuilt Content-Disposition header.
 * Log level, syslog and truncation settings pass through to the client or the settings database
 * service, and audit entries are written after successful changes.
 */
using System.Net.Http.Json;
using Asp.Versioning;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.LoggingService.Models;
using System.Net.Mime;

namespace Dratavo.Connect.ManagementServer.Services;

public class LogService : ILogService
{
    public LogService(ILoggingServiceApiClient loggingServiceApiClient,
        ILoggingServerSettingDatabaseService loggingServerSettingDatabaseService, IAuditLoggingService auditLoggingService)
    {
        LoggingServiceApiClient = loggingServiceApiClient;
        LoggingServerSettingDatabaseService = loggingServerSettingDatabaseService;
        AuditLoggingService = auditLoggingService;
    }

    private ILoggingServiceApiClient LoggingServiceApiClient { get; }
    private ILoggingServerSettingDatabaseService LoggingServerSettingDatabaseService { get; }
    private IAuditLoggingService AuditLoggingService { get; }

    /// <summary>
    /// All argument checks run before any remote call, so bad input surfaces as
    /// InvalidArgumentException rather than being wrapped by the catch below. The entries come back
    /// in the ObjectResult, while the count headers are written straight onto the passed response.
    /// </summary>
    public async Task<IActionResult> PushLogEntriesToResponseAsync(HttpResponse response,
        ApplicationDbContext context, LogQueryView logQueryView = null, int skip = 0, int take = 20, string sortField = null, bool sortAsc = true)
    {
        string[] deviceIds = null;

        if (take < 1)
        {
            throw new InvalidArgumentException(WebEntities.ErrorCode.InvalidTakeParameter, nameof(take));
        }
        if (skip < 0)
        {
            throw new InvalidArgumentException(WebEntities.ErrorCode.InvalidSkipParameter, nameof(skip));
        }

        var sortingEnum = LogQuerySorting.TimeStamp;
        // A null or empty sortField keeps TimeStamp. Any other value must name a LogQuerySorting
        // member, ignoring case, so "timestamp" is accepted and "time" is rejected.
        if (!string.IsNullOrEmpty(sortField) && !Enum.TryParse(sortField, true, out sortingEnum))
        {
            throw new InvalidArgumentException(WebEntities.ErrorCode.InvalidSortProperty, nameof(sortField));
        }

        // A null logQueryView also fails this check, so every request that passes carries at least
        // one level.
        if (logQueryView?.Levels == null || logQueryView.Levels.Length == 0)
        {
            throw new InvalidArgumentException(WebEntities.ErrorCode.LogsInvalidQueryParameter, nameof(logQueryView));
        }

        // An empty DeviceIds list leaves deviceIds null, the same as omitting it. Ids with no
        // matching device are dropped by the lookup, so if none match, an empty array rather than
        // null is sent.
        if (logQueryView?.DeviceIds is not null)
        {
            if (logQueryView.DeviceIds.Count > 0)
            {
                deviceIds = MapToInternalDeviceIds(context, logQueryView.DeviceIds)?.ToArray();
            }
        }

        // Any failure here, including JSON reading and the name lookup, is rethrown as
        // FailedServiceCallException with the original as the inner exception.
        try
        {
            var loggingServiceResponse = await LoggingServiceApiClient.GetLogEntriesAsync(logQueryView?.StartTime, logQueryView?.EndTime,
                logQueryView?.Levels,
                logQueryView?.ComponentId,
                deviceIds,
                logQueryView?.SearchText,
                skip: skip,
                take: take,
                sortField: sortingEnum,
                sortAsc: sortAsc);

            var unmodifiedLogEntries = await loggingServiceResponse.Content.ReadFromJsonAsync<List<SerializableLogEntry>>();

            var logEntries = ReplaceDomainWithComponentName(context, unmodifiedLogEntries);

            // Headers are copied only after the entries have been mapped, so a failure above
            // leaves the response headers untouched.
            CopyResponseHeaders(loggingServiceResponse, response);

            return new ObjectResult(logEntries);
        }
        catch (Exception ex)
        {
            throw new FailedServiceCallException(WebEntities.ErrorCode.LoggingServiceRequestFail,
                "Failed to request logs from Logging Service", ex);
        }
    }

    /// <summary>
    /// The local level is updated first, then the remote one. The audit entry is written only if
    /// neither earlier call throws.
    /// </summary>
    public void SetLogLevel(string logLevel)
    {
        LogLevelUpdater.UpdateLocalLogLevelsIfDifferent(logLevel);
        LoggingServiceApiClient.SetSystemLogLevel(logLevel);
        AuditLoggingService.LogLevelUpdated(logLevel);
    }

    public async Task<string> GetLogLevelAsync()
    {
        return await LoggingServiceApiClient.GetSystemLogLevelAsync();
    }

    /// <summary>
    /// The log-level request only has to complete, and its result is discarded; if it throws,
    /// nothing is stored. The config is saved before the reload so that the reload can pick up the
    /// new values.
    /// </summary>
    public async Task SetSyslogConfigAsync(SyslogConfig config)
    {
        await LoggingServiceApiClient.GetSystemLogLevelAsync();
        await LoggingServerSettingDatabaseService.SetSyslogConfigAsync(config);
        await LoggingServiceApiClient.ReloadSyslogConfig();
        AuditLoggingService.SyslogConfigUpdated(config);
    }

    public async Task<SyslogConfig> GetSyslogConfigAsync()
    {
        // Same discarded log-level request as in SetSyslogConfigAsync before the stored config is
        // read.
        await LoggingServiceApiClient.GetSystemLogLevelAsync();
        return await LoggingServerSettingDatabaseService.GetSyslogConfigAsync();
    }

    public async Task<SyslogConnectionStatus> TestSyslogConnectionAsync(SyslogConfig config)
    {
        return await LoggingServiceApiClient.TestSyslogConnectionAsync(config);
    }

    /// <summary>
    /// Applies the same level check as the list query but has no paging or sorting. Device names
    /// are gathered only for the audit entry.
    /// </summary>
    public async Task<IActionResult> PushDownloadLogsZipToResponseAsync(HttpResponse response, ApplicationDbContext context, LogQueryView logQueryView)
    {
        string[] deviceIds = null;
        IEnumerable<string> deviceNames = null;

        if (logQueryView?.Levels == null || logQueryView.Levels.Length == 0)
        {
            throw new InvalidArgumentException(WebEntities.ErrorCode.LogsInvalidQueryParameter, nameof(logQueryView));
        }

        if (logQueryView?.DeviceIds is not null)
        {
            if (logQueryView.DeviceIds.Count > 0)
            {
                var result = MapToDeviceInternalIdAndNames(context, logQueryView.DeviceIds);
                deviceIds = result.Item1.ToArray();
                deviceNames = result.Item2;
            }
        }

        HttpResponseMessage loggingServiceResponse;
        try
        {
            loggingServiceResponse = await LoggingServiceApiClient.DownloadLogsZipAsync(
                logQueryView?.StartTime,
                logQueryView?.EndTime,
                logQueryView?.Levels,
                logQueryView?.ComponentId,
                deviceIds,
                logQueryView?.SearchText
            ).ConfigureAwait(false);

            // A non-success status throws inside the try, so it is wrapped like other failures,
            // and the audit entry is written only for a successful download.
            loggingServiceResponse.EnsureSuccessStatusCode();

            AuditLoggingService.SystemLogDownloaded(logQueryView.DeviceIds, deviceNames);
        }
        catch (Exception ex)
        {
            throw new FailedServiceCallException(WebEntities.ErrorCode.LoggingServiceRequestFail,
                "Failed to download logs from Logging Service", ex);
        }

        // This runs outside the try, so errors from header handling or stream reading propagate
        // unwrapped.
        CopyResponseHeaders(loggingServiceResponse, response);
        // Surrounding quotes are stripped, e.g. "\"logs.zip\"" becomes logs.zip, and the header is
        // rebuilt through System.Net.Mime.ContentDisposition, whose default disposition type is
        // attachment.
        var fileName = loggingServiceResponse.Content.Headers.ContentDisposition?.FileName?.Trim('"');
        if (!string.IsNullOrEmpty(fileName))
        {
            var cd = new ContentDisposition
            {
                FileName = fileName
            };
            response.Headers.ContentDisposition = cd.ToString();
        }
        // The upstream content stream is handed over without buffering, and the content type is
        // always set to application/zip whatever the service sent.
        return new FileStreamResult(await loggingServiceResponse.Content.ReadAsStreamAsync().ConfigureAwait(false),
            new Microsoft.Net.Http.Headers.MediaTypeHeaderValue("application/zip"));
    }

    public async Task<LogDatabaseTruncationConfig> GetDatabaseTruncationConfigAsync()
    {
        return await LoggingServiceApiClient.GetDatabaseTruncationConfigAsync();
    }

    public async Task SetDatabaseTruncationConfigAsync(LogDatabaseTruncationConfig config)
    {
        await LoggingServiceApiClient.SetDatabaseTruncationConfigAsync(config);
    }

    /// <summary>
    /// The query is deferred and runs when the caller enumerates it. Input ids with no device
    /// produce nothing, and repeated input ids do not repeat devices.
    /// </summary>
    private IEnumerable<string> MapToInternalDeviceIds(ApplicationDbContext context, List<int> deviceIds)
    {
        return context.Devices.Where(device => deviceIds.Contains(device.Id))?.Select(d => d.InternalId);
    }

    private (IEnumerable<string>, IEnumerable<string> deviceNames) MapToDeviceInternalIdAndNames(ApplicationDbContext context, List<int> deviceIds)
    {
        // ToList runs one query, so both projections come from the same rows in the same order and
        // position n of each list belongs to the same device.
        var idNameDto = context.Devices.Where(device => deviceIds.Contains(device.Id)).Select(d => new { d.InternalId, d.Name }).ToList();
        return (idNameDto.Select(x => x.InternalId), idNameDto.Select(x => x.Name));
    }

    private List<SerializableLogEntryView> ReplaceDomainWithComponentName(ApplicationDbContext context,
        List<SerializableLogEntry> unmodifiedLogEntries)
    {
        var logEntries = new List<SerializableLogEntryView>(unmodifiedLogEntries.Count);
        // All three tables are loaded in full on every call, without change tracking, because the
        // lookup is read-only.
        var deviceTypeData = context.DeviceTypes.AsNoTracking().Select(x => new { x.InternalId, x.Name }).ToList();
        var protocolAdapterData = context.ProtocolAdapters.AsNoTracking().Select(x => new { x.InternalId, x.Name }).ToList();
        var protocolDefinitionData = context.ProtocolDefinitions.AsNoTracking().Select(x => new { x.InternalId, x.Name }).ToList();

        // A later table overwrites an earlier one on a shared InternalId, so if id X names both a
        // device type and a protocol definition, the protocol definition's name is used.
        var allData = new Dictionary<string, string>();
        foreach (var product in deviceTypeData)
        {
            allData[product.InternalId] = product.Name;
        }
        foreach (var protocolAdapter in protocolAdapterData)
        {
            allData[protocolAdapter.InternalId] = protocolAdapter.Name;
        }
        foreach (var protocolDefinition in protocolDefinitionData)
        {
            allData[protocolDefinition.InternalId] = protocolDefinition.Name;
        }

        foreach (var logEntry in unmodifiedLogEntries)
        {
            // Entries whose ComponentId is null or unknown keep the Domain they arrived with. The
            // deserialised entry itself is modified before it is wrapped in the view.
            if (logEntry.ComponentId != null && allData.ContainsKey(logEntry.ComponentId))
            {
                var data = allData[logEntry.ComponentId];
                logEntry.Domain = data;
            }

            logEntries.Add(new SerializableLogEntryView(logEntry));
        }

        return logEntries;
    }

    /// <summary>
    /// Only the per-level count headers and total-count are forwarded. Headers on
    /// responseMessage.Content.Headers are not enumerated here, and each value of a multi-value
    /// header is added separately.
    /// </summary>
    private void CopyResponseHeaders(HttpResponseMessage responseMessage, HttpResponse response)
    {
        foreach (var header in responseMessage.Headers.ToList())
        {
            if (LogLevelString.AllLevelCountHeadersHashed.Contains(header.Key) || "total-count" == header.Key)
            {
                foreach (var headerValue in header.Value)
                {
                    response.Headers.Add(header.Key, headerValue);
                }
            }
        }
    }
}
