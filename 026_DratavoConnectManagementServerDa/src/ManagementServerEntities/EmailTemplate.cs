/*
 * Holds an email subject, body and recipient list, optionally tied to a rule.
 */
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;

namespace Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities
{
    public class EmailTemplate : IDatabaseEntity
    {
        public int Id { get; set; }

        public string Subject { get; set; } = null!;

        public string TextBody { get; set; } = null!;

        public int? RuleId { get; set; }

        public virtual Rule? Rule { get; set; }

        public string[] Recipients { get; set; } = null!;

        /// <summary>
        /// Gives a comma-joined view of Recipients, and a null Recipients reads as an empty string.
        /// Setting an empty string gives one empty entry, and spaces after commas are kept in the
        /// entries.
        /// </summary>
        public string RecipientsString
        {
            get => string.Join(",", Recipients ?? new string[0]);
            set => Recipients = value.Split(',');
        }
    }
}
