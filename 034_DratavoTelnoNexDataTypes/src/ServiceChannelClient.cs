/*
 * Wraps a service channel proxy of type T and ties it to one server entry in a shared
 * ServerConnectionManager. Start registers the server, subscribes to the manager's connection
 * event, and installs a hook that the proxy calls when it lacks a usable connection. Close and
 * Dispose remove the server again. The parameterless constructor only creates the channel, so
 * Start must run before the proxy can reach a server. Because the manager is shared, OnConnected
 * filters its events down to this client's server id.
 */
using Dratavo.Comm.Protocol;
using System;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.TelnoNex.DataTypes
{
#pragma warning disable S3260
    public sealed class ServiceChannelClient<T> : IDisposable
        where T : class
    {
        #region Fields

        private ServerConnectionManager _manager;

        private int _serverId;

        #endregion

        #region Constructors

        public ServiceChannelClient()
        {
            Service = ServiceChannelFactory.CreateChannel<T>(null, false);
        }

        public ServiceChannelClient(ServerConnectionManager connectionManager, int serverId, string host, int port)
            : this(connectionManager, serverId, new[] { (host, port) })
        {
        }

        /// <summary>
        /// Uses the local certificate from the manager's environment configuration as the client
        /// certificate.
        /// </summary>
        public ServiceChannelClient(ServerConnectionManager connectionManager, int serverId, (string host, int port)[] addresses)
            : this(connectionManager, serverId, addresses, connectionManager.Environment.Configuration.LocalCertificate)
        {
        }

        public ServiceChannelClient(ServerConnectionManager connectionManager, int serverId, (string host, int port)[] addresses, X509Certificate clientCertificate)
        {
            Service = ServiceChannelFactory.CreateChannel<T>(null, false);
            Start(connectionManager, serverId, addresses, clientCertificate);
        }

        #endregion

        #region Properties

        public T Service { get; }

        public ServiceChannelFactory.Proxy Proxy => Service as ServiceChannelFactory.Proxy;

        public bool WaitForConnection { get; set; }

        public Action OnNewConnection { get; set; }

        public Func<bool> OnNoConnection { get; set; }

        #endregion

        #region Methods

        public void Start(ServerConnectionManager connectionManager, int serverId, (string host, int port)[] addresses, X509Certificate clientCertificate)
        {
            // Closing first removes any earlier server entry, so a repeated Start call replaces
            // the previous registration.
            Close();

            _manager = connectionManager ?? throw new ArgumentNullException(nameof(connectionManager));
            _serverId = serverId;
            _manager.OnConnected += OnConnected;
            connectionManager.AddServer(serverId, string.Empty, addresses, clientCertificate);

            var proxy = Service as ServiceChannelFactory.Proxy;
            proxy.BinaryPayload = true;

            // On each call the hook refreshes the proxy's connection from the manager. It returns
            // true when the link is connected; otherwise it defers to the OnNoConnection property,
            // and it throws InvalidOperationException when that property is unset.
            proxy.OnNoConnection = () =>
            {
                proxy.Connection = connectionManager.GetConnection(serverId);

                if (WaitForConnection && proxy.Connection?.DataLink?.IsConnected != true)
                {
                    // With WaitForConnection set, this blocks the calling thread for up to the
                    // proxy timeout, then looks up the connection again.
                    connectionManager.GetConnectionAsync(serverId)?.Wait(proxy.TimeoutMilliseconds);
                    proxy.Connection = connectionManager.GetConnection(serverId);
                }

                return proxy.Connection?.DataLink?.IsConnected == true
                    || (OnNoConnection ?? throw new InvalidOperationException($"No connection to server {serverId}.")).Invoke();
            };
        }

        public void Close()
        {
            // The handler is detached only when the manager reports that it removed the server.
            if (_manager?.RemoveServer(_serverId) == true)
            {
                _manager.OnConnected -= OnConnected;
            }
        }

        public void Dispose()
        {
            Close();
        }

        private void OnConnected(object sender, ICommConnection? connection)
        {
            if (OnNewConnection != null && connection != null && _manager!.GetServerIdByConnection(connection.DataLink) == _serverId)
            {
                OnNewConnection();
            }
        }

        #endregion
    }
#pragma warning restore S3260
}
