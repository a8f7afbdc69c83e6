using Dratavo.Comm.Protocol;
using Dratavo.Comm.Protocol.RemoteControl;

namespace Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl.Web
{
    /// <summary>
    /// Browser-side session start. It carries the device and user identity, tokens, permissions,
    /// hosts and client version.
    /// </summary>
    public class WebInitRcSessionMessageRequest : WebMessage
    {
        /// <summary>
        /// The response reuses this id, so both directions of the exchange share 100.
        /// </summary>
        public const int InitSessionMessageId = 100;

        public WebInitRcSessionMessageRequest()
            : base(InitSessionMessageId) { }

        /// <summary>
        /// Device ID
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// User name
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Device token
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// User token
        /// </summary>
        public string UserToken { get; set; }

        /// <summary>
        /// Permissions
        /// </summary>
        public string Keys { get; set; }

        /// <summary>
        /// All Hosts available for this device
        /// </summary>
        public string[] Hosts { get; set; }

        /// <summary>
        /// Client version high
        /// </summary>
        public byte ClientVersionHigh { get; set; }
        /// <summary>
        /// Client version low
        /// </summary>
        public byte ClientVersionLow { get; set; }

        /// <summary>
        /// De-serializes payload from reader to internal fields
        /// </summary>
        /// <param name="reader">reader to deserialize from</param>
        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            // The six strings are read in a fixed order, followed by two version bytes. The sender
            // must use the same order.
            DeviceId = reader.ReadDratavoString();
            UserName = reader.ReadDratavoString();
            Token = reader.ReadDratavoString();
            UserToken = reader.ReadDratavoString();
            Keys = reader.ReadDratavoString();
            string hostsString = reader.ReadDratavoString();
            // Hosts arrive as one comma-separated string. An empty string yields a single empty
            // entry, not an empty array.
            Hosts = hostsString.Split(',');

            // The version bytes come after all the strings, as high then low.
            ClientVersionHigh = reader.ReadByte();
            ClientVersionLow = reader.ReadByte();
        }
    }
}
