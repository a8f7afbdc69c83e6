/*
 * Keeps client connections to a set of servers identified by integer ids, starting to connect as
 * soon as a server is added and reconnecting after failed attempts and closed links. Each server
 * is held by a private ServerConnection with a connect delegate that tries the server's addresses
 * in order. An interlocked flag lets only one attempt chain run per server, and failed attempts
 * are retried after a delay that can double. Start subscribes to the protocol's connection-closed
 * event, and links maps each established data link back to its server id, so a close raises
 * OnDisconnected and starts a new attempt. Stop and Dispose mark every server stopped, disconnect
 * it and clear the set.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Comm.Protocol
{
    public class ServerConnectionManager : IDisposable
    {
        /// <summary>
        /// Default for TimeoutMilliseconds, handed to every Environment.ConnectAsync call.
        /// </summary>
        private const int DefaultTimeoutMilliseconds = 10 * 1000;
        /// <summary>
        /// Base retry delay, later shifted left by the backoff step in ServerConnection.
        /// </summary>
        private const int DefaultDelayMilliseconds = 10 * 1000;

        /// <summary>
        /// Set only when the manager builds its own environment, so Start and Stop call Setup and
        /// Cleanup on an environment it created and leave a caller-supplied one alone.
        /// </summary>
        private readonly CommEnvironment environment;
        /// <summary>
        /// Non-null only for the handler created here; Start, Stop and Dispose drive it, while a
        /// handler from a supplied environment is left to its owner.
        /// </summary>
        private readonly MessageProtocolHandler disposableProtocol;
        private readonly ConcurrentDictionary<int, ServerConnection> servers
            = new ConcurrentDictionary<int, ServerConnection>();
        /// <summary>
        /// Filled when an address connects and emptied when its link closes, so OnClosed and
        /// GetServerIdByConnection can find the server a link belongs to.
        /// </summary>
        private readonly ConcurrentDictionary<IConnection, int> links = new ConcurrentDictionary<IConnection, int>();

        public ServerConnectionManager() : this(null)
        {
        }

        public ServerConnectionManager(CommEnvironment environment)
        {
            // Without a supplied environment, builds one with SSL on and a dedicated protocol
            // handler whose queue runs from one thread up to one per processor.
            if(environment == null)
            {
                environment = this.environment = new CommEnvironment();

                environment.Configuration.Ssl = true;
                environment.Configuration.Protocol = disposableProtocol = new MessageProtocolHandler()
                {
                    Name = "serv-conn"
                };

                disposableProtocol.Queue.MinThreads = 1;
                disposableProtocol.Queue.MaxThreads = System.Environment.ProcessorCount;
                disposableProtocol.Queue.MaxBurstThreads = System.Environment.ProcessorCount;
            }

            Environment = environment;
            // A supplied environment whose protocol is missing or not a MessageProtocolHandler
            // throws ArgumentException.
            Protocol = environment?.Configuration?.Protocol as MessageProtocolHandler
                ?? throw new ArgumentException("environment doesn't have a valid protocol handler");
        }

        public bool SecureConnectionOnly { get; set; } = true;
        public CommEnvironment Environment { get; }
        public MessageProtocolHandler Protocol { get; }
        public int TimeoutMilliseconds { get; set; } = DefaultTimeoutMilliseconds;
        public int DelayMilliseconds { get; set; } = DefaultDelayMilliseconds;
        public int DelayMaxIncrementTimes { get; set; }
        /// <summary>
        /// Without a queue this is the default token, which never cancels, so retries go on until
        /// the server is stopped.
        /// </summary>
        public CancellationToken CancellationToken => Protocol.Queue?.Cancellation ?? default;

        public event EventHandler<ICommConnection> OnConnected;
        public event EventHandler<ICommConnection> OnDisconnected;

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Start()
        {
            // Closed links only trigger reconnection between Start and Stop, although AddServer
            // already starts connecting before Start.
            environment?.Setup();

            Protocol.OnConnectionClosed += OnClosed;

            disposableProtocol?.Start();
        }

        public void Stop() {
            Protocol.OnConnectionClosed -= OnClosed;

            disposableProtocol?.Stop();

            // Stopped is set before Disconnect so an attempt still in flight drops its result
            // instead of keeping a connection.
            foreach(var keyServer in servers)
            {
                keyServer.Value.Stopped = true;
                keyServer.Value.Connection?.Disconnect();
            }

            servers.Clear();

            environment?.Cleanup();
        }

        public void AddServer(int id, string name, string host, int port) => AddServer(id, name,
            new[] {(host, port)});

        public void AddServer(int id, string name, (string host, int port)[] addresses) => AddServer(id, name,
            addresses, Environment.Configuration.LocalCertificate);

        public void AddServer(int id, string name, IEnumerable<(string host, int port)> addresses) => AddServer(
            id, name, addresses, Environment.Configuration.LocalCertificate);

        public void AddServer(int id, string name, (string host, int port)[] addresses,
            X509Certificate clientCertificate) =>
            AddServer(id, name, (IEnumerable<(string host, int port)>)addresses, clientCertificate);

        public void AddServer(int id, string name, IEnumerable<(string host, int port)> addresses,
            X509Certificate clientCertificate)
        {
            // The name only appears in log text, so a null one falls back to a placeholder.
            if(name == null)
            {
                name = "Unnamed";
            }

            // Replaces any entry with the same id, and the ServerConnection constructor calls
            // TryConnect, so connecting starts at once. The delegate enumerates addresses again on
            // every attempt and returns the first one that yields a connected data link, or null
            // when all fail, which makes ServerConnection retry after a delay.
            servers[id] = new ServerConnection(
                this,
                async () =>
                {
                    foreach(var address in addresses)
                    {
                        var host = address.host;
                        var port = address.port;

                        // Ports of zero or below are skipped without an attempt.
                        if(port <= 0)
                        {
                            Log.Info($"Invalid port encountered: {port}");
                            continue;
                        }

                        Log.Info($"Connecting server {name} ({id}) on {host}:{port} ...");

                        try
                        {
                            var connection = await Environment.ConnectAsync(host, port, clientCertificate,
                                    SecureConnectionOnly, TimeoutMilliseconds, -1);

                            // Only a connected link is registered and returned; an exception is
                            // logged and the next address is tried.
                            if(connection?.DataLink?.IsConnected == true)
                            {
                                links[connection.DataLink] = id;
                                connection.EnablePeerPulse(true);

                                Log.Info($"{connection}: Server {name} ({id}) on {host}:{port} connected");
                                return connection;
                            }
                        }
                        catch(Exception ex)
                        {
                            Log.Error($"Error connecting server {name} ({id}) on {host}:{port}");
                            Log.Error(ex.ToString());
                        }
                    }

                    return null;
                });
        }

        public bool TryAddServer(int id, string name, (string host, int port)[] addresses)
        {
            return TryAddServer(id, name, (IEnumerable<(string host, int port)>)addresses,
                Environment.Configuration.LocalCertificate);
        }

        public bool TryAddServer(int id, string name, (string host, int port)[] addresses,
            X509Certificate clientCertificate)
        {
            return TryAddServer(id, name, (IEnumerable<(string host, int port)>)addresses, clientCertificate);
        }

        public bool TryAddServer(int id, string name, IEnumerable<(string host, int port)> addresses)
        {
            return TryAddServer(id, name, addresses, Environment.Configuration.LocalCertificate);
        }

        public bool TryAddServer(int id, string name, IEnumerable<(string host, int port)> addresses,
            X509Certificate clientCertificate)
        {
            // Returns false and changes nothing when the id is already registered, whereas
            // AddServer replaces the entry.
            if(servers.TryGetValue(id, out _))
            {
                return false;
            }

            AddServer(id, name, addresses, clientCertificate);

            return true;
        }

        public bool RemoveServer(int id)
        {
            if(!servers.TryRemove(id, out var server))
            {
                return false;
            }

            // Once removed, OnClosed no longer finds the id, so the disconnect below starts no
            // reconnect; Stopped also makes a running attempt close what it gets.
            server.Stopped = true;
            server.Connection?.Disconnect();

            return true;
        }

        public bool Send(int serverId, Message message)
        {
            // False when the id is unknown, the server is not connected, or sending throws; the
            // message is not kept for later.
            return servers.TryGetValue(serverId, out var server)
                && server.IsConnected
                && Send(server.Connection, message);
        }

        [Obsolete]
        public void Boradcast(Message message)
        {
            Broadcast(message);
        }

        public void Broadcast(Message message)
        {
            foreach(var keyServer in servers)
            {
                var server = keyServer.Value;

                // Disconnected servers get a reconnect attempt instead of the message, which is
                // dropped for them; TryConnect does nothing while an attempt is already running.
                if(server.IsConnected)
                {
                    Send(server.Connection, message);
                }
                else
                {
                    server.TryConnect();
                }
            }
        }

        public bool IsConnected(int serverId)
        {
            return servers.TryGetValue(serverId, out var server) && server.IsConnected;
        }

        public ICommConnection GetConnection(int serverId)
        {
            // Returns the last connection even if its link has since dropped, or null if no
            // attempt has produced one yet.
            return servers.TryGetValue(serverId, out var server) ? server?.Connection : null;
        }

        public async Task<ICommConnection> GetConnectionAsync(int serverId)
        {
            if(servers.TryGetValue(serverId, out var server))
            {
                // Waits for the current or next attempt; the await throws if that attempt threw,
                // and the connection may still be null or disconnected when the server was
                // stopped.
                await server.ConnectAsync();
                return server.Connection;
            }

            return null;
        }

        public int GetServerIdByConnection(IConnection connection)
        {
            // -1 covers a null connection and one not registered as a server link.
            return connection != null && links.TryGetValue(connection, out var serverId) ? serverId : - 1;
        }

        public int GetServerIdByMessage(Message message)
        {
            return GetServerIdByConnection(message?.Connection?.DataLink);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the disposing path does work, disposing the owned handler after Stop has
            // stopped it.
            if (disposing)
            {
                Stop();

                disposableProtocol?.Dispose();
            }
        }

        private void OnClosed(object sender, IConnection link)
        {
            // TryRemove makes each closed link handled once; a link whose server id is no longer
            // registered only loses its mapping.
            if(links.TryRemove(link, out var id) && servers.TryGetValue(id, out var server))
            {
                // The argument is the link's UserContext cast to ICommConnection, so it is null
                // when the context has another type.
                OnDisconnected?.Invoke(this, link.UserContext as ICommConnection);

                server?.TryConnect();
            }
        }

        private bool Send(ICommConnection conn, Message message)
        {
            try
            {
                // Exceptions are logged and turned into false, so Broadcast carries on with the
                // other servers.
                conn.Send(message);

                return true;
            }
            catch(Exception ex)
            {
                Log.Error($"{conn}: Error sending message {message}");
                Log.Error(ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// Holds one server's current connection and runs its connect-and-retry chain; the manager
        /// drives it through TryConnect, ConnectAsync and Stopped.
        /// </summary>
        private sealed class ServerConnection
        {
            /// <summary>
            /// Guards tcs and the clearing of issued so ConnectAsync() and the completion paths see
            /// a consistent state.
            /// </summary>
            private readonly object lockFlag = new object();
            private readonly ServerConnectionManager manager;
            private readonly Func<Task<ICommConnection>> connectAsync;
            /// <summary>
            /// Completed with true on connect, false when stopped or cancelled, or with the
            /// exception of a failed attempt; replaced once finished.
            /// </summary>
            private TaskCompletionSource<bool> tcs;
            /// <summary>
            /// 1 while an attempt chain runs, 0 otherwise; set by TryConnect with CompareExchange
            /// so one chain runs per server, and cleared only on a successful connection.
            /// </summary>
            private int issued;
            /// <summary>
            /// Backoff step: the retry delay is DelayMilliseconds shifted left by this, capped by
            /// DelayMaxIncrementTimes.
            /// </summary>
            private int fallback;

            public ServerConnection(ServerConnectionManager manager, Func<Task<ICommConnection>> connectAsync)
            {
                this.manager = manager;
                this.connectAsync = connectAsync;

                TryConnect();
            }

            public bool IsConnected => Connection?.DataLink?.IsConnected == true;
            public ICommConnection Connection { get; private set; }
            public bool Stopped { get; set; }

            public Task ConnectAsync()
            {
                lock(lockFlag)
                {
                    // Returns at once when stopped, or when connected with no attempt running;
                    // otherwise hands out the pending task, creating one if the last has finished.
                    // It starts no attempt itself, so the task ends with the current or a later
                    // attempt.
                    if(Stopped || issued == 0 && IsConnected)
                    {
                        return Task.CompletedTask;
                    }

                    if (tcs == null || tcs.Task.IsCanceled || tcs.Task.IsCompleted || tcs.Task.IsFaulted)
                    {
                        // RunContinuationsAsynchronously keeps awaiting code from running inline
                        // while TrySetResult holds lockFlag.
                        tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                    }

                    return tcs.Task;
                }
            }

            public Task TryConnect()
            {
                // fallback is reset so every new chain starts from the base delay, and its first
                // attempt runs with no delay.
                if(!Stopped && !IsConnected && Interlocked.CompareExchange(ref issued, 1, 0) == 0)
                {
                    fallback = 0;

                    return ConnectAsync(false);
                }

                return Task.CompletedTask;
            }

            private async Task ConnectAsync(bool delay)
            {
                var cancel = manager.CancellationToken;

                // Stop or cancellation ends the chain and releases waiters with false.
                if(Stopped || cancel.IsCancellationRequested)
                {
                    lock(lockFlag)
                    {
                        tcs?.TrySetResult(false);
                    }

                    return;
                }

                try
                {
                    if(delay)
                    {
                        // With DelayMilliseconds 10000 and DelayMaxIncrementTimes 3, retries wait
                        // 10000, 20000, 40000, 80000, then 80000 ms again; with the default of 0
                        // every retry waits 10000 ms.
                        var snapshotDelay = manager.DelayMilliseconds << fallback;
                        fallback = Math.Min(fallback + 1, manager.DelayMaxIncrementTimes);

                        // Cancellation makes Task.Delay throw, which the catch turns into a failed
                        // waiter task with no further retry.
                        await Task.Delay(snapshotDelay, cancel);
                    }

                    Connection = await connectAsync();

                    // Stop or RemoveServer may have run during the attempt, so the new connection
                    // is closed rather than kept.
                    if(Stopped)
                    {
                        Connection?.Disconnect();

                        lock(lockFlag)
                        {
                            tcs?.TrySetResult(false);
                        }

                        return;
                    }

                    if(IsConnected)
                    {
                        // OnConnected runs before issued is cleared and waiters are released; an
                        // exception from a handler goes to the catch below, which disconnects and
                        // retries.
                        manager.OnConnected?.Invoke(manager, Connection);

                        lock(lockFlag)
                        {
                            Interlocked.Exchange(ref issued, 0);

                            tcs?.TrySetResult(true);
                        }
                    }
                    else
                    {
                        // A null or unconnected result retries after the backoff delay, leaving
                        // issued at 1 and waiters pending.
                        _ = ConnectAsync(true);
                    }
                }
                catch(Exception ex)
                {
                    Log.Error($"{Connection}: Abort connecting: {ex}");

                    // The connection is closed and waiters get the exception; unless cancelled,
                    // the chain continues with a delayed retry.
                    Connection?.Disconnect();

                    lock(lockFlag)
                    {
                        tcs?.TrySetException(ex);
                    }

                    if(!cancel.IsCancellationRequested)
                    {
                        _ = ConnectAsync(true);
                    }
                }
            }
        }
    }
}
