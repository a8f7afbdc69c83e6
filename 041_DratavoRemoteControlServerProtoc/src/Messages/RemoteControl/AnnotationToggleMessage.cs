using Dratavo.Comm.Protocol;
using System;

namespace Dratavo.RemoteControl.Server.Protocol.Messages.RemoteControl
{
    /// <summary>
    /// This class represents the Annotation Toggle Message. This is a request message from Server to ON or OFF annotation on Player.
    /// </summary>
    public class AnnotationToggleMessage : AnnotationMessage
    {
        /// <summary>
        /// False - Off
        /// True - On
        /// </summary>
        /// <value>
        ///   <c>true</c> if [toggle state]; otherwise, <c>false</c>.
        /// </value>
        public bool ToggleState { get; set; }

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

            // Any nonzero byte reads as true. For example, 0 gives false and both 1 and 255 give
            // true.
            this.ToggleState = Convert.ToBoolean(reader.ReadByte());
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

            // The state is written as one byte, 1 for true and 0 for false.
            writer.Write(Convert.ToByte(this.ToggleState));
        }
    }
}
