/*
 * Exposes the logging service's HTTP API: paged log queries with per-level count headers, zipped
 * log downloads, multipart log uploads, the log level setting, syslog reload and connection
 * testing, and the database truncation setting. Each action hands its work to an injected service,
 * and most actions turn a failure into a logged 500 response. Query and download share the same
 * filter handling: device ids arrive as one comma-separated string, and a missing level list means
 * all levels. Upload streams each valid multipart section to the upload processor in order, then
 * answers with the current log level.
 */
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.LoggingService.Api.Services;
using Dratavo.IoT.LoggingService.Database;
using Dratavo.IoT.LoggingService.Database.Exceptions;
using Dratavo.IoT.LoggingService.Models;
using Dratavo.IoT.LoggingService.Syslog;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Mime;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;

namespace Dratavo.IoT.LoggingService.Api.Controllers
{
    /// <summary>
    /// The two Route attributes make every action reachable under both prefixes, for example GET
    /// api/log/level and GET api/logs/level.
    /// </summary>
    [ApiController]
    [Route("api/log")]
    [Route("api/logs")]
    public class LogController : ControllerBase
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly ILogDatabaseService logDatabaseService;
        private readonly ILogLevelsService logLevelsService;
        private readonly ISyslogConfigService syslogConfigService;
        private readonly ISyslogClientService syslogClientService;
        private readonly ISettingsService settingsService;
        private readonly IUploadLogProcessor uploadLogProcessor;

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

        [HttpGet]
        public async Task<IActionResult> GetLogsAsync(
            [FromQuery] DateTimeOffset? start = null,
            [FromQuery] DateTimeOffset? end = null,
            [FromQuery] string[] levels = null,
            [FromQuery] string componentId = null,
            [FromQuery] string deviceIds = null,
            [FromQuery] string searchText = "",
            [FromQuery] int skip = 0,
            [FromQuery] int take = 20,
            [FromQuery] LogQuerySorting sortField = LogQuerySorting.ComponentId,
            [FromQuery] bool sortAsc = true)
        {
            // A value such as "a,b" becomes ["a","b"]; without the parameter the array stays null
            // and is passed on as null.
            var deviceIdsArray = deviceIds?.Split(',').ToArray();
            try
            {
                if (levels == null)
                {
                    // A query without levels searches every known level.
                    levels = LogLevelString.AllLevels;
                }

                var levelString = BuildLevelsString(levels);

                // Only feeds the log line below; the query receives the parameters themselves.
                var queryNamedParameters = $"start={start} end={end} levels={levelString} levels={levelString} componentId={componentId} searchText={searchText}";
                Log.Information("Log query starting: " + queryNamedParameters);

                var result = await logDatabaseService.FindLogsAsync(start, end, levels, componentId, deviceIdsArray, searchText, skip, take, sortField, sortAsc).ConfigureAwait(false);

                // total-count comes from the query result, while the body carries only the
                // returned page of entries.
                Response.Headers.Add("total-count", result.totalCount.ToString());
                // The per-level counts use the same filters except levels, skip and take, so they
                // do not change with the level selection.
                await PopulateHeaderWithLevelCounts(Response.Headers, start, end, componentId, deviceIdsArray, searchText).ConfigureAwait(false);

                return Ok(result.serializableLogEntries);
            }
            catch (ConnectException ex)
            {
                Log.Error(ex, "Could not connect to database to get log entries");
                return StatusCode(500);
            }
            catch (NoItemsException ex)
            {
                Log.Warning(ex, "Couldn't find any log entries with the given parameters");

                // Count headers are still written on an empty result. They ignore the levels
                // filter, so they can be non-zero next to the empty array.
                await PopulateHeaderWithLevelCounts(Response.Headers, start, end, componentId, deviceIdsArray, searchText).ConfigureAwait(false);
                return NotFound(new SerializableLogEntry[] { });
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error occurred getting log entries");
                return StatusCode(500);
            }
        }

