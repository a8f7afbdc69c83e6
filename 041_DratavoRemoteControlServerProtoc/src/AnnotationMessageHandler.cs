using System;
using System.IO;
using Dratavo.Comm.Protocol.RemoteControl;
using Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl;

namespace Dratavo.RemoteControl.Server.Protocol
{
    /// <summary>
    ///  AnnotationMessage decoder class.
    /// </summary>
    public static class AnnotationMessageHandler
    {
        /// <summary>Decodes message from binary stream.</summary>
        /// <param name="stream">Stream with serialized message of PocketComm.</param>
        /// <param name="result">The resultant decoded <see cref="PocketCommMsg"/> instance if the <paramref name="stream"/> has enough data to decode a message; otherwise <c>null</c>.</param>
        /// <param name="encryptionKey">Encryption key for message decoding.</param>
        /// <returns>True if desirialized, false otherwise.</returns>
        public static bool Decode(Stream stream, out PocketCommMsg result, byte encryptionKey)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            // whether the message can be correctly read depends on data sent from
            // the client; this kind of action should not throw an exception, therefore the  special structure with two return values is defined for message deserialization
            long temp_pos = stream.Position;
            // This is a throwaway instance used only to read the command id that selects the
            // concrete annotation message type.
            AnnotationMessage deserializedMessage = new AnnotationMessage();
            deserializedMessage.Deserialize(stream, encryptionKey);

            // Any id not listed here returns false with a null result, and the stream is not
            // rewound to where decoding began.
            switch (deserializedMessage.CommandId)
            {
                case AnnotationMessageType.StartAnnotations:
                    result = new AnnotationStartMessage();
                    break;
                case AnnotationMessageType.StopAnnotations:
                    result = new AnnotationStopMessage();
                    break;
                case AnnotationMessageType.ToggleAnnotations:
                    result = new AnnotationToggleMessage();
                    break;
                case AnnotationMessageType.ResetAnnotations:
                    result = new AnnotationResetMessage();
                    break;
                case AnnotationMessageType.ClearAnnotations:
                    result = new AnnotationClearMessage();
                    break;
                case AnnotationMessageType.SetEraserMode:
                    result = new AnnotationSetEraserModeMessage();
                    break;
                case AnnotationMessageType.SetPenMode:
                    result = new AnnotationSetPenModeMessage();
                    break;
                case AnnotationMessageType.AnnotationsLaser:
                    result = new AnnotationLaserMessage();
                    break;
                default:
                    result = null;
                    return false;
            }
            // The concrete message deserializes the full message from its first byte, so the
            // position saved before the probe read must be restored here.
            stream.Position = temp_pos;    //its needed for correct deserialization
            result.Deserialize(stream, encryptionKey);
            return true;
        }
    }
}
