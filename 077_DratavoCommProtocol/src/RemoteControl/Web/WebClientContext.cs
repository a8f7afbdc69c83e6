/*
 * Holds the per-connection state of a web remote-control client and routes its incoming data.
 * Create attaches a new context to the connection's CommContext, one of the Init overloads fills
 * client details from a request, and Link binds it to a WebRemoteControlContext. Update and
 * CreateRestartMessage keep the display settings in step with restart messages. Process sends data
 * to the base class unless the linked context is a web session; otherwise it deserializes each
 * complete message and passes it to the linked context under a lock.
 */
using System.IO;

using Dratavo.Comm.Protocol.RemoteControl.Web.Messages;

namespace Dratavo.Comm.Protocol.RemoteControl.Web
{
    internal sealed class WebClientContext : RemoteControlContext
    {
        #region Constructors

        private WebClientContext(IConnection connection)
            : base(connection, false)
        { }

        #endregion

        #region Properties

        public WebRemoteControlContext WebContext
        {
            get; private set;
        }

        public bool Approved
        {
            get; set;
        }

        public int ClientVersionHigh
        {
            get; private set;
        }

        public int ClientVersionLow
        {
            get; private set;
        }

        public uint SessionFlags
        {
            get; private set;
        }

        public string DeviceId
        {
            get; private set;
        }

        public string DeviceName
        {
            get; private set;
        }

        public string UserToken
        {
            get; private set;
        }

        public string UserName
        {
            get; private set;
        }

        public string TicketId
        {
            get; set;
        }

        public long Permissions
        {
            get; private set;
        }

        public int Display
        {
            get; private set;
        }

        public int Scale
        {
            get; private set;
        }

        public int Quality
        {
            get; private set;
        }

        public int Bpp
        {
            get; private set;
        }

        public bool DisableUserDisplay
        {
            get; private set;
        }

        public bool DisableUserInteraction
        {
            get; private set;
        }

        public string ExtraSettings
        {
            get; private set;
        }

        public bool FullScreenRequested
        {
            get; set;
        }

        #endregion
        #region Instance methods

        public static WebClientContext Create(IConnection connection)
        {
            // A null connection or user context gives null; a user context of another type makes
            // the cast throw.
            var commCtx = (CommContext)connection?.UserContext;

            if (commCtx == null)
            {
                return null;
            }

            var context = new WebClientContext(connection);
            // Registering the context on the connection's CommContext makes it reachable from that
            // connection.
            commCtx.RemoteControlContext = context;

            return context;
        }

        public void Init(WebRemoteControlRequest request)
        {
            ClientVersionHigh = request.ClientVersionHigh;
            ClientVersionLow = request.ClientVersionLow;
            DeviceId = request.DeviceId;
            UserToken = request.UserToken;
            UserName = request.UserName;
            DisableUserDisplay = request.DisableUserDisplay;
            DisableUserInteraction = request.DisableUserInteraction;

            var kvp = new DratavoKeyString(request.Keys);
            // SessionFlags are read from the key named Bpp.
            SessionFlags = kvp.GetUInt32("Bpp");
            TicketId = kvp.GetString("TicketId");
            DeviceName = kvp.GetString("DisplayName");

            var token = kvp.GetString("SessionToken");
            // A non-blank SessionToken key replaces the token taken from the request field.
            if (!string.IsNullOrWhiteSpace(token))
            {
                UserToken = token;
            }

            // Keys already copied into properties are removed (TicketSubject is dropped unread),
            // so ExtraSettings keeps only the remaining keys.
            kvp.Remove("TicketId");
            kvp.Remove("TicketSubject");
            kvp.Remove("DisplayName");
            kvp.Remove("SessionToken");
            // put rest of the keys into ExtraSettings
            ExtraSettings = kvp.ToString();
        }

        public void Init(InitRequest request)
        {
            SessionFlags = request.SessionFlags;
            ClientVersionHigh = request.VerHigh;
            ClientVersionLow = request.VerLow;
            DisableUserDisplay = request.DisableUserDisplay;
            DisableUserInteraction = request.DisableUserInteraction;

            // Without extra data, token, user, device name and ticket keep their earlier values.
            if (request.ExtraData != null)
            {
                UserToken = request.ExtraData.GetString("SessionToken");
                UserName = request.ExtraData.GetString("User");
                DeviceName = request.ExtraData.GetString("DisplayName");
                TicketId = request.ExtraData.GetString("TicketId");
            }
        }

        public void SetPermissions(long permissions)
        {
            Permissions = permissions;
        }

        public void Link(WebRemoteControlContext webContext, bool isLegacy = false)
        {
            Peer = webContext.Device;
            IsLegacy = isLegacy;
            WebContext = webContext;
            // Approval is granted only when the web context's peer equals this context's local
            // endpoint.
            Approved = webContext.Peer == Local;
        }

        public bool Update(Messages.RestartMessage msg)
        {
            // Monitor and bpp are always taken from the message; a zero scale or quality keeps the
            // current value. For example, with Scale 2, a message with Scale 0 leaves it at 2 and
            // does not count as a change.
            var mandatoryModified = Display != msg.Monitor || Bpp != (int)msg.Bpp;
            Display = msg.Monitor;
            Bpp = (int)msg.Bpp;

            if (msg.Scale != 0 && Scale != msg.Scale)
            {
                mandatoryModified = true;
                Scale = msg.Scale;
            }

            if (msg.JpegQuality != 0 && Quality != msg.JpegQuality)
            {
                mandatoryModified = true;
                Quality = msg.JpegQuality;
            }

            return mandatoryModified;
        }

        public Messages.RestartMessage CreateRestartMessage()
        {
            // The rebuilt message always requests full screen, whatever the client sent.
            return new Messages.RestartMessage()
            {
                Monitor = Display,
                Bpp = (Messages.RestartMessage.ColorQuality)Bpp,
                Scale = Scale,
                JpegQuality = Quality,
                FullScreen = true
            };
        }

        public override bool Process(IConnection connection, Stream stream)
        {
            // media muxing...
            if (!WebContext?.IsWebSession ?? true)
            {
                // A null WebContext makes the condition null, which the ?? turns into true, so the
                // base class handles the data.
                return base.Process(connection, stream);
            }

            int length;
            int type;

            // Any header result other than 214 rejects the stream.
            if (PocketMessage.GetMessageInfo(stream, out length, out type) != 214)
            {
                return false;
            }

            PocketMessage.CheckMessageLength(length);

            // wait for complete message
            if (stream.Length - stream.Position < length)
            {
                // Returning true without reading lets the caller try again once more data has
                // arrived.
                return true;
            }

            if (!Running)
            {
                Log.Warning($"{connection}: Unhandled RC message (type {type}, size {length}) dropped");
                // While not running, the message is skipped by its length so the next one can be
                // read.
                stream.Position += length;
                return true;
            }

            using var msg = new PocketCommWrapper();
            // The wrapper copies the message body into its own array, so the stream can be reused
            // once this returns.
            msg.Deserialize(stream);

            // The lock is held for the whole of ProcessMessage.
            using (new RemoteControlSafeLock(connection))
            {
                WebContext.ProcessMessage(connection, msg);
            }

            return true;
        }

        #endregion
    }
}
