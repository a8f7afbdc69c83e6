/*
 * Stores an email subject, text body, optional rule link and recipient list, with a comma-joined
 * string view of the recipients.
 */
using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;

namespace Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities
{
    /// <summary>
    /// Defines the email template format
    /// </summary>
    public class EmailTemplate : IDatabaseEntity
    {
        public int         Id              { get; set; }
        public string      Subject         { get; set; }
        public string      TextBody        { get; set; }
        public int?        RuleId          { get; set; }
        public virtual Rule Rule           { get; set; }

        public string[] Recipients { get; set; }
        
        public string RecipientsString
        {
            // Reads give an empty string for a null list. Writes split on commas without trimming,
            // so "a, b" keeps the leading space in " b", and a null value throws.
            get => Recipients == null ? "" : string.Join(",", Recipients);
            set => Recipients = value.Split(',');
        }
    }
}
