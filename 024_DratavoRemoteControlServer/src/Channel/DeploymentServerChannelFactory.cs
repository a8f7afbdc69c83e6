using System;
using System.IO;
using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using Dratavo.Comm.Protocol.RemoteControl;
using Dratavo.RemoteControl.Server.Core;
using Dratavo.RemoteControl.Server.Protocol;
using Dratavo.RemoteControl.Server.Protocol.Messages.ValraNix;
using Dratavo.TelnoNex.DeploymentServer;
using Log = log4net.LogManager;
using ILog = log4net.ILog;

namespace Dratavo.RemoteControl.Channel.DeploymentServer
{
    /// <summary>
    /// Opens the channel of a session to its device host (a deployment server).
    /// </summary>
    public interface IDeploymentServerChannelFactory
    {
        IChannel CreateChannel(IMessageRouter router, string[] hosts, string accessToken);
    }

    /// <summary>
    /// Takes a comm connection to the first host of the list that answers.
    /// </summary>
    public sealed class DeploymentServerChannelFactory : IDeploymentServerChannelFactory
    {
        private static readonly ILog _logger = Log.GetLogger(typeof(DeploymentServerChannelFactory));
        private readonly ConnectionManager _connectionManager;

        public DeploymentServerChannelFactory(ConnectionManager connectionManager)
        {
            _connectionManager = connectionManager ?? throw new ArgumentNullException(nameof(connectionManager));
        }

        public IChannel CreateChannel(IMessageRouter router, string[] hosts, string accessToken)
        {
            // A null host list counts as empty, so nothing is tried and the method returns null.
            foreach (var host in hosts ?? Array.Empty<string>())
            {
                try
                {
                    // The net.tcp scheme only lets Uri split a "host:port" entry into Host and
                    // Port. Trim drops spaces around list entries.
                    var address = new UriBuilder(Uri.UriSchemeNetTcp + "://" + host.Trim()).Uri;
                    // This blocks the calling thread until the connection manager answers. An
                    // exception here only skips to the next host.
                    var connection = _connectionManager.TakeAsync(address.Host, address.Port).GetAwaiter().GetResult();
                    // A connection returned without a connected data link is not used, and the
                    // next host is tried.
                    if (connection?.DataLink?.IsConnected == true)
                    {
                        return new DeploymentServerChannel(router, connection, accessToken);
                    }
                }
                catch (Exception ex)
                {
                    // Only the message is logged, and the loop goes on, so one failing host never
                    // ends the search.
                    _logger.Error($"CreateChannel: Error connecting {host}: {ex.Message}");
                }
            }
            // Null means no host in the list gave a live connection, and callers must handle it.
            return null;
        }
    }

    /// <summary>
    /// Channel to a device host over a comm connection: pocket messages travel as raw frames beside the comm
    /// messages, so the channel takes the frames it knows and leaves the rest to the comm protocol.
    /// </summary>
    public sealed class DeploymentServerChannel : IChannel, IProtocolHandler
    {
        private readonly IMessageRouter _router;
        private readonly ICommConnection _connection;
        private readonly PocketCommMessageHandler _pocketCommMessageHandler = new PocketCommMessageHandler();
        private readonly ValraNixMessageHandler _valraNixMessageHandler = new ValraNixMessageHandler();

        public DeploymentServerChannel(IMessageRouter router, ICommConnection connection, string accessToken)
        {
            _router = router ?? throw new ArgumentNullException(nameof(router));
            _connection = connection ?? throw new ArgumentNullException(nameof(connection));
            AccessToken = accessToken;
        }

        public ChannelType Type => ChannelType.Device;

        public string AccessToken { get; }

        public void Send(Message message) => _connection.Send(message);

        public void Send(PocketMessage message)
        {
            using MemoryStream serialized = message is PocketCommMsg pocketCommMsg
                ? _pocketCommMessageHandler.Encode(pocketCommMsg, false)
                : message.Serialize();
            // GetBuffer returns the whole backing array, which can be longer than the data, so the
            // stream length bounds the write.
            _connection.DataLink.Send(serialized.GetBuffer(), 0, (int)serialized.Length);
        }

        /// <summary>
        /// From here on, incoming frames reach Process before anything else on this data link.
        /// </summary>
        public void Open() => _connection.DataLink.CustomProtocol = this;

        public void Close()
        {
            // Only the channel that is still the data link's protocol detaches it and disconnects.
            // A channel already replaced leaves the connection alone.
            if (_connection.DataLink.CustomProtocol == this)
            {
                _connection.DataLink.CustomProtocol = null;
                _connection.Disconnect();
            }
        }

        public void OnConnected(IConnection connection)
        {
        }

        public void OnClosed(IConnection connection) => _router.ChannelDisconnected(this);

        public bool Process(IConnection connection, Stream stream)
        {
            int signature = PocketMessage.GetMessageInfo(stream, out int length, out _);
            if (signature != PocketCommMsg.PocketCommMessageSignature && signature != ValraNixMessage.ValraNixMessageSignature)
            {
                // False hands the frame back to the comm protocol.
                return false;
            }
            if (length > stream.Length - stream.Position)
            {
                // The whole frame has not arrived yet. True keeps it from the comm protocol, and
                // nothing is decoded.
                return true;
            }

            if (signature == PocketCommMsg.PocketCommMessageSignature)
            {
                if (_pocketCommMessageHandler.Decode(stream, false, out PocketCommMsg message) && message != null)
                {
                    // The message is disposed as soon as Route returns, so the router must not
                    // keep it.
                    using (message)
                    {
                        _router.Route(message, this);
                    }
                }
            }
            else if (_valraNixMessageHandler.Decode(stream, false, out ValraNixMessage message) && message != null)
            {
                using (message)
                {
                    _router.Route(message, this);
                }
            }
            return true;
        }

        public override string ToString() => $"DeploymentServerChannel[{_connection.DataLink}]";
    }
}
