/*
 * Exposes admin-only HTTP endpoints over the running process's log4net setup: listing file
 * appenders, listing loggers per hierarchy, and returning parsed entries from one appender's file.
 * The actions read LogManager's repositories directly. GetLogEntries resolves a name through
 * GetFileAppender, reads that file as CSV, reverses it so the last lines come first, applies
 * key:value filters and then truncates. Results are wrapped in already-completed tasks, so nothing
 * here runs asynchronously.
 */
namespace Dratavo.HelpDesk.Framework.RestApi.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security.Claims;
    using System.Threading.Tasks;
    using System.Web.Http;

    using CsvHelper;

    using log4net;
    using log4net.Appender;
    using log4net.Repository.Hierarchy;
    using log4net.Repository;

    using HelpDesk.Framework.Core;
    using Client.Models;
    using RestApi.Security;

    /// <summary>
    /// A role claim of Administrator is required for every route under logs.
    /// </summary>
    [RoutePrefix("logs")]
    [ClaimAuthorize(ClaimTypes.Role, "Administrator")]
    public class LogController : ApiController
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(LogController));

        [HttpGet]
        [Route("")]
        public Task<IEnumerable<LogDetails>> GetLogs()
        {
            Log.TraceBegin();

            var logNames = new List<LogDetails>();
            var repositoryCollection = LogManager.GetAllRepositories();
            foreach (var repository in repositoryCollection)
            {
                // Only file-based appenders are listed, since only they carry a File path that
                // GetLogEntries can read.
                var appenderCollection = repository.GetAppenders().OfType<FileAppender>();
                foreach (var appender in appenderCollection)
                {
                    logNames.Add(new LogDetails() { Name = appender.Name, File = appender.File });
                }
            }

            Log.TraceEnd();
            return Task.FromResult((IEnumerable<LogDetails>)logNames);
        }

        [HttpGet]
        [Route("loggers")]
        public Task<IEnumerable<LoggerDetails>> GetLoggers()
        {
            Log.TraceBegin();

            var loggers = new List<LoggerDetails>();
            // Only Hierarchy repositories expose a root logger and a logger list, so other
            // repository types are skipped here.
            var repositoryCollection = LogManager.GetAllRepositories().OfType<Hierarchy>();
            foreach (var repository in repositoryCollection)
            {
                // The root logger is added first for each hierarchy, ahead of its named loggers.
                loggers.Add(new LoggerDetails() { Name = repository.Root.Name, Additivity = repository.Root.Additivity });

                var loggerCollection = repository.GetCurrentLoggers().OfType<Logger>();
                foreach (var logger in loggerCollection)
                {
                    loggers.Add(new LoggerDetails() { Name = logger.Name, Additivity = logger.Additivity });
                }
            }

            Log.TraceEnd();
            return Task.FromResult((IEnumerable<LoggerDetails>) loggers);
        }

        [HttpGet]
        [Route("{logName}")]
        public Task<IEnumerable<dynamic>> GetLogEntries(string logName, int maxEntries = 1000, string filter = null)
        {
            Log.TraceBegin();

            var appender = GetFileAppender(logName);
            if (appender == null)
            {
                throw new NotFoundException("File Appender could not be found");
            }

            var logFileInfo = new FileInfo(appender.File);

            IEnumerable<dynamic> logEntries;
            // FileShare.ReadWrite lets the file be opened while the appender may still hold it
            // open for writing.
            using (var logReader = new StreamReader(logFileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            using (var csvReader = new CsvReader(logReader))
            {
                // Each CSV row becomes a dynamic record keyed by header. The rows are reversed so
                // the file's last lines come first, and ToList materializes them before the
                // readers are disposed.
                logEntries = csvReader.GetRecords<dynamic>().Reverse().ToList();
            }

            // filter eg. filter=k1:v1,k2:v2
            filter = (filter ?? string.Empty);
            // Example: "level:ERROR,thread:5" gives two filters. Each one wraps the sequence in
            // another Where, so an entry must match both to be kept.
            var filters = filter.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var filterEntry in filters)
            {
                var filterEntrySplit = filterEntry.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                // Entries such as "k:" or "a:b:c" split into one or three parts and are ignored
                // without error.
                if (filterEntrySplit.Length == 2)
                {
                    // These filters are deferred and run only when the returned sequence is
                    // enumerated. OfType drops any record that is not an ExpandoObject.
                    logEntries = logEntries.OfType<System.Dynamic.ExpandoObject>().Where(log =>
                    {
                        // NOTE: OfType<ExpandoObject> will not return null instances of ExpandoObject
                        var found = true;
                        // If the key is absent or the lookup throws one of the caught exceptions,
                        // found stays true, so the entry is kept rather than removed. Values are
                        // compared as strings with case-sensitive equality.
                        try
                        {
                            found = ((IDictionary<string, object>)log)[filterEntrySplit[0].ToString()].ToString() == filterEntrySplit[1].ToString();
                        }
                        catch (InvalidOperationException ex)
                        {
                            Log.Error("Could not find property, or failed to match values in a bad way for filter: " + filterEntry, ex);
                        }
                        catch (KeyNotFoundException ex)
                        {
                            Log.Error("Could not find property, or failed to match values in a bad way for filter: " + filterEntry, ex);
                        }
                        return found;
                    });
                }
            }
            // Truncation comes after filtering, so up to maxEntries matching entries are returned,
            // starting from the end of the file. A maxEntries of zero yields none.
            logEntries = logEntries.Take(maxEntries);

            Log.TraceEnd();
            return Task.FromResult(logEntries);
        }

        /// <summary>
        /// Scans every repository and returns the file appender whose name matches
        /// case-insensitively, or null if none does. The loop never stops early, so when several
        /// match, the last one visited wins.
        /// </summary>
        private static FileAppender GetFileAppender(string name)
        {
            Log.TraceBegin();

            FileAppender fileAppender = null;
            var repositoryCollection = LogManager.GetAllRepositories();
            foreach (var repository in repositoryCollection)
            {
                var appenderCollection = repository.GetAppenders().OfType<FileAppender>();
                foreach (var appender in appenderCollection)
                {
                    if (name.Equals(appender.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        fileAppender = appender;
                    }
                }
            }

            Log.TraceEnd();
            return fileAppender;
        }
    }
}
