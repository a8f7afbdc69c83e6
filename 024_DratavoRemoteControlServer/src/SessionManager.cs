/*
 * Keeps the server's live remote-control sessions in two concurrent indexes, _sessions by device
 * id and _links by channel, so a session can be found from a device request or from any channel
 * attached to it. CreateSessionForChannel either opens a new Session or attaches the channel to
 * the session already held for that device. Opening one means registering it, linking the client
 * channel, opening a deployment-server channel through the factory, linking that too and inserting
 * a database row. RemoveChannel and TerminateSession undo this by unlinking channels, disposing
 * the Session and deleting its row. Configuration and listeners are only stored and handed back.
 */
using System.Configuration;
using System.Globalization;
using System.ServiceModel;
using System.Threading;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Dratavo.Comm;
using Dratavo.RemoteControl.Channel.DeploymentServer;
using Dratavo.RemoteControl.Server.Core;
using Dratavo.RemoteControl.Server.Interfaces;
using Dratavo.RemoteControl.Server.Protocol;
using Dratavo.RemoteControl.Server.Protocol.Messages;
using Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl;
using Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl.Web;
using Dratavo.XSight.Framework.Configuration.DirectoryAccessor;
using Dratavo.XSight.Framework.Client;
using Dratavo.XSight.Framework.Core;
using Dratavo.XSight.Service.RemoteControl.Database.Interface;
using log4net;


namespace Dratavo.RemoteControl.Server
{
    using Dratavo.RemoteControl.Server.Permissions;
    using Dratavo.XSight.Framework.MobiControl.Client.Models;

