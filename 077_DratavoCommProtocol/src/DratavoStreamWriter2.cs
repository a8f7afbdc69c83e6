using System;
using System.IO;
using System.Text;

namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// Writer for the COMM2 wire format read by <see cref="DratavoStreamReader2"/>: 7-bit encoded
    /// integers and compact UTF-8 strings.
    /// </summary>
    public class DratavoStreamWriter2 : DratavoStreamWriter
    {
        public DratavoStreamWriter2()
        {
        }

        public DratavoStreamWriter2(Stream stream) : base(stream)
        {
        }

        public override CommVersion CommVersion => CommVersion.Comm2;

        /// <summary>
        /// Byte length shifted left by one, low bit clear for UTF-8, then the UTF-8 bytes; null is
        /// written as an empty string.
        /// </summary>
        public override void WriteDratavoString(string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
            Write7BitEncodedInt(bytes.Length << 1);
            base.Write(bytes);
        }

        public override void Write(short value) => Write7BitEncodedInt(value);

        public override void Write(int value) => Write7BitEncodedInt(value);

        public override void WriteLegacy(ulong value) => Write((long)value);

        public override void WriteLegacy(double value) => Write(value);
    }
}
