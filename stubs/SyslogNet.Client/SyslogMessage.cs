// Stands in for SyslogNet.Client's SyslogMessage, Facility, Severity and StructuredDataElement:
// one syslog message with the header fields both RFC 5424 and RFC 3164 carry.
using System;

namespace SyslogNet.Client
{
    /// <summary>Syslog facility (RFC 5424 section 6.2.1); only the codes callers use.</summary>
    public enum Facility
    {
        UserLevelMessages = 1,
    }

    /// <summary>Syslog severity (RFC 5424 section 6.2.1); only the codes callers use.</summary>
    public enum Severity
    {
        Emergency = 0,
        Error = 3,
        Warning = 4,
        Notice = 5,
        Informational = 6,
        Debug = 7,
    }

    /// <summary>An RFC 5424 SD-ELEMENT; callers pass none, so it carries no parameters here.</summary>
    public class StructuredDataElement
    {
    }

    public class SyslogMessage
    {
        public SyslogMessage(DateTimeOffset? dateTimeOffset, Facility facility, Severity severity, string hostName,
            string appName, string procId, string msgId, string message, params StructuredDataElement[] structuredDataElements)
        {
            DateTimeOffset = dateTimeOffset;
            Facility = facility;
            Severity = severity;
            HostName = hostName;
            AppName = appName;
            ProcId = procId;
            MsgId = msgId;
            Message = message;
            StructuredDataElements = structuredDataElements ?? Array.Empty<StructuredDataElement>();
        }

        public DateTimeOffset? DateTimeOffset { get; }
        public Facility Facility { get; }
        public Severity Severity { get; }
        public string HostName { get; }
        public string AppName { get; }
        public string ProcId { get; }
        public string MsgId { get; }
        public string Message { get; }
        public StructuredDataElement[] StructuredDataElements { get; }

        /// <summary>PRI value: facility * 8 + severity.</summary>
        internal int Priority => (int)Facility * 8 + (int)Severity;
    }
}
