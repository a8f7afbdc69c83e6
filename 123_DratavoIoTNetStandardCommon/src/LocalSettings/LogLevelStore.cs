using System.IO;
using Dratavo.IoT.NetStandardCommon.Logging;

namespace Dratavo.IoT.NetStandardCommon.LocalSettings
{
    /// <summary>
    ///   Writes and reads a string file If data is compromised, the file is deleted and null is returned
    /// </summary>
    public class LogLevelStore : ObjectPersister
    {
        /// <summary>
        ///   Initializes a new instance of the <see cref="LogLevelStore" /> class.
        /// </summary>
        /// <param name="log"></param>
        public LogLevelStore(ILogWrapper log) : base(GetPath(), null, log) { }

        public void SetLogLevel(string level)
        {
            Write(level);
        }
        public string GetLoglevel() => Read<string>();

        private static string GetPath() => Path.Combine(Paths.GetPathSettings(), "LogLevelStore.dat");

    }
}
