using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;
using Serilog;
using ILogger = Serilog.ILogger;

using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.LoggingService.Database;
using Dratavo.Connect.LoggingService.Database.Exceptions;
using Dratavo.Connect.LoggingService.Api.Services;
using Dratavo.Connect.LoggingService.Models;
using Dratavo.Connect.LoggingService.Syslog;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;

namespace Dratavo.Connect.LoggingService.Api.Controllers;

/// <summary>
/// Minimal logging service controller for v1
/// </summary>
[ApiController]
[Route("api/log")]
[Route("api/logs")]
public class LogController : LsControllerBase
{

    /// <summary>
    /// Logger tagged with the declaring type so its entries can be filtered by this controller.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);
    private readonly ILogDatabaseService logDatabaseService;
    private readonly ILogLevelsService logLevelsService;
    private readonly ISyslogConfigService syslogConfigService;
    private readonly ISyslogClientService syslogClientService;
    private readonly ISettingsService settingsService;
    private readonly IUploadLogProcessor uploadLogProcessor;

    /// <summary>
    /// Initializes a new instance of the <see cref="LogController"/> class.
    /// </summary>
    public LogController(
        ILogDatabaseService logDatabaseService,
        ILogLevelsService logLevelsService,
        ISyslogConfigService syslogConfigService,
        ISyslogClientService syslogClientService,
        ISettingsService settingsService,
        IUploadLogProcessor uploadLogProcessor)
    {
        this.logDatabaseService = logDatabaseService;
        this.logLevelsService = logLevelsService;
        this.syslogClientService = syslogClientService;
        this.syslogConfigService = syslogConfigService;
        this.settingsService = settingsService;
        this.uploadLogProcessor = uploadLogProcessor;
    }

    /// <summary>
    /// Paged search that returns one page in the body, with the total count and per-level counts
    /// sent in response headers.
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> GetLogsAsync(
        [FromQuery] DateTimeOffset? start = default,
        [FromQuery] DateTimeOffset? end = default,
        [FromQuery] string[]? levels = default,
        [FromQuery] string? componentId = default,
        [FromQuery] String? deviceIds = default,
        [FromQuery] String? searchText = "",
        [FromQuery] int skip = 0,
        [FromQuery] int take = 20,
        [FromQuery] LogQuerySorting sortField = LogQuerySorting.TimeStamp,
        [FromQuery] bool sortAsc = true
    )
    {
        // Comma-separated ids become an array, for example "a,b" gives ["a","b"], and a null query
        // value stays null so there is no device filter.
        String[]? deviceIdArr = deviceIds?.Split(',').ToArray();

        //For performance uplifts, rather than querying the db for a count, the client will poll this endpoint with
        //  a new skip value
        try
        {
            // With no level filter, all levels are searched.
            levels ??= LogLevelString.AllLevels;

            LogQueryResult logQueryResult = await logDatabaseService.FindLogsAsync(
                start: start,
                end: end,
                levels: levels,
                componentId: componentId,
                deviceIds: deviceIdArr,
                searchText: searchText,
                skip: skip,
                take: take,
                sortField: sortField,
                sortAsc: sortAsc);

            // A header is added for each response, and this throws if a header with that name
            // already exists.
            Response.Headers.Add("total-count", logQueryResult.totalCount.ToString());

            //Get and include total counts for each level - we need to do this in both no items and items branch, since we only include search text in 
            //  the count when we want to filter by search. For example, only showing errors but searching for "mdm", then if we remove the search text,
            //  a new request will run and show the full counts for each log level
            await PopulateHeaderWithLevelCounts(Response.Headers, start, end, componentId, deviceIdArr, searchText);

            return Ok(logQueryResult.serializableLogEntries);
        }
        catch (ConnectException connectException)
        {
            Log.Error(connectException, "Could not connect to database to get log entries");
            return StatusCode((int)HttpStatusCode.InternalServerError);
        }
        catch (NoItemsException noItemsException)
        {
            //Still return headers with no items
            Log.Warning(noItemsException, "Couldn't find any log entries with the given parameters");

            //Get and include total counts for each level - we need to do this in both no items and items branch, since we only include search text in 
            //  the count when we want to filter by search. For example, only showing errors but searching for "mdm", then if we remove the search text,
            //  a new request will run and show the full counts for each log level
            await PopulateHeaderWithLevelCounts(Response.Headers, start, end, componentId, deviceIdArr, searchText);

            // An empty list is returned with 404 so that callers still get a JSON array together
            // with the count headers.
            return NotFound(new List<SerializableLogEntry>());
        }
        catch (Exception e)
        {
            Log.Error(e, "Error occurred getting log entries");
            return StatusCode((int)HttpStatusCode.InternalServerError);
        }
    }

