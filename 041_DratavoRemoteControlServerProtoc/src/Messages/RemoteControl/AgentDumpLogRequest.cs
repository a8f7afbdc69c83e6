/*
 * Request for an agent log dump. After the base dump-type byte, only the by-list dump type adds
 * more: an Int32 count, then that many strings naming log categories.
 */
using System.Collections.Generic;
using Dratavo.Comm.Protocol;

namespace Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl
{
    public class AgentDumpLogRequest : AgentDumpLogBaseMessage
    {
        public IList<string> Categories { get; set; }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            base.DeserializePayload(reader);

            if (DumpType == DumpLogMessageTypes.MCDebugReportByList)
            {
                // A count of zero or less leaves Categories as an empty list. For other dump types
                // Categories is left as it was.
                var n = reader.ReadInt32();
                Categories = new List<string>();

                for (int i = 0; i < n; i++)
                {
                    Categories.Add(reader.ReadDratavoString());
                }
            }
        }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            // Categories are written only for the by-list type, matching the reader.
            base.SerializePayload(writer);

            if (DumpType == DumpLogMessageTypes.MCDebugReportByList)
            {
                // A null list goes out as count 0, which the reader turns into an empty list
                // rather than null.
                var n = Categories == null ? 0 : Categories.Count;
                writer.Write(n);

                for (int i = 0; i < n; i++)
                {
                    writer.WriteDratavoString(Categories[i]);
                }
            }
        }
    }
}
