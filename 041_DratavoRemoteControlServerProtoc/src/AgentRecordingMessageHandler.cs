using Dratavo.Comm.Protocol.RemoteControl;
using Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl;
using System;
using System.IO;

namespace Dratavo.RemoteControl.Server.Protocol
{
    /// <summary>
    ///  AgentRecordingMessage decoder class.
    /// </summary>
    public static class AgentRecordingMessageHandler
    {
        /// <summary>Decodes message from binary stream.</summary>
        /// <param name="stream"> Stream with serialized message of PocketComm.</param>
        /// <param name="result">The resultant decoded <see cref="PocketCommMsg"/> instance if the <paramref name="stream"/> has enough data to decode a message; otherwise <c>null</c>.</param>
        /// <param name="encryptionKey">Encryption key for message decoding.</param>
        /// <returns> True if desirialized, false otherwise.</returns>
        public static bool Decode(Stream stream, out PocketCommMsg result, byte encryptionKey = default /* 0 */)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            // whether the message can be correctly read depends on data sent from the
            // client; this kind of action should not throw an exception, therefore the
            // special structure with two return values is defined for message
            // deserialization
            long temp_pos = stream.Position;
            // The message is read once as the generic base type only to learn its command id; the
            // stream is rewound afterwards so the concrete type can read the same bytes again from
            // the start.
            AgentRecordingMessage deserializedMessage = new AgentRecordingMessage();
            deserializedMessage.Deserialize(stream, encryptionKey);

            // An unknown command id returns false with a null result, and the stream is left past
            // the probed bytes rather than rewound.
            switch (deserializedMessage.CommandId)
            {
                case AgentRecordingMessageTypes.StartRecording:
                    result = new AgentRecordingMessageStart();
                    break;
                case AgentRecordingMessageTypes.StopRecording:
                    result = new AgentRecordingMessageStop();
                    break;
                case AgentRecordingMessageTypes.PauseRecording:
                    result = new AgentRecordingMessagePause();
                    break;
                case AgentRecordingMessageTypes.ResumeRecoridng:
                    result = new AgentRecordingMessageResume();
                    break;
                case AgentRecordingMessageTypes.GetRecording:
                    result = new AgentRecordingMessageGet();
                    break;
                default:
                    result = null;
                    return false;
            }
            // Rewinding is required because the concrete message reads the whole message including
            // its header; without it the concrete type would start mid-message.
            stream.Position = temp_pos;    //its needed for correct deserialization
            result.Deserialize(stream, encryptionKey);
            return true;
        }
    }
}
