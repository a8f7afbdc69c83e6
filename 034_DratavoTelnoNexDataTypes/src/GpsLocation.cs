/*
 * Holds a position fix and writes or reads it as two coordinates followed by three whole-number
 * values. ValidFields and HorizontalDilutionOfPrecision are neither written nor read, so after
 * Deserialize they keep whatever values the object held before.
 */
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes
{
    public class GpsLocation
    {
        #region Properties

        [MessageLog]
        public double Latitude;

        [MessageLog]
        public double Longitude;

        public float Altitude;

        public float Heading;

        public float Speed;

        public uint ValidFields;

        public float HorizontalDilutionOfPrecision;

        #endregion

        #region Methods

        public void Serialize(DratavoStreamWriter writer)
        {
            writer.WriteLegacy(Latitude);
            writer.WriteLegacy(Longitude);
            // Casting to uint drops the fraction, so an Altitude of 12.7 is sent and read back as
            // 12.
            writer.Write((uint)Altitude);
            writer.Write((uint)Heading);
            writer.Write((uint)Speed);
        }

        public void Deserialize(DratavoStreamReader reader)
        {
            Latitude = reader.ReadDoubleLegacy();
            Longitude = reader.ReadDoubleLegacy();
            Altitude = reader.ReadUInt32();
            Heading = reader.ReadUInt32();
            Speed = reader.ReadUInt32();
        }

        #endregion
    }
}