    private static string BuildLevelsString(string[] levels)
    {
        return string.Join(",", levels);
    }

    /// <summary>
    /// Writes one count header for every known level so the client always gets the full set, even
    /// when the search matched no rows for some levels.
    /// </summary>
    private async Task PopulateHeaderWithLevelCounts(IHeaderDictionary headers, DateTimeOffset? start, DateTimeOffset? end, string? componentId, String[]? deviceIds, string? searchText)
    {
        // Levels are not passed here, so the counts cover all levels but still respect the time,
        // component, device and search filters.
        var counts = await logDatabaseService
            .CountLogsByLevelAsync(start, end, componentId, deviceIds, searchText);

        //Not all levels may have 0 counts, so just fill in 0 count for ones the counts return don't have info for
        foreach (string logLevel in LogLevelString.AllLevels)
        {
            string headerName = LogLevelString.BuildLevelCountHeaderName(logLevel);
            if (counts.ContainsKey(logLevel))
            {
                headers.Add(headerName, counts[logLevel].ToString());
            }
            else
            {
                headers.Add(headerName, "0");
            }
        }
    }

    /// <summary>
    /// Endpoint to download logs to a zip file and return to download to user
    /// </summary>
    [HttpGet("download")]
    public async Task<IActionResult> DownloadLogsAsync(
        [FromQuery] DateTimeOffset? start = default,
        [FromQuery] DateTimeOffset? end = default,
        [FromQuery] string[]? levels = default,
        [FromQuery] string? componentId = default,
        [FromQuery] String? deviceIds = default,
        [FromQuery] String? searchText = "")
    {
        // Uses the same comma splitting as the search endpoint, so the download matches what the
        // user sees.
        String[]? deviceIdArr = deviceIds?.Split(',').ToArray();

        try
        {
            levels ??= LogLevelString.AllLevels;
            String joinedLevels = BuildLevelsString(levels);
            String queryParams = $"start={start} end={end} levels={joinedLevels} levels={joinedLevels} componentId={componentId} searchText={searchText}";
            Log.Information($"Log query starting: {queryParams}");

            // The zip holds every matching entry because this call has no skip or take.
            var zipFile = await logDatabaseService.ZipLogsAsync(
                start: start,
                end: end,
                levels: levels,
                componentId: componentId,
                deviceIds: deviceIdArr,
                searchText: searchText);

            //Hardcode file name, since file name from ZipFile doesn't include .zip
            String zipFileName = $"logs_{DateTime.Now:yyyyMMdd}.zip";

            //This is needed to allow firefox to play nicely
            Response.Headers.AcceptRanges = "bytes";
            //This stops client interceptor getting hit and fouling the type checking 
            Response.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
            {
                FileName = zipFileName
            }.ToString();
            // Passing the file name here also sets the attachment disposition for the download.
            return File(zipFile, "application/zip", zipFileName);
        }
        catch (ConnectException connectException)
        {
            Log.Error(connectException, "Could not connect to database to get log entries");
            return StatusCode((int)HttpStatusCode.InternalServerError);
        }
        catch (Exception e)
        {
            Log.Error(e, "Error occurred getting log entries");
            return StatusCode((int)HttpStatusCode.InternalServerError);
        }
    }

    [HttpPost("upload")]
    public async Task<IActionResult> Upload()
    {
        HttpRequest request = Request;
        // Rejected before any body is read.
        if (!MultipartRequestHelper.IsMultipartContentType(request.ContentType))
        {
            Log.Error("Received invalid upload request");
            return StatusCode((int)HttpStatusCode.InternalServerError);
        }

        try
        {
            // All sections are processed before the level is read, so the reply only reports the
            // level once the upload has succeeded.
            await ReadFilesFromRequestAsync(request);
            String level = await logLevelsService.GetLogLevelSettingAsync().ConfigureAwait(false);
            Log.Information("Successfully processed upload request. Returning current level: " + level);
            // The current level goes back to the uploader in the response body.
            return Ok(level);
        }
        catch (Exception e)
        {
            Log.Error(e, "Error occurred while processing upload request");
            return StatusCode((int)HttpStatusCode.InternalServerError);
        }
    }

