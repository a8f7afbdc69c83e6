/*
 * Declares lookup, creation, rule linking and rule-based deletion of SMS templates.
 */
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database;

public interface ISMSTemplateDatabaseService
{
    SMSTemplate GetById(ApplicationDbContext context, int id);
    /// <summary>
    /// ruleId may be null at creation and set later with UpdateSMSTemplateRuleId.
    /// </summary>
    SMSTemplate AddSMSTemplate(ApplicationDbContext context, string[] recipients, string textBody, int? ruleId);
    void UpdateSMSTemplateRuleId(ApplicationDbContext context, SMSTemplate template, int ruleId);
    void DeleteByRuleIds(ApplicationDbContext context, IEnumerable<int> ruleIds);
}
