/*
 * Saves and loads a single log-level string through the ObjectPersister base. The data lives in
 * LogLevelStore.dat under the directory returned by Paths.GetPathSettings(), and the path is fixed
 * at construction.
 */
using Dratavo.Connect.Common.Logging;
using System.IO;

namespace Dratavo.Connect.Common.LocalSettings
{
    public class LogLevelStore : ObjectPersister
    {
        public LogLevelStore(ILogWrapper log) : base(GetPath(), null, log)
        {
        }

        public void SetLogLevel(string level)
        {
            Write(level, false);
        }

        public string GetLoglevel()
        {

            return Read<string>();
        }

        private static string GetPath()
        {
            return Path.Combine(Paths.GetPathSettings(), "LogLevelStore.dat");
        }
    }
}
