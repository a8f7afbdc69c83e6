using System.Reflection;
using Serilog;
using Dratavo.Connect.Common.Logging;
using SyslogNet.Client.Serialization;
using SyslogNet.Client.Transport;

namespace Dratavo.Connect.LoggingService.Syslog
{
    /// <summary>
    ///     This class constructs a syslog message sender and syslog message serializer.
    /// </summary>
    public class SyslogClientFactory : ISyslogClientFactory
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        ///     Attempt to initialize a syslog sender and serializer.
        /// </summary>
        /// <param name="config">The syslog configuration with the protocol, server address, port and message format.</param>
        /// <returns>
        ///     The connection status, the syslog sender if initialized successfully, and the serializer.
        /// </returns>
        public (SyslogConnectionStatus, ISyslogMessageSender?, ISyslogMessageSerializer) CreateSyslogConnection(
            SyslogConfig config)
        {
            //Message format
            ISyslogMessageSerializer serializer = new SyslogRfc5424MessageSerializer();
            // The serializer is always returned, even when the sender could not be created, so
            // callers never get a null serializer from this method.
            if (config.SyslogMessageFormat == SyslogMessageFormat.RFC_3164)
            {
                serializer = new SyslogRfc3164MessageSerializer();
            }

            // Sender constructors may connect immediately, so connection and TLS handshake errors
            // surface here rather than on the first send.
            try
            {
                //Transport protocol
                ISyslogMessageSender sender;
                switch (config.SyslogProtocol)
                {
                    case SyslogProtocol.SECURE_TCP:
                        // The third argument is a timeout in milliseconds; the fourth is passed as
                        // false, unlike the TCP sender's true.
                        sender = new SyslogEncryptedTcpSender(config.ServerAddress,
                            config.ServerPort,
                            5000,
                            false);
                        break;
                    case SyslogProtocol.TCP:
                        sender = new SyslogTcpSender(config.ServerAddress, config.ServerPort, true);
                        break;
                    case SyslogProtocol.UDP:
                        sender = new SyslogUdpSender(config.ServerAddress, config.ServerPort);
                        break;
                    default:
                        // An unknown protocol is reported as ConfigError, not as a
                        // separate protocol status; callers compare only against Connected.
                        return (SyslogConnectionStatus.ConfigError, null, serializer);
                }

                return (SyslogConnectionStatus.Connected, sender, serializer);
            }
            catch (Exception ex) when (ex is System.Security.Authentication.AuthenticationException
                                       or System.Security.SecurityException)
            {
                // TLS failures often carry the useful detail in the inner exception, so both
                // messages are logged.
                Log.Warning("Syslog connection failed: {ExMessage} - {InnerExceptionMessage}",
                    ex.Message,
                    ex.InnerException?.Message);

                return (SyslogConnectionStatus.TlsHandshakeError, null, serializer);
            }
            catch (Exception ex)
            {
                Log.Warning("Syslog connection failed: {ExMessage}", ex.Message);

                // Any other failure, such as an unresolvable host or refused port, is reported as
                // Disconnected without rethrowing.
                return (SyslogConnectionStatus.Disconnected, null, serializer);
            }
        }
    }
}
