using System;

namespace Dratavo.Comm.Protocol.RemoteControl.Web.Messages
{
    /// <summary>
    /// Option flags for web remote control messages
    /// </summary>
    [Flags]
    public enum WebRcFlags : int
    {
        /// <summary>
        /// Low bits are request options and high bits image options; values are on the wire, so
        /// never renumber.
        /// </summary>
        SoftReset = 0x1,
        ForceRC = 0x2,
        DeviceProjection = 0x8,
        PCCommands = 0x10,
        ScreenInfo = 0x20,
        ModelInfo = 0x40,
        ReversedImage = 0x1000000,
        CompressedJfif = 0x2000000,
        AckRequired = 0x8000000
    }
}
