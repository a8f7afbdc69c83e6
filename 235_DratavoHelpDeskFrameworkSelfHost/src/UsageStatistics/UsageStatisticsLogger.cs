namespace Dratavo.HelpDesk.Framework.UsageStatistics
{
    using System;
    using System.Globalization;
    using System.Security.Cryptography;
    using System.Text;
    using log4net;

    /// <summary>
    /// Records who uses the help desk: one access line per user, role and session.
    /// </summary>
    public interface IUsageStatisticsLogger
    {
        void LogAccess(string userName, string role, string sessionId);
    }

    /// <summary>
    /// Writes the usage records of one OAuth client to the "UsageStatistics" log; a session is recorded by a hash,
    /// never by its value.
    /// </summary>
    public class UsageStatisticsLogger : IUsageStatisticsLogger
    {
        private static readonly ILog Log = LogManager.GetLogger("UsageStatistics");

        private readonly string _clientId;

        public UsageStatisticsLogger(string clientId)
        {
            _clientId = clientId;
        }

        public void LogAccess(string userName, string role, string sessionId)
        {
            string session = string.Empty;
            if (!string.IsNullOrEmpty(sessionId))
            {
                using (var sha = SHA256.Create())
                {
                    session = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(sessionId)), 0, 8).Replace("-", string.Empty);
                }
            }

            Log.Info(string.Format(CultureInfo.InvariantCulture, "{0:o}\t{1}\t{2}\t{3}\t{4}", DateTime.UtcNow, _clientId, userName, role, session));
        }
    }
}
