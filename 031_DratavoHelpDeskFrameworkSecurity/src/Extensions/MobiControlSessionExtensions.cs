namespace Dratavo.HelpDesk.Framework.Security.Extensions
{
    public static class MobiControlSessionExtensions
    {
        /// <summary>
        /// The MC console's session cookie ("name=value") for an MC session id, as MC itself names it; null without a session.
        /// </summary>
        public static string FormatMobiControlSessionCookie(this string mcSessionId)
        {
            return string.IsNullOrEmpty(mcSessionId) ? null : "ASP.NET_SessionId=" + mcSessionId;
        }
    }
}
