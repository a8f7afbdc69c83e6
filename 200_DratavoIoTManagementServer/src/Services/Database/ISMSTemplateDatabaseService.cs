/*
 * Declares SMS template storage: fetching a template by id, adding one with recipients, a text
 * body and an optional rule id, attaching a rule id afterwards, and deleting templates by rule
 * ids.
 */
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.IoT.ManagementServer.Services.Database
{
    public interface ISMSTemplateDatabaseService
    {
        SMSTemplate GetById(ApplicationDbContext context, int id);

        SMSTemplate AddSMSTemplate(ApplicationDbContext context, string[] recipients, string textBody, int? ruleId);

        void UpdateSMSTemplateRuleId(ApplicationDbContext context,SMSTemplate template, int ruleId);

        void DeleteByRuleIds(ApplicationDbContext context, IEnumerable<int> ruleIds);
    }
}
