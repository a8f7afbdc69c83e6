using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Threading;
using Dratavo.Comm;
using Dratavo.RemoteControl.Channel.WebSocket;
using Dratavo.RemoteControl.Server.Core;
using Dratavo.TelnoNex.DeploymentServer;
using Dratavo.XSight.Framework.CommConnections.Common;
using Dratavo.XSight.Framework.CommConnections.Common.Tracer;
using Dratavo.XSight.Framework.Configuration.DirectoryAccessor;
using Dratavo.XSight.Framework.MobiControl;
using Dratavo.XSight.Framework.Security.Clients;
using Dratavo.XSight.Framework.Security.Models;
using Dratavo.XSight.Framework.Session.Services;
using Dratavo.XSight.Service.RemoteControl.Database.Interface;

namespace Dratavo.RemoteControl.Server.Host;

/// <summary>
/// Remote-control service host: the router with its permission provider (the "restApis" management server),
/// the Comm WebSocket channel host for web clients, and the server that keeps the hosts. Settings come from
/// Dratavo.RemoteControl.Server.dll.config beside the program.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        // Logging is configured first so that anything logged while the host starts goes to the
        // configured appenders.
        log4net.Config.XmlConfigurator.Configure();
        var restApis = (RestApiConfigCollection)ConfigurationManager.GetSection("restApis");
        // If the restApis section is missing from the config, this throws before anything is
        // started.
        using var host = RemoteControlHost.Start(ConfigurationManager.AppSettings, restApis.GetConfig("mobiControlRestApi"));
        Console.WriteLine($"Remote control server listening on {host.ChannelHost.ServerAddress}");

        using var stop = new ManualResetEventSlim();
        // Cancelling the Ctrl+C lets Main return normally, so the using blocks dispose the host
        // and stop listening.
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
        AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.Set();
        stop.Wait();
        return 0;
    }
}

/// <summary>
/// The running service; disposing it stops listening.
/// </summary>
public sealed class RemoteControlHost : IDisposable
{
    private RemoteControlHost()
    {
    }

    public MessageRouter Router { get; private set; }

    public RemoteControlServer Server { get; private set; }

    public WebSocketChannelHost ChannelHost { get; private set; }

    public Dratavo.TelnoNex.DeploymentServer.Server WebServer { get; private set; }

    public Dratavo.TelnoNex.DeploymentServer.Server CommServer { get; private set; }

    public static RemoteControlHost Start(System.Collections.Specialized.NameValueCollection settings, IRestApiConfig mcConfig)
    {
        // A missing setting falls back to its default. A value that is present but not numeric
        // makes int.Parse throw, and Start fails.
        int connectionId = int.Parse(settings["mcConnectionId"] ?? "0");
        // Tokens are checked by this same generator in Authenticate, so issuing and checking share
        // one key and issuer. The lifetime is eight hours.
        var tokenGenerator = new TokenGenerator(settings["tokenSigningKey"], settings["tokenIssuer"], TimeSpan.FromHours(8));
        // CommServer is created first because the router gets it wrapped in CommServerAdapter.
        var host = new RemoteControlHost { CommServer = new Dratavo.TelnoNex.DeploymentServer.Server() };

        host.Router = new MessageRouter(mcConfig, new MemoryRcSessionDataProvider(),
            new SessionManagerProperties(connectionId, Guid.Parse(settings["hostId"] ?? Guid.Empty.ToString())),
            new CommServerAdapter(host.CommServer), new SessionService(), new MobiControlClientProvider(_ => mcConfig),
            tokenGenerator, new StorageDirectoryAccessor(settings["storageDirectory"] ?? Path.GetTempPath()), connectionId);
        host.Router.StartProxyService(settings["proxyServicePath"], int.Parse(settings["proxyServicePort"] ?? "0"));

        string listenHost = settings["listenHost"] ?? "127.0.0.1";
        int port = int.Parse(settings["listenPort"] ?? "8443");
        string path = settings["servicePath"] ?? "/rc/";
        host.ChannelHost = new WebSocketChannelHost(host.Router, tokenGenerator, new CommTracerSettingsManager())
        {
            ServerAddress = $"ws://{listenHost}:{port}{path}"
        };
        host.WebServer = new Dratavo.TelnoNex.DeploymentServer.Server
        {
            Host = listenHost,
            WebSocketProtocol = host.ChannelHost,
            Authenticate = (connection, request) => Authenticate(tokenGenerator, connection, request),
        };
        // Path and port are the ones in ServerAddress, so the advertised address matches what the
        // web server serves.
        host.WebServer.StartWebSocketService(path, port, false);

        host.Server = new RemoteControlServer();
        host.Server.Start(new IChannelHost[] { host.ChannelHost });
        return host;
    }

