using Dratavo.Comm.Protocol;
using Dratavo.Comm.Protocol.RemoteControl;

namespace Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl
{
    /// <summary>
    /// State of keyboard (if ALT/CTRL/SHIFT ... are pressed)
    /// </summary>
    [System.Flags]
    public enum KeyboardState
    {
        /// <summary>
        /// Bit values are combined with OR. Control plus Shift arrives as 5.
        /// </summary>
        Control = 1,
        Menu = 2,
        Shift = 4,
        /// <summary>
        /// Values 8 to 32 are unused, so the lock keys sit at bits 6 and 7.
        /// </summary>
        CapsLock = 64,
        NumLock = 128
    }

    /// <summary>
    /// This class is used for building send CTRL+ALT+"KEY" messages and for parse such messages.
    /// </summary>
    internal class KeyboardSendCtrledAltedMessage : RemoteControlMessage
    {
        /// <summary>
        /// Incoming CTRL+ALT key message. The payload is two 32-bit integers: the key code, then
        /// the state.
        /// </summary>
        public KeyboardSendCtrledAltedMessage()
            : base(MessageType.PC_CTRLED_ALTED_SENDKEY) { }

        /// <summary>
        /// Virtual key code for sending
        /// </summary>
        public int Code { get; private set; }

        /// <summary>
        /// Keyboard state (if ALT/CTRL/SHIFT ... are pressed)
        /// </summary>
        public KeyboardState State { get; private set; }

        /// <summary>
        /// Deserializes payload from reader to internal fields.
        /// </summary>
        /// <param name="reader">reader to obtain data from</param>
        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            Code = reader.ReadInt32();
            // The cast keeps any bits outside the named flags, so unknown values survive
            // unchanged.
            State = (KeyboardState)reader.ReadInt32();
        }
    }
}
