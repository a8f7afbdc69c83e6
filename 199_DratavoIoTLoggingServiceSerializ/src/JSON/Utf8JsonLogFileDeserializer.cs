/*
 * Parses a newline-delimited buffer into log entries, one JSON object per line, using Utf8Json's
 * default settings. Every line is parsed before the method returns. Any exception from any line,
 * not only JSON errors, fails the whole call as a ParsingException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.IoT.LoggingService.Models;
using Dratavo.IoT.LoggingService.Serialization.Exceptions;
using Utf8Json;

namespace Dratavo.IoT.LoggingService.Serialization.JSON
{
    public class Utf8JsonLogFileDeserializer : ILogFileDeserializer
    {
        public List<SerializableLogEntry> DeserializeLogFile(string wholeLogString)
        {
            var seperatedLogString = wholeLogString.Split(new[] {Environment.NewLine}, StringSplitOptions.RemoveEmptyEntries);
            // ToList forces every line to be parsed here, so a failure is thrown from this method
            // rather than later during enumeration.
            List<SerializableLogEntry> deserializedLogEntries = seperatedLogString.Select(
                                                                                       jsonedLogEntryString =>
                                                                                           DeserializeFromJsonedLogEntryString(jsonedLogEntryString))
                                                                                  .ToList();

            return deserializedLogEntries;
        }

        private SerializableLogEntry DeserializeFromJsonedLogEntryString(string jsonedLogEntryString)
        {
            try
            {
                // Uses Utf8Json's default resolver with no custom settings.
                return JsonSerializer.Deserialize<SerializableLogEntry>(jsonedLogEntryString);
            }
            catch (Exception e)
            {
                // Catches every exception type, so an error from one line becomes a
                // ParsingException for the whole file.
                throw new ParsingException("Failed to parse JSON log file", e);
            }
        }
    }
}
