/*
 * Describes one file transfer: its URL, file name and token, optional scripts to run before and
 * after, and switches for direction, metadata sync and stopping on failure. Serialize writes the
 * five strings and then the three booleans, and Deserialize must read them back in that same
 * order.
 */
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes
{
    public class FileRedirectInfo
    {
        #region Properties

        public string Url { get; set; }

        public string FileName { get; set; }

        public string Token { get; set; }

        public string PreScript { get; set; }

        public string PostScript { get; set; }

        public bool Upload { get; set; }

        public bool SyncMetadata { get; set; }

        public bool StopOnFailure { get; set; }

        #endregion

        #region Methods

        public void Serialize(DratavoStreamWriter writer)
        {
            writer.WriteDratavoString(Url);
            writer.WriteDratavoString(FileName);
            writer.WriteDratavoString(Token);
            writer.WriteDratavoString(PreScript);
            writer.WriteDratavoString(PostScript);
            // The booleans follow all the strings in the stream, and a peer reading in the current
            // order breaks if either group is reordered.
            writer.Write(Upload);
            writer.Write(SyncMetadata);
            writer.Write(StopOnFailure);
        }

        public void Deserialize(DratavoStreamReader reader)
        {
            Url = reader.ReadDratavoString();
            FileName = reader.ReadDratavoString();
            Token = reader.ReadDratavoString();
            PreScript = reader.ReadDratavoString();
            PostScript = reader.ReadDratavoString();
            Upload = reader.ReadBoolean();
            SyncMetadata = reader.ReadBoolean();
            StopOnFailure = reader.ReadBoolean();
        }

        #endregion
    }
}
