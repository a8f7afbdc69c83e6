/*
 * Declares the factory that turns a syslog configuration into a connection status plus an optional
 * sender and a serializer.
 */
using Dratavo.Connect.Common.Logging;
using SyslogNet.Client.Serialization;
using SyslogNet.Client.Transport;

namespace Dratavo.Connect.LoggingService.Syslog
{
    public interface ISyslogClientFactory
    {
        (SyslogConnectionStatus, ISyslogMessageSender?, ISyslogMessageSerializer?) CreateSyslogConnection(
            SyslogConfig config);
    }
}
