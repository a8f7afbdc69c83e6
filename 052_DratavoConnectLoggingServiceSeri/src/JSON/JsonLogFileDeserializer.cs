/*
 * Reads a buffer of log entries stored one JSON object per line and returns them in file order.
 * Parsing uses Newtonsoft with shared settings that skip unknown JSON members and read dates as
 * DateTimeOffset. If any line fails to parse, the whole call fails with a ParsingException.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Dratavo.Connect.LoggingService.Models;
using Dratavo.Connect.LoggingService.Serialization.Exceptions;

namespace Dratavo.Connect.LoggingService.Serialization.JSON
{
    public class JsonLogFileDeserializer : ILogFileDeserializer
    {
        private static readonly JsonSerializerSettings JsonSerializerSettings = new JsonSerializerSettings
        {
            MissingMemberHandling = MissingMemberHandling.Ignore,
            NullValueHandling = NullValueHandling.Include,
            DateParseHandling = DateParseHandling.DateTimeOffset
        };

        public List<SerializableLogEntry> DeserializeLogFile(string wholeLogString)
        {
            // Only Environment.NewLine separates entries, and RemoveEmptyEntries drops blank
            // lines, so "a" + NewLine + NewLine + "b" yields two entries.
            var seperatedLogString = wholeLogString.Split(new[] {Environment.NewLine}, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                var deserializedLogEntries = new List<SerializableLogEntry>(seperatedLogString.Length);
                foreach (var jsonedLogEntry in seperatedLogString)
                {
                    // A line holding the JSON literal null comes back as a null entry and is added
                    // as it is.
                    SerializableLogEntry deserializedLogEntry = JsonConvert.DeserializeObject<SerializableLogEntry>(jsonedLogEntry, JsonSerializerSettings);
                    deserializedLogEntries.Add(deserializedLogEntry);
                }

                return deserializedLogEntries;
            }
            catch (JsonException e)
            {
                // One bad line aborts the whole file, and no partial list is returned.
                throw new ParsingException("Failed to parse JSON log file", e);
            }
        }
    }
}