    internal class SessionManager : ISessionManager
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SessionManager));

        private readonly IMessageRouter _router;
        private readonly IDeploymentServerChannelFactory _deploymentServerChannelFactory;
        private readonly IDirectoryAccessorService _directoryAccessorService;
        /// <summary>
        /// Keyed by device id. A session is added here before its channels are linked in _links,
        /// and TerminateSession removes it from here before its channels are unlinked.
        /// </summary>
        internal readonly ConcurrentDictionary<string, Session> _sessions = new ConcurrentDictionary<string, Session>();
        internal readonly ConcurrentDictionary<IChannel, Session> _links = new ConcurrentDictionary<IChannel, Session>();
        /// <summary>
        /// A ConcurrentBag keeps no order and accepts the same listener twice; enumerating it
        /// through GetSessionListeners walks a snapshot of the bag.
        /// </summary>
        private readonly ConcurrentBag<ISessionListener> _sessionListeners = new ConcurrentBag<ISessionListener>();

        public SessionManager(IMessageRouter router, 
            IDeploymentServerChannelFactory deploymentServerChannelFactory, 
            IRcSessionDataProvider rcSessionDataProvider,
            IDirectoryAccessorService directoryAccessorService, 
            SessionManagerProperties sessionManagerProperties)
        {
            _router = router;
            _deploymentServerChannelFactory = deploymentServerChannelFactory;
            RcSessionDataProvider = rcSessionDataProvider;
            _directoryAccessorService = directoryAccessorService;

            SessionManagerProperties = sessionManagerProperties;
        }

        /// <summary>
        /// Configuration Settings
        /// </summary>
        public RemoteControlSettings ConfigSettings { get; private set; }

        /// <summary>
        /// Callback that updates the configuration settings
        /// </summary>
        public Action UpdateConfigSettings { get; private set; }

        /// <summary>
        /// RcSessionData provider.
        /// </summary>
        public IRcSessionDataProvider RcSessionDataProvider { get; set; }

        /// <summary>
        /// RemoteControl session environment properties
        /// </summary>
        public SessionManagerProperties SessionManagerProperties { get; set; }

        #region public ISessionManager

        public ISession GetSession(string deviceId)
        {
            return Get(deviceId);
        }

        public void AddSessionListener(ISessionListener listener)
        {
            _sessionListeners.Add(listener);
        }

        public void SetConfigSettings(RemoteControlSettings configSettings)
        {
            // Only stores the settings; none of their values is validated or applied here.
            ConfigSettings = configSettings;

            // The recording limit went to VideoEncoder.MaxConcurrentRecordings (clamped to 1..1000); the video encoder is
            // not in this build (WPF imaging over the native codec of 229), so there is no recording to limit.
            // VideoEncoder.MaxConcurrentRecordings = configSettings.VideoRecordingSettings.MaxConcurrentRecordings.Clamp(1, 1000);
        }

        /// <summary>
        /// Gives you access to directory, this should be used in a try using
        /// </summary>
        public IDisposable AccessStorageDirectory()
        {
            return _directoryAccessorService.AccessStorageFolder(false);
        }

        public void SetUpdateConfigSettings(Action updateConfigSettings)
        {
            UpdateConfigSettings =  updateConfigSettings;
        }

        public Session Get(string id)
        {
            // Null or empty ids are rejected; an unknown id yields null rather than an exception.
            if (string.IsNullOrEmpty(id))
                throw new ArgumentNullException("id");

            Session session;

            _sessions.TryGetValue(id, out session);

            return session;
        }

        public Session Get(IChannel channel)
        {
            Session session;

            // A null channel makes the dictionary throw ArgumentNullException; a channel with no
            // link yields null.
            _links.TryGetValue(channel, out session);

            return session;
        }
        #endregion

        /// <summary>
        /// Creates a session for channel
        /// </summary>
        /// <param name="initRcSessionMessage">Init RemoteControl session  message</param>
        /// <param name="channel">Channel</param>
        /// <param name="hosts">Hosts</param>
        /// <param name="permissions">permissions</param>
        /// <returns>Returns the created session object</returns>
        public Session CreateSessionForChannel(WebInitRCSessionMessageRequest initRcSessionMessage, IChannel channel, string[] hosts, RCPermissions permissions)
        {
            if (channel == null)
                throw new ArgumentNullException("channel");

            Session session;
            // status records whether a session for this device is already held in memory, and
            // dataSession whether the database holds a row for it under this connection. A null
            // DeviceId makes TryGetValue throw ArgumentNullException.
            var status = _sessions.TryGetValue(initRcSessionMessage.DeviceId, out session);
            var dataSession = GetSessionData(initRcSessionMessage.DeviceId, this.SessionManagerProperties.McConnectionId);

            // An override needs both the in-memory session and its row. When TerminateSession
            // removes the session it returns true, status becomes false, and a fresh session is
            // built below. The call pauses 500 ms after the termination attempt either way.
            if (initRcSessionMessage.ForceOverride && status && dataSession != null)
            {
                status = !TerminateSession(session.DeviceId);
                Thread.Sleep(500);
            }

            if (!status)
            {
                session = new Session(this, initRcSessionMessage, channel, permissions);

                // Another thread may have added a session for the same device between the lookup
                // and this point; the new session is then disposed and the call fails rather than
                // replacing it.
                if (!_sessions.TryAdd(initRcSessionMessage.DeviceId, session))
                {
                    session.Dispose();
                    throw new InvalidOperationException(
                        string.Format(CultureInfo.InvariantCulture, "Channel is already registered for the session [{0}]", initRcSessionMessage.DeviceId));
                }

                LinkChannelToSession(channel, session);

                // The deployment-server channel reuses the client channel's access token and is
                // linked to the same session, so Get(channel) finds this session from either
                // channel.
                var assignedChannel = _deploymentServerChannelFactory.CreateChannel(_router, hosts, channel.AccessToken);
                if (assignedChannel == null)
                {
                    // Example: hosts { "h1", "h2" } produce the message "Failed connecting to
                    // hosts: h1, h2".
                    throw new ArgumentNullException(string.Format(CultureInfo.InvariantCulture, "Failed connecting to hosts: {0}", string.Join(", ", hosts)));
                }

                session.AddChannel(assignedChannel);
                LinkChannelToSession(assignedChannel, session);

                var rcSessionData = new RcSessionData
                {
                    DeviceId = session.DeviceId,
                    McConnectionId = SessionManagerProperties.McConnectionId,
                    HostId = SessionManagerProperties.HostId,
                    StartTime = DateTime.UtcNow
                };

                // This row ties the device to this connection and host. GetSessionData finds it
                // for a later override, and RemoveRemoteControlDbSessions deletes it.
                CreateSessionData(rcSessionData);
                Log.InfoFormat("Session {0}: Session created", session.DeviceId);
            }
            else
            {
                // An existing session gets the channel through the overload that also takes this
                // caller's permissions; a new session receives them through its constructor
                // instead.
                session.AddChannel(channel, permissions);
                LinkChannelToSession(channel, session);
            }
            return session;
        }

        public void RemoveChannel(IChannel channel)
        {
            var session = Get(channel);

            if (session != null)
            {
                UnlinkChannel(channel);
                // The link is removed before the session is asked. The session is terminated and
                // its row deleted only when Session.RemoveChannel returns true.
                if (session.RemoveChannel(channel))
                {
                    // During termination, TerminateSession has already taken the session out of
                    // _sessions, so this inner call returns false at once, while the row deletion
                    // on the next line still runs.
                    TerminateSession(session.DeviceId);
                    RemoveRemoteControlDbSessions(session.DeviceId, SessionManagerProperties.McConnectionId);
                }
            }
        }

        public IEnumerable<ISessionListener> GetSessionListeners()
        {
            return _sessionListeners;
        }

        public bool TerminateSession(string sessionId)
        {
            Session session;
            var isSessionRemoved = false;

            // Removing from _sessions first ends the recursion: RemoveChannel calls back into
            // TerminateSession, which then finds nothing to remove. Only the caller that wins
            // TryRemove disposes the session and gets true.
            if (_sessions.TryRemove(sessionId, out session))
            {
                Array.ForEach(session.GetChannels(), RemoveChannel);

                Log.InfoFormat("Session {0}: Session closed", session.DeviceId);
                session.Dispose();
                isSessionRemoved = true;
            }

            return isSessionRemoved;
        }

        private void LinkChannelToSession(IChannel channel, Session session)
        {
            // The indexer overwrites any earlier link, so a channel points to the last session it
            // was linked to.
            _links[channel] = session;
        }

        private void UnlinkChannel(IChannel channel)
        {
            Session session;
            _links.TryRemove(channel, out session);
        }

        private void CreateSessionData(RcSessionData rcSessionData)
        {
            LogExtensions.TraceBegin(Log);
            if (rcSessionData == null)
            {
                throw new ArgumentNullException("rcSessionData");
            }
            RcSessionDataProvider.Insert(rcSessionData);
            Log.DebugFormat("Added RemoteControl Session for DeviceId {0} and McConnectionId {1}", rcSessionData.DeviceId, rcSessionData.McConnectionId);
            LogExtensions.TraceEnd(Log);
        }

        internal void RemoveRemoteControlDbSessions(string deviceId, int mcConnectionId)
        {
            LogExtensions.TraceBegin(Log);
            ICollection<RcSessionData> sessions = RcSessionDataProvider.GetByDeviceIdMcConnectionId(deviceId, mcConnectionId);
            // No row means nothing to delete. Single throws InvalidOperationException when more
            // than one row matches, so this path expects exactly one row per device and
            // connection.
            if (sessions.Count > 0)
            {
                RcSessionDataProvider.Delete(sessions.Single().Id);
                Log.DebugFormat("Deleted RemoteControl Session for DeviceId {0} and McConnectionId {1}", deviceId, mcConnectionId);
            }

            LogExtensions.TraceEnd(Log);
        }

        private RcSessionData GetSessionData(string deviceId, int mcConnectionId)
        {
            LogExtensions.TraceBegin(Log);
            RcSessionData rcSessionData = null;

            // The lookup runs only when deviceId.IsNullOrEmpty() is false and the connection id is
            // not negative; otherwise the result is null, which CreateSessionForChannel reads as
            // no row. When several rows match, the first is taken.
            if (!deviceId.IsNullOrEmpty() && (mcConnectionId >= 0))
            {
                rcSessionData = RcSessionDataProvider.GetByDeviceIdMcConnectionId(deviceId, mcConnectionId)
                    .FirstOrDefault();
            }
            LogExtensions.TraceEnd(Log);

            return rcSessionData;
        }
    }
}
