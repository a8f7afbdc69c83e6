/*
 * Turns a log file's text back into a list of log entries, reading each line as one JSON object.
 * Lines are parsed in order with shared settings. The first line that fails to parse stops the
 * call, is logged and is rethrown as ParsingException, so no partial list is returned.
 */
using System;
using System.Collections.Generic;
using log4net;
using Newtonsoft.Json;
using Dratavo.Connect.LoggingService.Models;
using Dratavo.Connect.LoggingService.Serialization.Exceptions;

namespace Dratavo.Connect.LoggingService.Serialization.JSON
{
    /// <summary>
    /// Implementation of ILogFileDeserializer which is based on Newtonsoft (JSON .NET) library.
    /// </summary>
    public class NewtonsoftJsonLogFileDeserializer : ILogFileDeserializer
    {
        private const string ParseJsonError = "Failed to parse log message JSON";

        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Unknown JSON properties are ignored, and dates are read as DateTimeOffset so their UTC
        /// offset is kept.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSerializerSettings = new JsonSerializerSettings
        {
            MissingMemberHandling = MissingMemberHandling.Ignore,
            NullValueHandling = NullValueHandling.Include,
            DateParseHandling = DateParseHandling.DateTimeOffset
        };

        /// <summary>
        /// Deserializes contents of the log file into corresponding .NET types.
        /// </summary>
        public List<SerializableLogEntry> DeserializeLogFile(string wholeLogString)
        {
            // Splits only on the current platform's newline sequence; blank lines are dropped, so
            // empty input gives an empty list.
            var perLineLog = wholeLogString.Split(new[] {Environment.NewLine}, StringSplitOptions.RemoveEmptyEntries);

            try
            {
                var logEntries = new List<SerializableLogEntry>(perLineLog.Length);

                foreach (var entry in perLineLog)
                {
                    var logEntry = JsonConvert.DeserializeObject<SerializableLogEntry>(entry, JsonSerializerSettings);

                    logEntries.Add(logEntry);
                }

                return logEntries;
            }
            catch (JsonException e)
            {
                Log.Error(ParseJsonError, e);
                // The JsonException is kept as the inner exception.
                throw new ParsingException(ParseJsonError, e);
            }
        }
    }
}
