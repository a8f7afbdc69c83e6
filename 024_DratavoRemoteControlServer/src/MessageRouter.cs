using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using Dratavo.RemoteControl.Server.Core;
using Dratavo.RemoteControl.Server.Interfaces;
using Dratavo.RemoteControl.Server.Permissions;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Linq;
using Dratavo.RemoteControl.Channel.DeploymentServer;
using Dratavo.XSight.Framework.CommConnections.Common;
using Dratavo.XSight.Framework.Core;
using Dratavo.XSight.Framework.MobiControl;
using Dratavo.XSight.Framework.Security.Clients;
using message = Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl.Web.WebInitRCSessionMessageRequest;
using Log = log4net.LogManager;
using ILog = log4net.ILog;
using Dratavo.Comm.Protocol.RemoteControl.Proxy;
using Dratavo.RemoteControl.Server.Protocol.Messages.CommManager;
using Dratavo.XSight.Service.RemoteControl.Database.Interface;
using Dratavo.XSight.Framework.Configuration.DirectoryAccessor;
using Dratavo.XSight.Framework.MobiControl.Client.Models;
using Dratavo.XSight.Framework.Session.Services;
using IRestApiConfig = Dratavo.XSight.Framework.Security.Models.IRestApiConfig;

namespace Dratavo.RemoteControl.Server;

/// <summary>
/// Routes incoming messages to sessions. Permission, IO and socket errors drop only the channel,
/// while other errors terminate the whole session.
/// </summary>
public sealed class MessageRouter : IMessageRouter, IDisposable
{
    private readonly PermissionsProvider permissionsProvider;
    private readonly SessionManager sessionsManager;
    private readonly CommServer commServer;
    private static readonly ILog _logger = Log.GetLogger(typeof(MessageRouter));

    public MessageRouter(Dratavo.XSight.Framework.Security.Models.IRestApiConfig config, IRcSessionDataProvider rcSessionDataProvider, SessionManagerProperties sessionManagerProperties, ICommServer xdsCommServer,
        ISessionService sessionService, IMobiControlClientProvider mcClientProvider, ITokenGenerator tokenGenerator, IDirectoryAccessorService directoryAccessorService, int connectionId)
    {
        ArgumentNullException.ThrowIfNull(xdsCommServer, nameof(xdsCommServer));

        permissionsProvider = new PermissionsProvider(config, sessionService, mcClientProvider, tokenGenerator, connectionId);
        commServer = new CommServer(null, xdsCommServer.Server);
        // Registers the message type with the shared MessageFactory before the session manager is
        // created.
        SubscribeCommMessages();
        DeploymentServerChannelFactory channelFactory = new DeploymentServerChannelFactory(commServer.ConnectionManager);
        sessionsManager = new SessionManager(this, channelFactory, rcSessionDataProvider, directoryAccessorService, sessionManagerProperties);
    }

    public void StartProxyService(string proxyServiceUrl, int proxyServicePort)
    {        
        commServer.Start(proxyServiceUrl, proxyServicePort);
    }

    public ISessionManager SessionManager => sessionsManager;

    public void Route(Message message, IChannel source)
    {
        // The session may be null here. In that case the general catch can only log, because there
        // is no session to terminate.
        Session session = sessionsManager.Get(source);

        try
        {
            session.Process(message, source);
            return;
        }
        catch (RemoteControlPermissionException ex)
        {
            _logger.Error(ex.ToString());
            sessionsManager.RemoveChannel(source);
        }
        catch (IOException ex)
        {
            _logger.Error(ex.ToString());
            sessionsManager.RemoveChannel(source);
        }
        catch (SocketException ex)
        {
            _logger.Error(ex.ToString());
            sessionsManager.RemoveChannel(source);
        }
        catch (Exception ex)
        {
            _logger.Error(ex.ToString());

            if (session != null)
            {
                _logger.WarnFormat("[MessageRouter]: Session {0} terminated due to exception", session.DeviceId);
                sessionsManager.TerminateSession(session.DeviceId);
            }
        }
    }

