/*
 * Writes each message to the console in a colour chosen by its level. A lock is held across
 * setting the colour, writing and restoring it, so a concurrent caller never records another
 * call's temporary colour as the one to restore.
 */
using System;

namespace Dratavo.RemoteControl.Logging.Loggers
{
    public class ConsoleLogger : ILogger
    {
        /// <summary>
        /// Static, so every ConsoleLogger instance shares one lock over the process-wide console.
        /// </summary>
        private static readonly object SyncLock = new object();
        public void Log(string message, Logger.LogLevel level)
        {
            ConsoleColor previousColor;
            lock (SyncLock)
            {
                previousColor = ConfigureForegroundColor(level);
                Console.WriteLine(message);
                RestoreForegroundColor(previousColor);
            }
        }

        private ConsoleColor ConfigureForegroundColor(Logger.LogLevel level)
        {
            ConsoleColor previousColor = Console.ForegroundColor;
            // Starting from the current colour means Debug, which no case matches, prints in
            // whatever colour is already set.
            ConsoleColor color = previousColor;
            switch (level)
            {
                case Logger.LogLevel.Info:
                    color = ConsoleColor.Green;
                    break;
                case Logger.LogLevel.Error:
                    color = ConsoleColor.Red;
                    break;
                case Logger.LogLevel.Warning:
                    color = ConsoleColor.DarkYellow;
                    break;
            }
            Console.ForegroundColor = color;
            return previousColor;
        }

        private void RestoreForegroundColor(ConsoleColor color)
        {
            Console.ForegroundColor = color;
        }
    }
}
