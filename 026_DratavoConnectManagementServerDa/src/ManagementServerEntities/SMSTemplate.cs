/*
 * Database entity for an SMS template with a text body, an optional rule and a recipient list.
 */
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;

namespace Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities
{
    public class SMSTemplate : IDatabaseEntity
    {
        public int Id { get; set; }
        public string TextBody { get; set; }

        public int? RuleId { get; set; }
        public virtual Rule Rule { get; set; }

        public string[] Recipients { get; set; }
        /// <summary>
        /// Reading joins recipients with commas and treats null as empty; setting splits on commas,
        /// so "a,b" gives two entries, and a null value throws.
        /// </summary>
        public string RecipientsString { get => string.Join(",", Recipients ?? new string[0]); set => Recipients = value.Split(','); }
    }
}
