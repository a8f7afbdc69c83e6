using Dratavo.Comm.Protocol;
using System;
using System.Globalization;

namespace Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl
{
    /// <summary>
    /// This class represents the Annotation Start message.
    /// </summary>
    public class AnnotationStartMessage : AnnotationMessage
    {
        /// <summary>
        /// Gets or sets the operation mode.
        /// </summary>
        /// <value>
        /// The operation mode.
        /// </value>
        public AnnotationOperatingModes OperationMode { get; set; }

        /// <summary>
        /// Gets or sets the drawing mode.
        /// </summary>
        /// <value>
        /// The drawing mode.
        /// </value>
        public AnnotationDrawingModes DrawingMode { get; set; }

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

            // Each mode takes one byte, with the operating mode first. An unknown byte still
            // becomes an enum value and does not throw.
            this.OperationMode = (AnnotationOperatingModes)Enum.ToObject(typeof(AnnotationOperatingModes), reader.ReadByte());
            this.DrawingMode = (AnnotationDrawingModes)Enum.ToObject(typeof(AnnotationDrawingModes), reader.ReadByte());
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

            // Convert.ToByte throws OverflowException if an enum value falls outside 0 to 255.
            // This keeps each mode at exactly one byte, which is what the reader expects.
            writer.Write(Convert.ToByte(this.OperationMode, CultureInfo.InvariantCulture));
            writer.Write(Convert.ToByte(this.DrawingMode, CultureInfo.InvariantCulture));
        }
    }
}
