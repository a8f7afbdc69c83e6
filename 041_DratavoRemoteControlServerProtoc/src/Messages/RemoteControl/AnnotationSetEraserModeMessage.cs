using Dratavo.Comm.Protocol;
using System;

namespace Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl
{
    /// <summary>
    /// This class represents Annotation Set Eraser Mode Message. This is abstraction layer for setting eraser mode on Player.
    /// </summary>
    public class AnnotationSetEraserModeMessage : AnnotationMessage
    {
        /// <summary>
        /// Gets or sets the width of the eraser stroke.
        /// </summary>
        /// <value>
        /// The width of the stroke.
        /// </value>
        public uint StrokeWidth { get; set; }

        /// <summary>
        /// Deserializes the annotation payload.
        /// </summary>
        /// <param name="reader">The stream with which to deserialize with.</param>
        public override void DeserializeAnnotationPayload(DratavoStreamReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // The stroke width is four bytes as an unsigned value, so it can never be negative.
            // The base class calls this only when the stream is longer than one byte.
            StrokeWidth = reader.ReadUInt32();
        }

        /// <summary>
        /// Serializes the annotation payload.
        /// </summary>
        /// <param name="writer">The stream with which to serialize with.</param>
        public override void SerializeAnnotationPayload(DratavoStreamWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // The width is written as four bytes. The reader expects this to be the only field
            // after the command byte.
            writer.Write(StrokeWidth);
        }
    }
}
