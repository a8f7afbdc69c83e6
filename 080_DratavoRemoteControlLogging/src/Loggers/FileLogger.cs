/*
 * Appends each message as one line to rcs.log in the current working directory. A fresh writer is
 * opened for every call and closed afterwards, so no file handle is held between calls.
 */
using System.IO;

namespace Dratavo.RemoteControl.Logging.Loggers
{
    public class FileLogger : ILogger
    {
        private const string LogFilename = "rcs.log";
        private StreamWriter _fileStreamWriter;

        public void Log(string message, Logger.LogLevel level)
        {
            Open();
            _fileStreamWriter.WriteLine(message);
            Close();
        }

        private void Open()
        {
            // Resolved on every call, so changing the working directory moves where later lines
            // go.
            string filePath = string.Format("{0}\\{1}", Directory.GetCurrentDirectory(), LogFilename);
            _fileStreamWriter = new StreamWriter(filePath, true) { AutoFlush = true };
        }

        private void Close()
        {
            if (_fileStreamWriter != null)
            {
                _fileStreamWriter.Close();
                _fileStreamWriter.Dispose();
                _fileStreamWriter = null;
            }
        }
    }
}
