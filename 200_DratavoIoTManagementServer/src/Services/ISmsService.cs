/*
 * SMS service contract for sending to raw phone numbers or from a template to affected devices,
 * for template create, fetch, rule-id update and delete, and for a config check. Every member
 * takes the caller's ApplicationDbContext.
 */
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.WebEntities.RuleEntities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.IoT.ManagementServer.Services
{

    /// <summary>
    /// The interface of SMS service.
    /// </summary>
    public interface ISmsService
    {
        /// <summary>
        /// Send the sms to the recipients.
        /// </summary>
        /// <param name="context">The database context.</param>
        Task<(SMSSentStatus, bool)> SendSms(ApplicationDbContext context, string[] recipientsPhoneNumbers, string smsText);

        /// <summary>
        /// Template overload, which returns an SMSSentStatus paired with a bool just like the
        /// raw-number overload.
        /// </summary>
        Task<(SMSSentStatus, bool)> SendSms(ApplicationDbContext context, int smsTemplateId, IList<IDevice> affectedDevices);
        SMSTemplate CreateSmsTemplate(ApplicationDbContext context, ConditionActionView action);
        SMSTemplate GetSmsTemplate(ApplicationDbContext context, int smsTemplateId);
        /// <summary>
        /// Applies one rule id to the whole template list, while the delete below takes only the
        /// rule id.
        /// </summary>
        void UpdateSmsTemplatesRuleId(ApplicationDbContext context, List<SMSTemplate> templates, int ruleId);
        void DeleteSmsTemplatesRuleId(ApplicationDbContext context, int ruleId);

        bool IsSMSConfigEnabled(ApplicationDbContext context);
    }
}
