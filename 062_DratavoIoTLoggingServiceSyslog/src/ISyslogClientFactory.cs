using Dratavo.IoT.Common.Logging;
using SyslogNet.Client.Serialization;
using SyslogNet.Client.Transport;

namespace Dratavo.IoT.LoggingService.Syslog;

/// <summary>
/// Interface for creating syslog message sender and serializer instances.
/// </summary>
public interface ISyslogClientFactory
{
    /// <summary>
    /// Creates a syslog client for sending the syslog message to the given host using the given protocol, port and format.
    /// </summary>
    /// <param name="config">The configuration for the syslog client.</param>
    /// <returns>The connection status together with the sender and serializer, if any.</returns>
    (SyslogConnectionStatus Status, ISyslogMessageSender? Sender, ISyslogMessageSerializer? Serializer) CreateSyslogConnection(SyslogConfig config);
}