    public void Route(PocketMessage message, IChannel source)
    {
        ArgumentNullException.ThrowIfNull(message, nameof(message));
        ArgumentNullException.ThrowIfNull(source, nameof(source));

        Session session = sessionsManager.Get(source);

        try
        {
            // A new session is created only from an init message on a Web or WebSocket channel.
            // Any other message without a session removes the channel.
            if (session == null)
            {
                if ((source.Type == ChannelType.Web || source.Type == ChannelType.WebSocket) && message is message initMessage)
                {
                    _logger.DebugFormat("Query permission: {0}", initMessage.DeviceId);                    
                    
                    var watch = Stopwatch.StartNew();

                    // Blocks on the asynchronous permission lookup, so Route does not return until
                    // it completes.
                    RCPermissions permissions =  permissionsProvider.GetPermissions(
                        initMessage.UserToken,
                        initMessage.DeviceId,
                        source.AccessToken).GetAwaiter().GetResult();

                    // ViewScreen is the minimum permission. Without it the catch below removes the
                    // channel, and no session is created.
                    if (!RCPermissionsExtensions.HasPermission(permissions, RCPermissions.ViewScreen))
                    {
                        throw new RemoteControlPermissionException(string.Format(
                            System.Globalization.CultureInfo.CurrentCulture,
                            "Invalid permissions. device: [{0}], message: [{1}]",
                            initMessage.DeviceId, initMessage.GetType().Name));
                    }

                    watch.Stop();
                    _logger.DebugFormat("Query permission in {0} ms", watch.ElapsedMilliseconds);

                    watch.Restart();

                    // Hosts is copied to an array before the session is created.
                    session = sessionsManager.CreateSessionForChannel(initMessage, source, initMessage.Hosts.ToArray(), permissions);

                    watch.Stop();
                    _logger.DebugFormat("Connected to server in {0} ms", watch.ElapsedMilliseconds);
                }
                else
                {
                    throw new RemoteControlPermissionException(string.Format(
                        System.Globalization.CultureInfo.CurrentCulture,
                        "Session not found for message: [{0}]",
                        message));
                }
            }

            session.Process(message, source);
        }
        catch (RemoteControlPermissionException ex)
        {
            _logger.Error("RC Permission Route Error", ex);
            sessionsManager.RemoveChannel(source);
        }
        catch (IOException ex)
        {
            _logger.Error("IO Route Error", ex);
            sessionsManager.RemoveChannel(source);
        }
        catch (SocketException ex)
        {
            _logger.Error("Socket Route Error", ex);
            sessionsManager.RemoveChannel(source);
        }
        catch (OutOfMemoryException ex)
        {
            _logger.Error("RC Memory Allocation Error", ex);
            if (session != null)
            {
                _logger.WarnFormat("[MessageRouter]: Session {0} terminated as system might be low on memory", session.DeviceId);
                sessionsManager.TerminateSession(session.DeviceId);
            }
            else
            {
                sessionsManager.RemoveChannel(source);
            }
        }
        catch (Exception ex)
        {
            _logger.Error("Unexpected Route Error", ex);
            if (session != null)
            {
                _logger.WarnFormat("[MessageRouter]: Session {0} terminated due to exception", session.DeviceId);
                sessionsManager.TerminateSession(session.DeviceId);
            }
            else
            {
                sessionsManager.RemoveChannel(source);
            }
        }
    }

    public void ChannelDisconnected(IChannel channel)
    {
        ArgumentNullException.ThrowIfNull(channel, nameof(channel));

        sessionsManager.RemoveChannel(channel);
    }

    public void Dispose()
    {
        commServer.Dispose();
        GC.SuppressFinalize(this);
    }

    private static void SubscribeCommMessages()
    {
        MessageFactory.Register(typeof(StartRemoteControlMsg), true);
    }
}
