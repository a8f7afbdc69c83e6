using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Dratavo.Comm.Protocol;
using Dratavo.Comm.Protocol.RemoteControl.Web.Messages;
using Dratavo.RemoteControl.Server.Core;
using Dratavo.RemoteControl.Server.Interfaces;
using Dratavo.RemoteControl.Server.Permissions;
using Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl;
using Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl.Web;
using Dratavo.XSight.Framework.MobiControl.Client.Models;
using Log = log4net.LogManager;
using ILog = log4net.ILog;

namespace Dratavo.RemoteControl.Server;

/// <summary>
/// Remote-control session of one device: the channel to the device host and the client channels viewing it.
/// Client messages go to the device once the client may view the screen; device messages go to every client.
/// </summary>
public sealed class Session : ISession, IDisposable
{
    private static readonly ILog _logger = Log.GetLogger(typeof(Session));
    /// <summary>
    /// The counter is static, so channel ids are unique across all sessions in the process, not
    /// just within one session.
    /// </summary>
    private static int _lastChannelId;

    private readonly SessionManager _manager;
    private readonly WebInitRCSessionMessageRequest _initMessage;
    private readonly ConcurrentDictionary<IChannel, int> _channels = new ConcurrentDictionary<IChannel, int>();
    private IChannel _device;

    internal Session(SessionManager manager, WebInitRCSessionMessageRequest initMessage, IChannel channel, RCPermissions permissions)
    {
        _manager = manager ?? throw new ArgumentNullException(nameof(manager));
        _initMessage = initMessage ?? throw new ArgumentNullException(nameof(initMessage));
        DeviceId = initMessage.DeviceId;
        ValraNixDeviceId = initMessage.ValraNixDeviceId;
        // The creating client is added from the constructor, so listeners get SessionConnected
        // before the constructor returns.
        AddChannel(channel, permissions);
    }

    public string DeviceId { get; }

    public string ValraNixDeviceId { get; }

    public SessionContext Context { get; } = new SessionContext();

    public ClientContext GetClientContext(int channelId)
    {
        Context.Clients.TryGetValue(channelId, out var client);
        return client;
    }

    /// <summary>
    /// Adds the channel to the device host.
    /// </summary>
    public void AddChannel(IChannel channel)
    {
        ArgumentNullException.ThrowIfNull(channel, nameof(channel));
        _device = channel;
        // The device channel gets an id but no client context, so CheckClient rejects its messages
        // and removing it fires no SessionTerminated.
        _channels[channel] = Interlocked.Increment(ref _lastChannelId);
        // The channel is opened before the init request is sent so that the device host's reply is
        // not missed.
        channel.Open();
        channel.Send(new InitRcMessageRequest
        {
            RequestData = new InitRequest
            {
                VerHigh = _initMessage.ClientVersionHigh,
                VerLow = _initMessage.ClientVersionLow,
                DisableUserDisplay = _initMessage.DisableUserDisplay,
                DisableUserInteraction = _initMessage.DisableUserInteraction,
                ExtraData = new DratavoKeyString(_initMessage.Keys),
            }
        });
    }

    /// <summary>
    /// Adds a client channel with the permissions of its user.
    /// </summary>
    public void AddChannel(IChannel channel, RCPermissions permissions)
    {
        ArgumentNullException.ThrowIfNull(channel, nameof(channel));
        int channelId = Interlocked.Increment(ref _lastChannelId);
        // Every client gets the user name, token and version of the request that created the
        // session, not values of its own.
        _channels[channel] = channelId;
        Context.Clients[channelId] = new ClientContext
        {
            Enabled = true,
            Permissions = permissions,
            UserName = _initMessage.UserName,
            UserToken = _initMessage.UserToken,
            ClientVersionHigh = _initMessage.ClientVersionHigh,
            ClientVersionLow = _initMessage.ClientVersionLow,
        };
        foreach (var listener in _manager.GetSessionListeners())
        {
            // Listener tasks are not awaited, so their failures are not seen here.
            _ = listener.SessionConnected(this, channelId);
        }
    }

    /// <summary>
    /// Removes the channel; true when the session is over (the device left, or the last client).
    /// </summary>
    public bool RemoveChannel(IChannel channel)
    {
        // An unknown channel returns false and is not closed.
        if (!_channels.TryRemove(channel, out int channelId))
        {
            return false;
        }
        if (Context.Clients.TryRemove(channelId, out _))
        {
            foreach (var listener in _manager.GetSessionListeners())
            {
                _ = listener.SessionTerminated(this, channelId);
            }
        }
        channel.Close();
        return channel == _device || Context.Clients.IsEmpty;
    }

    public void RemoveChannel(int channelId)
    {
        // If no channel has this id, FirstOrDefault yields a default pair whose key is null.
        var channel = _channels.FirstOrDefault(x => x.Value == channelId).Key;
        if (channel != null)
        {
            _manager.RemoveChannel(channel);
        }
    }

    public IChannel[] GetChannels() => _channels.Keys.ToArray();

    public void Terminate() => _manager.TerminateSession(DeviceId);

    public void Process(Message message, IChannel source)
    {
        ArgumentNullException.ThrowIfNull(message, nameof(message));
        // Clients need the ViewScreen permission to reach the device. Comm messages from the
        // device host are only logged and are not forwarded.
        if (source.Type != ChannelType.Device)
        {
            CheckClient(source, message.ToString());
            _device?.Send(message);
        }
        else
        {
            _logger.DebugFormat("Session {0}: comm message {1} from device host", DeviceId, message);
        }
    }

    public void Process(PocketMessage message, IChannel source)
    {
        ArgumentNullException.ThrowIfNull(message, nameof(message));
        if (source.Type == ChannelType.Device)
        {
            // Device frames go to every client. An init response is rewritten per client so it
            // carries that client's own permissions.
            foreach (var channel in _channels.Where(x => x.Key != _device))
            {
                var client = GetClientContext(channel.Value);
                // A client without a context gets the device's message as it is.
                channel.Key.Send(message is InitRcMessageResponse response && client != null ? ToWebResponse(response, client) : message);
            }
            return;
        }

        // The web init request opened the session; the init request went to the device host with it.
        if (message is WebInitRCSessionMessageRequest)
        {
            return;
        }
        CheckClient(source, message.ToString());
        _device?.Send(message);
    }

    public void Dispose()
    {
        // Channels are closed without telling listeners or the manager.
        foreach (var channel in _channels.Keys)
        {
            channel.Close();
        }
        _channels.Clear();
        Context.Clients.Clear();
    }

    private void CheckClient(IChannel source, string message)
    {
        var client = _channels.TryGetValue(source, out int channelId) ? GetClientContext(channelId) : null;
        // A channel that is not in the session, or has no client context, is refused just like a
        // client without ViewScreen.
        if (client == null || !client.Permissions.HasPermission(RCPermissions.ViewScreen))
        {
            throw new RemoteControlPermissionException($"Invalid permissions. device: [{DeviceId}], message: [{message}]");
        }
    }

    private static WebInitRCSessionMessageResponse ToWebResponse(InitRcMessageResponse response, ClientContext client)
    {
        var data = response.ResponseData;
        var web = new WebInitRCSessionMessageResponse
        {
            ReturnCode = data.ReturnCode,
            VersionHigh = data.VerHi,
            VersionLow = data.VerLo,
            RemoteControlPermissions = (long)client.Permissions,
        };
        // SysInfo is optional, and without it the OS type and model keep their default values.
        if (data.SysInfo != null)
        {
            web.OSType = data.SysInfo.OsType;
            web.DeviceModel = data.SysInfo.DeviceModel;
        }
        return web;
    }
}
