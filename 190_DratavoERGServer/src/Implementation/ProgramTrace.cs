/*
 * Provides one shared trace object whose level comes from the configured log mode and which
 * forwards messages to the logger. GetInstance creates it under a lock on the first call. The
 * constructor calls GetSwitch, so the level is set before any Write. Write compares each message's
 * severity with that level and passes the messages that qualify to the logger's info output.
 */
using Dratavo.Diagnostics;
using Dratavo.ERG.Infrastructure;
using Dratavo.ERG.Server.Configuration;
using System.Diagnostics;
using Dratavo.ERG.Common;

namespace Dratavo.ERG.Server.Implementation
{
    public class ProgramTrace : IProgramTrace
    {
        private ILogger logger;
        private static object lockObject = new object();
        
        private ConfigurationReader config;
        private TraceSwitch appSwitch;
        private static IProgramTrace logObj;

        private ProgramTrace(ConfigurationReader config, ILogger logger)
        {
            this.logger = logger;
            this.config = config;
            GetSwitch("");
        }

        /// <summary>
        /// Only the first call's config is used; later calls return the existing instance and
        /// ignore their argument. The lock stops two threads from both seeing null and each
        /// building an instance.
        /// </summary>
        public static IProgramTrace GetInstance(ConfigurationReader config)
        {
            lock (lockObject)
            {
                if (logObj == null)
                {
                    logObj = new ProgramTrace(config, Logger.GetInstance());
                }
                return logObj;
            }
        }

        /// <summary>
        /// LogMode is matched case-insensitively against the System.Diagnostics.TraceLevel names,
        /// so "warning" or "WARNING" selects Warning. Any other text falls back to Info. The new
        /// switch replaces the one stored for Write.
        /// </summary>
        public System.Diagnostics.TraceSwitch GetSwitch(string logName)
        {
            TraceSwitch appSwitch = new System.Diagnostics.TraceSwitch("Log Switch", "Switch in file");
            if (config.LogMode.ToUpper() == System.Diagnostics.TraceLevel.Error.ToString().ToUpper())
            {
                appSwitch.Level = System.Diagnostics.TraceLevel.Error;
            }
            else if (config.LogMode.ToUpper() == System.Diagnostics.TraceLevel.Info.ToString().ToUpper())
            {
                appSwitch.Level = System.Diagnostics.TraceLevel.Info;
            }
            else if (config.LogMode.ToUpper() == System.Diagnostics.TraceLevel.Verbose.ToString().ToUpper())
            {
                appSwitch.Level = System.Diagnostics.TraceLevel.Verbose;
            }
            else if (config.LogMode.ToUpper() == System.Diagnostics.TraceLevel.Warning.ToString().ToUpper())
            {
                appSwitch.Level = System.Diagnostics.TraceLevel.Warning;
            }
            else if (config.LogMode.ToUpper() == System.Diagnostics.TraceLevel.Off.ToString().ToUpper())
            {
                appSwitch.Level = System.Diagnostics.TraceLevel.Off;
            }
            else
            {
                appSwitch.Level = System.Diagnostics.TraceLevel.Info;
            }
            this.appSwitch = appSwitch;
            return appSwitch;
        }


        public void Write(Dratavo.Diagnostics.TraceLevel severity, string logName, string message)
        {
            // A message passes when the switch level, as an integer, is at least the severity's
            // integer value plus one. With the switch at Info (3), severities whose value is 2 or
            // lower are written. Every passing message goes to LogInfo whatever its severity.
            if ((int)this.appSwitch.Level >= (int)severity+1)
            {
                this.logger.LogInfo(message);
            }
        }
    }
}
