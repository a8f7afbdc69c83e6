/*
 * Sends a Uri as its string form and rebuilds it by parsing the string that is read back.
 */
using System;
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Serialization.Converters
{
    internal sealed class UriConverter : IDratavoCustomSerializer<Uri>
    {
        public void Serialize(DratavoStreamWriter writer, Uri value)
        {
            writer.Write(value.ToString());
        }

        public Uri Deserialize(DratavoStreamReader reader)
        {
            return new Uri(reader.ReadDratavoString());
        }
    }
}
