using System.IO;
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
    /// <summary>
    /// Error acknowledgement message
    /// </summary>
    public class AckErrorMsg : Message
    {
        [MessageLog]
        public ErrorCode Error { get; set; }
        [MessageLog]
        public int ExtraCode { get; set; }
        [MessageLog]
        public string Url { get; set; }

        #region Constructor

        /// <summary>
        /// Default constructor.
        /// </summary>
        public AckErrorMsg()
            : base((int)MessageType.AckError)
        {
        }

        #endregion

        #region Message overrides

        /// <summary>
        /// Serializes the message specific fields
        /// </summary>
        /// <param name="writer">Writer to where the fields should be serialized.</param>
        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            // The error code goes as an Int32 so it reads back with ReadInt32.
            writer.Write((int)Error);
            writer.Write(ExtraCode);
            // The URL is written only when present, so an empty URL leaves the payload ending
            // after ExtraCode.
            if (!string.IsNullOrEmpty(Url))
            {
                writer.WriteDratavoString(Url);
            }
        }

        /// <summary>
        /// Deserializes the message specific fields.
        /// </summary>
        /// <param name="reader">Reader from where the fields should be deserialized.</param>
        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            Error = (ErrorCode)reader.ReadInt32();
            // A shorter payload from a sender without ExtraCode ends here; running out of data is
            // treated as code zero.
            try
            {
                ExtraCode = reader.ReadInt32();
            }
            catch (EndOfStreamException)
            {
                // Extra code is newly added so old protocol might not give this. 
                ExtraCode = 0;
            }

            // The URL is optional on the wire, both because the writer omits empty values and
            // because older senders never send it.
            try
            {
                Url = reader.ReadDratavoString();
            }
            catch (EndOfStreamException)
            {
                // Url is newly added, ignore if it does not exist
                Url = null;
            }
        }

        #endregion
    }
}