    public void Dispose()
    {
        // Teardown runs in reverse of construction, and CommServer goes last because the router
        // holds it.
        Server?.Stop();
        WebServer?.Dispose();
        Router?.Dispose();
        CommServer?.Dispose();
    }

    /// <summary>
    /// A web client presents its service token as a bearer token (or "access_token" query value).
    /// </summary>
    private static bool Authenticate(ITokenGenerator tokenGenerator, IConnection connection, HttpListenerRequest request)
    {
        string header = request.Headers["Authorization"];
        // "Bearer " is 7 characters long, so Substring(7) leaves the token alone. The scheme is
        // matched without regard to case, and a bearer header wins over the query value.
        string token = header != null && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
            ? header.Substring(7)
            : request.QueryString["access_token"];
        if (string.IsNullOrEmpty(token))
        {
            return false;
        }
        try
        {
            // The identity is stored for the connection only after the token validates.
            UserRepository.AddUser(connection, new ClaimsPrincipal(tokenGenerator.GetIdentityFromToken(token, true)));
            return true;
        }
        catch (Exception ex) when (ex is ArgumentException || ex is Microsoft.IdentityModel.Tokens.SecurityTokenException)
        {
            return false;
        }
    }

    private sealed class CommServerAdapter : ICommServer
    {
        public CommServerAdapter(Dratavo.TelnoNex.DeploymentServer.Server server) => Server = server;

        public Dratavo.TelnoNex.DeploymentServer.Server Server { get; }
    }

    /// <summary>
    /// Session records kept in memory: stands in for the RC session database of the XSight service.
    /// </summary>
    private sealed class MemoryRcSessionDataProvider : IRcSessionDataProvider
    {
        private readonly ConcurrentDictionary<int, RcSessionData> sessions = new ConcurrentDictionary<int, RcSessionData>();
        private int lastId;

        public void Insert(RcSessionData data)
        {
            // Ids start at 1, stay unique under concurrent inserts, and are not reused after
            // Delete.
            data.Id = Interlocked.Increment(ref lastId);
            sessions[data.Id] = data;
        }

        public ICollection<RcSessionData> GetByDeviceIdMcConnectionId(string deviceId, int mcConnectionId)
        {
            // This is a full scan that returns a snapshot list, so later inserts or deletes do not
            // change it.
            return sessions.Values.Where(x => x.DeviceId == deviceId && x.McConnectionId == mcConnectionId).ToList();
        }

        /// <summary>
        /// Deleting an unknown id does nothing.
        /// </summary>
        public void Delete(int id) => sessions.TryRemove(id, out _);
    }

    private sealed class StorageDirectoryAccessor : IDirectoryAccessorService
    {
        private readonly string directory;

        public StorageDirectoryAccessor(string directory) => this.directory = directory;

        public IDisposable AccessStorageFolder(bool writeAccess)
        {
            // CreateDirectory does nothing if the folder already exists, so calling this on every
            // access is harmless.
            Directory.CreateDirectory(directory);
            return new MemoryStream();
        }
    }
}
