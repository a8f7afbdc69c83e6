/*
 * Database entity for a Slack message template with a channel and message, optionally tied to a
 * rule.
 */
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;

namespace Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities
{
    public class SlackMessageTemplate : IDatabaseEntity
    {
        /// <summary>
        /// These length limits are exposed for callers; nothing in this class enforces them.
        /// </summary>
        public static readonly int ChannelMaxLength = 80;
        public static readonly int MessageMaxLength = 250;

        public int Id { get; set; }

        public string Channel { get; set; }

        public string Message { get; set; }

        public int? RuleId { get; set; }

        public virtual Rule Rule { get; set; }
    }
}
