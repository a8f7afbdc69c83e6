using System;

namespace Dratavo.RemoteControl.Server.Protocol
{
    /// <summary>
    /// Object representing the PocketComm message handling state
    /// </summary>
    public class ProtocolContext
    {
        /// <summary>
        /// Encryption state
        /// </summary>
        public byte DecryptionCode { get; set; }
        /// <summary>
        /// Image type for decoding
        /// </summary>
        public byte ImageCodecFlags { get; set; }
    }
}
