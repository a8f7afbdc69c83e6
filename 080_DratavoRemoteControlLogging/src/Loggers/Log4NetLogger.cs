/*
 * Forwards messages to a log4net logger. If nothing has configured log4net yet, it is configured
 * once from the application's XML configuration. The static constructor runs before first use,
 * gets the named logger and caches whether any level is enabled. Log then maps each level to the
 * matching log4net call, checking that the level is enabled first.
 */
using log4net;
using System;
using System.Text;

namespace Dratavo.RemoteControl.Logging.Loggers
{
    public class Log4NetLogger : ILogger
    {
        private static readonly ILog Log4Net;
        private static readonly bool IsLoggerEnabled;
        static Log4NetLogger()
        {
            Log4Net = LogManager.GetLogger("Html5Rc");

           if (!LogManager.GetRepository().Configured)
           {
                StringBuilder logPath = new StringBuilder(512);
                logPath.Append(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)).Append(@"\DRATAVO");
                // Set before Configure so the XML configuration can refer to LogPath, the DRATAVO
                // folder under common application data, for example in its appender file paths.
                log4net.GlobalContext.Properties["LogPath"] = logPath.ToString();
                log4net.Config.XmlConfigurator.Configure();
           }

            // Computed once here, so level changes made after type initialisation do not re-enable
            // a logger that started with every level off.
            IsLoggerEnabled = Log4Net.IsDebugEnabled || Log4Net.IsErrorEnabled
               || Log4Net.IsFatalEnabled || Log4Net.IsInfoEnabled || Log4Net.IsWarnEnabled;
        }
        public void Log(string message, Logger.LogLevel level)
        {
            if (!IsLoggerEnabled)
            {
                return;
            }

            switch (level)
            {
                case Logger.LogLevel.Debug:
                    if (Log4Net.IsDebugEnabled)
                    {
                        Log4Net.Debug(message);
                    }
                    break;
                case Logger.LogLevel.Error:
                    if (Log4Net.IsErrorEnabled)
                    {
                        Log4Net.Error(message);
                    }
                    break;
                case Logger.LogLevel.Info:
                    if (Log4Net.IsInfoEnabled)
                    {
                        Log4Net.Info(message);
                    }
                    break;
                case Logger.LogLevel.Warning:
                    if (Log4Net.IsWarnEnabled)
                    {
                        Log4Net.Warn(message);
                    }
                    break;
                // Reached only by values outside the defined enum, such as a cast integer, and
                // these are logged as Debug.
                default:
                    if (Log4Net.IsDebugEnabled)
                    {
                        Log4Net.Debug(message);
                    }
                    break;
            }
        }
    }
}
