/*
 * Exposes log4net's configuration and log file contents over REST to callers with the SystemAdmin
 * claim. GetLogs and GetLoggers walk every repository that log4net knows and flatten its file
 * appenders or loggers into lists. GetLogEntries resolves a file appender by name through
 * GetFileAppender, reads its file as CSV and returns the rows in reverse order, narrowed by
 * key:value filters and capped at maxEntries. Each request reads the log4net configuration and the
 * log file again; the static logger is the only state shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using Dratavo.HelpDesk.Framework.Client.Models;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.RestApi.Security;

namespace Dratavo.HelpDesk.Framework.SystemManagement.RestApi.Controllers
{
    /// <summary>
    /// Controller to serve logs over the REST API
    /// </summary>
    [ClaimAuthorize("SystemAdmin", "true")]
    [RoutePrefix("logs")]
    public class LogController : ApiController
    {
        /// <summary>
        /// Shared by all requests and used only to trace entry to and exit from each action.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(LogController));

        /// <summary>
        /// Retrieves all file appenders
        /// </summary>
        /// <returns>Collection of <see cref="LogDetails" /></returns>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Does not apply to api controllers")]
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Does not apply to api controllers")] 
        [HttpGet]
        [Route("")]
        public Task<IEnumerable<LogDetails>> GetLogs()
        {
            Log.TraceBegin();
            var logs = new List<LogDetails>();

            // Every repository is visited, so an appender that is configured in several
            // repositories is listed once per repository. Only FileAppender and its subclasses,
            // such as RollingFileAppender, are included.
            foreach (var repository in log4net.LogManager.GetAllRepositories())
            {
                foreach (var fileAppender in repository.GetAppenders().OfType<FileAppender>())
                {
                    logs.Add(new LogDetails
                    {
                        Name = fileAppender.Name,
                        File = fileAppender.File
                    });
                }
            }
            Log.TraceEnd();
            return Task.FromResult((IEnumerable<LogDetails>)logs);
        }

        /// <summary>
        /// Retrieves all loggers
        /// </summary>
        /// <returns>Collection of <see cref="LoggerDetails" /></returns>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Necessary for web api methods")]
        [HttpGet]
        [Route("loggers")]
        public Task<IEnumerable<LoggerDetails>> GetLoggers()
        {
            Log.TraceBegin();
            var loggers = new List<LoggerDetails>();

            foreach (var hierarchy in LogManager.GetAllRepositories().OfType<Hierarchy>())
            {
                // The root logger of each hierarchy is added explicitly, ahead of its named
                // loggers.
                loggers.Add(new LoggerDetails{Name = hierarchy.Root.Name, Additivity = hierarchy.Root.Additivity});
                foreach (var logger in hierarchy.GetCurrentLoggers().OfType<Logger>())
                {
                    loggers.Add(new LoggerDetails {Name = logger.Name, Additivity = logger.Additivity});
                }
            }
            Log.TraceEnd();
            return Task.FromResult((IEnumerable<LoggerDetails>)loggers);
        }

        /// <summary>
        /// Retrieves log entries of the specified appender.
        /// NOTE: adding 'debug' to the filter will cause file to take longer to load as there can be over 80k records in a day!
        /// </summary>
        /// <param name="logName">Name of the required appender.</param>
        /// <param name="maxEntries">The maximum entries to return. Key:maxEntries. Default is 1000.</param>
        /// <param name="filter">Filter for entries.</param>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Necessary for web api methods")]
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "Necessary for Controller Asynchronous Behavior")]
        [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "Appender", Justification = "Appender is an acceptable term")]
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "Required for routing")]
        [HttpGet]
        [Route("{logName}")]
        public Task<IEnumerable<dynamic>> GetLogEntries(string logName, int maxEntries = 1000, string filter = null)
        {
            // Traversal, file opening, row reading and reversing happen eagerly, and the file is
            // closed again; filtering runs lazily when the result is enumerated during response
            // serialization.
            Log.TraceBegin();
            var fileAppender = GetFileAppender(logName);
            // GetFileAppender matches names case-insensitively and returns null when no repository
            // has a match.
            if (fileAppender == null)
            {
                throw new NotFoundException("File Appender could not be found");
            }

            var fileInfo = new FileInfo(fileAppender.File);
            IEnumerable<dynamic> records;
            // FileShare.ReadWrite lets the read proceed while log4net still holds the file open
            // for writing.
            using (var logReader = new StreamReader(fileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            using (var csv = new CsvHelper.CsvReader(logReader))
            {
                // ToList forces every row into memory before the using blocks dispose the reader.
                // Without it, enumeration would run later against a closed stream. Reverse puts
                // the last-written rows first, and each row is an ExpandoObject keyed by the CSV
                // header.
                records = csv.GetRecords<dynamic>().Reverse().ToList();
            }
            filter = filter ?? string.Empty;
            // The filter is a comma-separated list of key:value pairs such as
            // "level:ERROR,logger:Main". Each valid pair adds another Where, so rows must match
            // all pairs. A pair that does not split into exactly two parts, such as "level",
            // "level:" or "a:b:c", is ignored.
            var filterEntries = filter.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var filterEntry in filterEntries)
            {
                var filterEntrySplit = filterEntry.Split(new[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
                if (filterEntrySplit.Length == 2)
                {
                    // cast each row as a dictionary, search for key, check value matches
                    records = records.OfType<ExpandoObject>().Where(log =>
                    {
                        var valuesAreEqual = true;
                        try
                        {
                            // The column's value is converted to a string and compared with
                            // ordinal string equality.
                            valuesAreEqual = ((IDictionary<string, object>)log)[filterEntrySplit[0].ToString()].ToString() == filterEntrySplit[1].ToString();
                        }
                        catch (InvalidOperationException e)
                        {
                            Log.Error("Could not find property, or failed to match values in a bad way for filter: " + filterEntry, e);
                        }
                        catch (KeyNotFoundException e)
                        {
                            Log.Error("Could not find property, or failed to match values in a bad way for filter: " + filterEntry, e);
                        }
                        // A row that lacks the filter's key is logged and kept, because
                        // valuesAreEqual stays true. With "level:ERROR", a row that has no level
                        // column passes, but a row whose level is INFO is dropped.
                        return valuesAreEqual;
                    });
                }
            }

            // Take runs after the filters, so maxEntries counts matching rows. If 5000 rows match
            // and maxEntries is 1000, the 1000 rows nearest the end of the file are returned; zero
            // or a negative value gives an empty result.
            records = records.Take(maxEntries);
            Log.TraceEnd();
            return Task.FromResult(records);
        }

        /// <summary>
        /// The loop never breaks, so when several appenders share the name (ignoring case), the
        /// last one visited is returned.
        /// </summary>
        private static FileAppender GetFileAppender(string name)
        {
            Log.TraceBegin();
            FileAppender fileAppender = null;
            foreach (var repository in log4net.LogManager.GetAllRepositories())
            {
                foreach (var appender in repository.GetAppenders().OfType<FileAppender>())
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
