/*
 * Writes the four Version components as Int32 values; unset Build and Revision are -1, so
 * Version(1, 2) goes out as 1, 2, -1, -1.
 */
using System;
using Dratavo.Comm.Protocol;

namespace Dratavo.TelnoNex.DataTypes.Serialization.Converters
{
    internal sealed class VersionConverter : IDratavoCustomSerializer<Version>
    {
        public void Serialize(DratavoStreamWriter writer, Version value)
        {
            writer.Write(value.Major);
            writer.Write(value.Minor);
            writer.Write(value.Build);
            writer.Write(value.Revision);
        }

        public Version Deserialize(DratavoStreamReader reader)
        {
            var major = reader.ReadInt32();
            var minor = reader.ReadInt32();
            var build = reader.ReadInt32();
            var revision = reader.ReadInt32();

            // Negative components pick the shorter constructor, because Version constructors
            // reject negative parts; the values 1, 2, -1, -1 rebuild Version(1, 2).
            return build < 0 ? new Version(major, minor) : revision < 0 ? new Version(major, minor, build) : new Version(major, minor, build, revision);
        }
    }
}
