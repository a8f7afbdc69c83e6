/*
 * A memory stream whose Write is overridden to decode the given slice as UTF-8 and log it at debug
 * level.
 */
using Serilog;
using System.IO;
using System.Reflection;
using System.Text;

namespace Dratavo.Connect.SemanticEngine.Conversions;

internal class PythonStream : MemoryStream
{
    private static readonly ILogger Log =
        Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    public override void Write(byte[] buffer, int offset, int count)
    {
        Log.Debug(Encoding.UTF8.GetString(buffer, offset, count));
    }
}
