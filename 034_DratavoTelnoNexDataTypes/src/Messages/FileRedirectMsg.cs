/*
 * Carries a settings string and a list of FileRedirectInfo entries. Each entry writes and reads
 * its own fields through the callbacks passed to the list helpers.
 */
using System.Collections.Generic;
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Messages
{
    public class FileRedirectMsg : Message
    {
        public FileRedirectMsg() :
            base((int)MessageType.FileRedirect)
        {
            SignMessage = true;
        }

        [MessageLog]
        public string Settings { get; set; }

        [MessageLog]
        public List<FileRedirectInfo> Files { get; private set; } = new List<FileRedirectInfo>();

        public override void Clear()
        {
            base.Clear();

            Files.Clear();
        }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            writer.WriteDratavoString(Settings);
            writer.Write(Files, (w, i) => i.Serialize(w));
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            Settings = reader.ReadDratavoString();
            // Deserializing assigns a new list to Files instead of adding to the existing one, so
            // entries held before the read are dropped.
            Files = reader.ReadList(r =>
            {
                var fri = new FileRedirectInfo();

                fri.Deserialize(r);

                return fri;
            });
        }
    }
}
