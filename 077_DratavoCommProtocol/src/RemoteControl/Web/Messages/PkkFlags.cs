using System;

namespace Dratavo.Comm.Protocol.RemoteControl.Web.Messages
{
    /// <summary>
    /// legacy r2 data type message
    /// </summary>
    [Flags]
    public enum PkkFlags
    {
        /// <summary>
        /// Device/client should send screen info
        /// </summary>
        PkkScreenInfo = 0x1,

        /// <summary>
        /// Device/client should send model info
        /// </summary>
        PkkModelInfo = 0x2,

        /// <summary>
        /// Device/client should send system info
        /// </summary>
        PkkSysInfo = 0x4,

        /// <summary>
        /// screen is locked, device need to log on
        /// </summary>
        PkkLogOnRequired = 0x40,

        /// <summary>
        /// Bit 0x80 carries no summary; its meaning rests only on its name.
        /// </summary>
        PkkAvoidSuspend = 0x80,

        /// <summary>
        /// VideoCodec
        /// </summary>
        PkkVideoCodec = 0x2000
    }
}
