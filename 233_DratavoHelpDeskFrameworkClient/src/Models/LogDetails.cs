namespace Dratavo.HelpDesk.Framework.Client.Models
{
    /// <summary>
    /// A log file written by a file appender.
    /// </summary>
    public class LogDetails
    {
        public string Name { get; set; }

        public string File { get; set; }
    }

    /// <summary>
    /// A logger and whether it also writes to its parents' appenders.
    /// </summary>
    public class LoggerDetails
    {
        public string Name { get; set; }

        public bool Additivity { get; set; }
    }
}
