using System;

namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// Reports connection state changes along with the process and connection names.
    /// </summary>
    public class CommNotifyMsg : Message
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CommNotifyMsg() : base(20)
        {
        }

        /// <summary>
        /// This indicates whether the notification is to do with connecting or disconnecting
        /// </summary>
        [MessageLog()]
        public CommNotifyMsg.NotifyTypes NotifyType { get; set; }

        /// <summary>
        /// The name of process sending the notification
        /// </summary>
        [MessageLog()]
        public string ProcessName { get; set; }

        /// <summary>
        /// The name of connection that was disconnected / connected
        /// </summary>
        [MessageLog()]
        public string ConnectionName { get; set; }

        public override void Clear()
        {
            base.Clear();
            this.NotifyType = CommNotifyMsg.NotifyTypes.Disconnected;
            this.ProcessName = null;
            this.ConnectionName = null;
        }

        /// <summary>
        /// Values go on the wire as numbers, so existing ones must not change.
        /// </summary>
        public enum NotifyTypes : uint
        {
            Disconnected, // NOTE: Keep this, inconsistently spelled, one for compatibility.
            [Obsolete]
            Disconneted = Disconnected,
            Connected,
            Reconnected,
        }
    }
}
