/*
 * An immutable install log entry holding three integer codes, a text and a login. Unlike the other
 * records here, its constructor checks nothing, so null text or login are stored as given.
 */
namespace Dratavo.TelnoNex.Persistence.Abstractions
{
    public sealed class InstallLog
    {
        public InstallLog(int logEvent, int severity, int eventClass, string text, string login)
        {
            LogEvent = logEvent;
            Severity = severity;
            EventClass = eventClass;
            Text = text;
            Login = login;
        }

        public int LogEvent { get; }

        public int Severity { get; }

        public int EventClass { get; }

        public string Text { get; }

        public string Login { get; }
    }
}
