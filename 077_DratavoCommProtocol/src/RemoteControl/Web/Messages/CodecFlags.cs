/*
 * Bit flags for codec options, using bits 0x10 through 0x80 only.
 */
using System;

namespace Dratavo.Comm.Protocol.RemoteControl.Web.Messages
{
    [Flags]
    public enum CodecFlags
    {
        CodecVideo = 0x10,
        CodecMixed = 0x20,
        CodecJpeg = 0x40,
        CodecRotationNonWindows = 0x80
    }
}