    [HttpPut("level")]
    public async Task<IActionResult> SetLogLevel([FromQuery] string level)
    {
        Log.Information("Received Log Level Change: " + level);

        try
        {
            await logLevelsService.SaveLogLevelSettingAsync(level).ConfigureAwait(false);
            Log.Information("Successfully changed log level");

            return Ok();
        }
        catch (Exception e)
        {
            Log.Error(e, "Error occurred while processing level setting");
            return StatusCode((int)HttpStatusCode.InternalServerError);
        }
    }

    [HttpGet("level")]
    public async Task<IActionResult> GetLogLevel()
    {
        try
        {
            String level = await logLevelsService.GetLogLevelSettingAsync().ConfigureAwait(false);
            // Returned as plain text instead of JSON, so the level string arrives without quotes.
            ContentResult result = Content(level, "text/plain");
            result.StatusCode = (int)HttpStatusCode.OK;
            return result;
        }
        catch (Exception e)
        {
            Log.Error(e, "Error occurred while getting level setting");
            return StatusCode((int)HttpStatusCode.InternalServerError);
        }
    }

    [HttpGet("syslog-config/reload")]
    public IActionResult ReloadSyslogConfig()
    {
        Log.Information("Reload syslog config requested");
        // The config is reloaded first, so the Enabled check below reads the new value.
        syslogConfigService.ReloadSyslogConfig();
        if (syslogConfigService.GetSyslogConfig().Enabled)
        {
            syslogClientService.TryInitializeClient();
        }
        else
        {
            syslogClientService.DisposeClient();
        }
        return Ok();
    }

    [HttpPost("syslog/test")]
    public async Task<IActionResult> TestSyslogConnection([FromBody] SyslogConfig config)
    {
        var status = await syslogClientService.TestConnectionAsync(config);
        return Ok(status);
    }

    [HttpGet("database-truncation")]
    public async Task<IActionResult> GetDatabaseTruncationConfigAsync()
    {
        LogDatabaseTruncationConfig config = await settingsService.GetDatabaseTruncationConfigAsync().ConfigureAwait(false);
        return Ok(config);
    }

    [HttpPut("database-truncation")]
    public async Task<IActionResult> SetDatabaseTruncationConfigAsync(LogDatabaseTruncationConfig config)
    {
        await settingsService.SetDatabaseTruncationConfigAsync(config).ConfigureAwait(false);
        return Ok();
    }

    /// <summary>
    /// Streams each section straight to the processor instead of buffering the whole form.
    /// </summary>
    private async Task ReadFilesFromRequestAsync(HttpRequest request)
    {
        if (!MultipartRequestHelper.IsMultipartContentType(request.ContentType))
        {
            FormatException ex = new("Invalid upload request. Expected Content-Type to be multipart");
            Log.Error(ex, "Invalid upload request");
            throw ex;
        }

        try
        {
            // The boundary is capped at 70 characters, and anything longer is rejected by the
            // helper.
            string? boundary = MultipartRequestHelper.GetBoundary(
                mediaTypeHeader: MediaTypeHeaderValue.Parse(request.ContentType),
                lengthLimit: 70
            );

            MultipartReader reader = new(boundary, request.Body);
            MultipartSection? section;
            // A null section marks the end of the multipart body.
            while ((section = await reader.ReadNextSectionAsync().ConfigureAwait(false)) != null)
            {
                // Sections that fail validation are skipped silently, not treated as errors.
                if (IsValidMultipartSection(section, out string? contentLengthStr))
                {
                    Stopwatch timer = new();
                    timer.Start();

                    await uploadLogProcessor.ProcessAsync(section.Body).ConfigureAwait(false);

                    timer.Stop();
                    Log.Debug($"Successfully processed {contentLengthStr} byte file, took {timer.ElapsedMilliseconds}ms");
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Could not read multipart form file");
            throw;
        }
    }

    /// <summary>
    /// A section counts only if it is application/octet-stream and declares a Content-Length, and
    /// the length is returned only for logging.
    /// </summary>
    private bool IsValidMultipartSection(MultipartSection section, out string? contentLength)
    {
        contentLength = null;
        if (section.Headers == null)
        {
            return false;
        }

        string contentType = section.Headers.GetValueOrDefault(HeaderNames.ContentType, string.Empty);
        //Only process multi-part content that is defined as 'application/octet-stream'
        if (!(contentType == "application/octet-stream"))
        {
            return false;
        }

        if (section.Headers.TryGetValue(HeaderNames.ContentLength, out var contentLengthValue))
        {
            contentLength = contentLengthValue.ToString();
        }
        else
        {
            return false;
        }

        return true;
    }
}
