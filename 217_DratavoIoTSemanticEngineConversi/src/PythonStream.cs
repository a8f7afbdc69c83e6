/*
 * MemoryStream whose Write logs each chunk as UTF-8 text at debug level instead of buffering it;
 * SemanticScriptEngine points Python output here.
 */
using System.IO;
using System.Reflection;
using System.Text;
using Serilog;

namespace Dratavo.IoT.SemanticEngine.Conversions
{
    internal class PythonStream : MemoryStream
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        public override void Write(byte[] buffer, int offset, int count)
        {
            Log.Debug(Encoding.UTF8.GetString(buffer, offset, count));
        }
    }
}
