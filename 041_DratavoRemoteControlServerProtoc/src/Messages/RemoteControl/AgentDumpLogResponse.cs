/*
 * Response to an agent log dump. Its payload after the dump-type byte depends on that type. The
 * two debug-report types carry an optional file path on the agent, and the query type carries a
 * count followed by category names. AgentDebugFile carries nothing more. Serialization writes the
 * same layouts, so each type round-trips.
 */
using System;
using System.Collections.Generic;
using Dratavo.Comm.Protocol;
using log4net;
using System.IO;

namespace Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl
{
    public class AgentDumpLogResponse : AgentDumpLogBaseMessage
    {
        /// <summary>
        /// Used only to note at debug level that the file path was absent.
        /// </summary>
        private static readonly ILog s_log = LogManager.GetLogger(typeof(AgentDumpLogResponse));
        public string FilePathOnAgent { get; set; }

        public IList<string> Categories { get; set; }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            base.DeserializePayload(reader);

            // Dump types not listed match no case, so only the type byte is read for them.
            switch (DumpType)
            {
                case DumpLogMessageTypes.MCDebugReport:
                case DumpLogMessageTypes.MCDebugReportByList:                      
                    {
                        try
                        {
                            // If the stream ends before the path, the exception is logged and
                            // FilePathOnAgent stays null. A missing path is therefore treated as
                            // an empty result, not an error.
                            FilePathOnAgent = reader.ReadDratavoString();
                        }
                        catch (EndOfStreamException ex)
                        { //would happen in case of empty logs                            
                            s_log.Debug("FilePathOnAgent missing. This is usually because there were no log files associated with the log categories requested", ex);
                        }
                    }
                    break;
                case DumpLogMessageTypes.MCDebugReportQuery:
                    {                                                
                        // An Int32 count comes first, then that many strings. A count of zero or
                        // less gives an empty list.
                        var n = reader.ReadInt32();
                        Categories = new List<string>();
                        for (var i = 0; i < n; i++)
                        {
                            Categories.Add(reader.ReadDratavoString());
                        }
                    }
                    break;
                // This type has no fields beyond the dump-type byte.
                case DumpLogMessageTypes.AgentDebugFile:
                    break;
            }
        }

        /// <summary>
        /// Writes the type byte itself instead of calling the base, which gives the same
        /// single-byte layout.
        /// </summary>
        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            // The dump type is written as a single byte, matching the reader.
            writer.Write((byte) DumpType);

            switch (DumpType)
            {
                case DumpLogMessageTypes.MCDebugReport:
                case DumpLogMessageTypes.MCDebugReportByList:
                    // A null path writes nothing. On the receiving side the reader hits end of
                    // stream and maps that back to a null path.
                    if (FilePathOnAgent != null)
                        writer.WriteDratavoString(FilePathOnAgent);
                    break;
                case DumpLogMessageTypes.MCDebugReportQuery:
                    // A null list is sent as count 0 with no strings, so it comes back as an empty
                    // list.
                    writer.Write(Categories == null ? 0 : Categories.Count);
                    if (Categories != null)
                    {
                        foreach (var category in Categories)
                            writer.WriteDratavoString(category);
                    }
                    break;
                case DumpLogMessageTypes.AgentDebugFile:
                    break;
            }
        }
    }
}
