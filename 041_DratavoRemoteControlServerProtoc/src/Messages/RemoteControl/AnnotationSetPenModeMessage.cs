using Dratavo.Comm.Protocol;
using System;

namespace Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl
{
    /// <summary>
    /// This class represents Annotation Set Pen Mode Message. It is abstraction layer for setting pen on Player.
    /// </summary>
    public class AnnotationSetPenModeMessage : AnnotationMessage
    {
        /// <summary>
        /// Gets or sets the color of the pen stroke.
        /// </summary>
        /// <value>
        /// The color of the stroke.
        /// </value>
        public string StrokeColor { get; set; }

        /// <summary>
        /// Gets or sets the width of the pen stroke.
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

            // The color string is read first and the width second. Swapping them would misread
            // both fields, because the string is variable length and so fixes where the width
            // begins.
            this.StrokeColor = reader.ReadDratavoString();
            this.StrokeWidth = reader.ReadUInt32();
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

            // This order must match the deserializer: the color string first, then the four-byte
            // width.
            writer.WriteDratavoString(this.StrokeColor);
            writer.Write(this.StrokeWidth);
        }
    }
}
