using System.Text;

namespace Dratavo.ExpressionFilters.Core.Version;

public sealed partial class Version
{
    /// <summary>
    /// Rebuilds the dotted text from the strict byte form, one length byte then that many ASCII
    /// digits per segment. Example: [1,'1',2,'1','0'] gives "1.10".
    /// </summary>
    private static string DecodeStrictVersionString(ReadOnlySpan<byte> versionBytes)
    {
        var builder = new StringBuilder(versionBytes.Length);
        var index = 0;
        while (index < versionBytes.Length)
        {
            var length = versionBytes[index++];
            if (builder.Length > 0)
            {
                builder.Append('.');
            }
            builder.Append(Encoding.ASCII.GetString(versionBytes.Slice(index, length)));
            index += length;
        }
        return builder.ToString();
    }
}
