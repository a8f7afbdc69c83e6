/*
 * Internal message of type 1 that carries a name, an info kind, a source message type and a pulse
 * switch. They are written in that order as a string, one byte, a 32-bit integer and a boolean.
 */
namespace Dratavo.Comm.Protocol
{
    internal sealed class CommInfoMsg : Message
    {
        public CommInfoMsg() : base(1)
        {
            this.Clear();
        }

        [MessageLog()]
        public string Name { get; set; }

        [MessageLog()]
        public CommInfoMsg.CommInfoType InfoType { get; set; }

        [MessageLog()]
        public int SourceMessageType { get; set; }

        [MessageLog()]
        public bool EnablePulse { get; set; }

        public override void Clear()
        {
            base.Clear();
            this.Name = null;
            this.InfoType = CommInfoType.Uninitialized;
            this.SourceMessageType = 0;
            this.EnablePulse = false;
        }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            writer.WriteDratavoString(this.Name);
            writer.Write((byte)this.InfoType);
            writer.Write(this.SourceMessageType);
            writer.Write(this.EnablePulse);
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            // Reads the fields back in exactly the order SerializePayload writes them.
            this.Name = reader.ReadDratavoString();
            this.InfoType = (CommInfoMsg.CommInfoType)reader.ReadByte();
            this.SourceMessageType = reader.ReadInt32();
            this.EnablePulse = reader.ReadBoolean();
        }

        /// <summary>
        /// Sent as a single byte, so the member positions (Uninitialized 0 to NoExecutionAck 7) are
        /// the wire values.
        /// </summary>
        public enum CommInfoType
        {
            Uninitialized,
            SetName,
            SetDualName,
            DualStopUDP,
            AutoRetry,
            SetErrorCode,
            EnablePeerPulse,
            NoExecutionAck,
        }
    }
}