        [HttpGet("download")]
        public async Task<IActionResult> DownloadLogsAsync(
            [FromQuery] DateTimeOffset? start = null,
            [FromQuery] DateTimeOffset? end = null,
            [FromQuery] string[] levels = null,
            [FromQuery] string componentId = null,
            [FromQuery] string deviceIds = null,
            [FromQuery] string searchText = "")
        {
            var deviceIdsArray = deviceIds?.Split(',').ToArray();
            try
            {
                if (levels == null)
                {
                    levels = LogLevelString.AllLevels;
                }

                var levelString = BuildLevelsString(levels);

                var queryNamedParameters = $"start={start} end={end} levels={levelString} levels={levelString} componentId={componentId} searchText={searchText}";
                Log.Information("Log query starting: " + queryNamedParameters);

                // The whole zip is built in memory as a byte array and sent in one response.
                var fileByteArray = await logDatabaseService.ZipLogsAsync(start, end, levels, componentId, deviceIdsArray, searchText).ConfigureAwait(false);
                // The name uses the server's local date in yyyyMMdd form.
                var fileName = $"logs_{DateTime.Now:yyyyMMdd}.zip";
                Response.Headers.AcceptRanges = "bytes";
                var contentDispositionHeader = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = fileName
                };
                // Content-Disposition is set to attachment with the same file name that File()
                // receives.
                Response.Headers.ContentDisposition = contentDispositionHeader.ToString();
                return File(fileByteArray, "application/zip", fileName);
            }
            catch (ConnectException ex)
            {
                Log.Error(ex, "Could not connect to database to get log entries");
                return StatusCode(500);
            }
            catch (Exception ex)
            {
                // Any failure other than ConnectException lands here as a 500, including a
                // NoItemsException if the service raises one.
                Log.Error(ex, "Error occurred getting log entries");
                return StatusCode(500);
            }
        }

        [HttpPost("upload")]
        public async Task<IActionResult> Upload()
        {
            var request = Request;
            // A non-multipart request is rejected with 500 here, before any of the body is read.
            if (!MultipartRequestHelper.IsMultipartContentType(request.ContentType))
            {
                Log.Error("Received invalid upload request");
                return StatusCode(500);
            }

            try
            {
                // Every valid section is processed before the level is read; an exception from any
                // section stops the rest and yields 500.
                await ReadFilesFromRequestAsync(request);
                var result = await logLevelsService.GetLogLevelSettingAsync().ConfigureAwait(false);

                Log.Information("Successfully processed upload request. Returning current level: " + result);

                // The response body is the current log level setting, read with the default
                // useCache of true.
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error occurred while processing upload request");
                return StatusCode(500);
            }
        }

        [HttpPut("level")]
        public async Task<IActionResult> SetLogLevel([FromQuery] string level)
        {
            Log.Information($"Received Log Level Change: {level}");
            try
            {
                // The level string is passed on unchecked; if the service rejects it, the caller
                // gets a 500.
                await logLevelsService.SaveLogLevelSettingAsync(level).ConfigureAwait(false);
                Log.Information("Successfully changed log level");
                return Ok();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error occurred while processing level setting");
                return StatusCode(500);
            }
        }

        [HttpGet("level")]
        public async Task<IActionResult> GetLogLevel()
        {
            try
            {
                var level = await logLevelsService.GetLogLevelSettingAsync().ConfigureAwait(false);
                // Returned as a text/plain body holding the level string as is.
                return new ContentResult
                {
                    Content = level,
                    ContentType = "text/plain",
                    StatusCode = 200
                };
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error occurred while getting level setting");
                return StatusCode(500);
            }
        }

        [HttpGet("syslog-config/reload")]
        public IActionResult ReloadSyslogConfig()
        {
            Log.Information("Reload syslog config requested");
            // The config is reloaded first so the Enabled check below sees the new values; the
            // syslog client is then started or disposed to match.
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
            // There is no try/catch here: an exception from the test propagates to the ASP.NET
            // Core pipeline, and a returned status is sent as is.
            var status = await syslogClientService.TestConnectionAsync(config);
            return Ok(status);
        }

        [HttpGet("database-truncation")]
        public async Task<IActionResult> GetDatabaseTruncationConfigAsync()
        {
            var config = await settingsService.GetDatabaseTruncationConfigAsync().ConfigureAwait(false);
            return Ok(config);
        }

        /// <summary>
        /// With ApiController, the complex config parameter is bound from the request body.
        /// </summary>
        [HttpPut("database-truncation")]
        public async Task<IActionResult> SetDatabaseTruncationConfigAsync(LogDatabaseTruncationConfig config)
        {
            await settingsService.SetDatabaseTruncationConfigAsync(config).ConfigureAwait(false);
            return Ok();
        }

        /// <summary>
        /// Comma-joins the levels for logging only.
        /// </summary>
        private static string BuildLevelsString(string[] levels) => String.Join(",", levels);

        private async Task PopulateHeaderWithLevelCounts(IHeaderDictionary headers, DateTimeOffset? start, DateTimeOffset? end, string componentId, string[] deviceIds, string searchText)
        {
            // Counts are grouped by level and use the caller's filters without levels, skip or
            // take.
            var logCounts = await logDatabaseService.CountLogsByLevelAsync(start, end, componentId, deviceIds, searchText);

            // One header per known level is always written, and a level missing from the counts
            // gets "0". With counts {Error: 3}, the Error header is 3 and every other level header
            // is 0.
            foreach (var level in LogLevelString.AllLevels)
            {
                var headerCountName = LogLevelString.BuildLevelCountHeaderName(level);
                if (logCounts.ContainsKey(level))
                {
                    headers.Add(headerCountName, logCounts[level].ToString());
                }
                else
                {
                    headers.Add(headerCountName, "0");
                }
            }
        }

        private async Task ReadFilesFromRequestAsync(HttpRequest request)
        {
            // Repeats the multipart check, but here a failure throws FormatException instead of
            // returning a status code.
            if (!MultipartRequestHelper.IsMultipartContentType(request.ContentType))
            {
                var exception = new FormatException($"Invalid upload request. Expected Content-Type to be multipart");
                Log.Error(exception, "Invalid upload request");
                throw exception;
            }

            try
            {
                // The boundary is taken from the Content-Type header through the helper, with 70
                // given as its length argument.
                var boundary = MultipartRequestHelper.GetBoundary(MediaTypeHeaderValue.Parse(request.ContentType), 70);
                var reader = new MultipartReader(boundary, request.Body);
                MultipartSection section;

                // Sections are read one at a time from the request stream until the reader returns
                // null.
                while ((section = await reader.ReadNextSectionAsync().ConfigureAwait(false)) != null)
                {
                    // A section that fails the checks is skipped without failing the upload.
                    if (!IsValidMultipartSection(section, out var contentLength)) continue;

                    var stopwatch = new Stopwatch();
                    stopwatch.Start();
                    // The section body is handed over as a stream, and the processor finishes with
                    // it before the reader moves to the next section.
                    await uploadLogProcessor.ProcessAsync(section.Body).ConfigureAwait(false);
                    stopwatch.Stop();
                    Log.Debug($"Successfully processed {contentLength} byte file, took {stopwatch.ElapsedMilliseconds}ms");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Could not read multipart form file");
                // Rethrown after logging, so Upload's own catch turns it into a 500.
                throw;
            }
        }

        /// <summary>
        /// Accepts a section only if it has headers, a Content-Type of exactly
        /// application/octet-stream, and a Content-Length header.
        /// </summary>
        private bool IsValidMultipartSection(MultipartSection section, out string contentLength)
        {
            contentLength = null;

            if (section.Headers is null) return false;
            // This is a plain string comparison, so a Content-Type with parameters or different
            // letter case is rejected.
            if (section.Headers.GetValueOrDefault(HeaderNames.ContentType) != MediaTypeNames.Application.Octet) return false;
            if (!section.Headers.TryGetValue(HeaderNames.ContentLength, out var strContentLength)) return false;

            // The length is kept as text for the debug log only; it is not parsed or checked
            // against the body.
            contentLength = strContentLength.ToString();
            return true;
        }
    }
}
