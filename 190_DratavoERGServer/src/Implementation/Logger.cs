/*
 * Writes log messages to a daily file through one shared instance. LogInfo queues each message on
 * a new task and returns at once, so messages from different threads may reach the file in any
 * order. WriteMessage builds the file name from configuration and today's date and hands the
 * timestamped text and the size limit from MaxLogFileLength to the shared file helper. Any error
 * while writing is swallowed.
 */
using Dratavo.ERG.Common;using Dratavo.ERG.Infrastructure;using Dratavo.ERG.Server.Configuration;using System;using System.Collections.Generic;using System.Linq;using System.Text;using System.Threading.Tasks;using Dratavo.Diagnostics;

namespace Dratavo.ERG.Server.Implementation
{
    /// <summary>
    /// Helps wrting log info into a file
    /// </summary>
    class Logger : ILogger
    {
        ConfigurationReader config = ConfigurationReader.GetInstance();
        IFileHelper fileHelper = Common.FileHelper.GetInstance();

        #region Singletone

        private static ILogger logObj = null;
        private static object lockObject = new Object();

        private Logger()
        {
        }

        public static ILogger GetInstance()
        {
            // The lock covers both the null check and the creation, so concurrent first calls
            // create only one Logger.
            lock (lockObject)
            {
                if (logObj == null)
                {
                    logObj = new Logger();
                }
            }
            return logObj;
        }
        
        #endregion
        
        /// <summary>
        /// Write message into file.
        /// </summary>
        /// <param name="message"></param>
        public void LogInfo(string message) 
        {
            Task.Factory.StartNew(() => WriteMessage(message));
        }

        private void WriteMessage(string message)
        {
            try
            {
                // Blank or whitespace-only messages are skipped; a null message throws here and is
                // absorbed by the catch.
                if (message.Trim().Length > 0)
                {
                    string path = config.LogFilePath;
                    // With name erg and extension .log the file is erg_ followed by the eight
                    // digits of day, month and year, then .log, so a new file starts each calendar
                    // day.
                    string fileName = string.Format("{0}_{1}{2}",
                        config.LogFileName,            
                        DateTime.Now.ToString("ddMMyyyy"),
                        config.LogFileExtension);

                    fileHelper.WriteIntoFile(path, fileName, DateTime.Now.ToString() + ":" + message, config.MaxLogFileLength);
                }
            }
            catch
            {
            }
        }
    }
}
