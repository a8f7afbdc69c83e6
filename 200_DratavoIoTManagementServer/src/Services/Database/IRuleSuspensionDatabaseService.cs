/*
 * Declares rule-wide suspension keyed by rule id alone, unlike the device and group variants,
 * which add a second id.
 */
using Dratavo.IoT.ManagementServer.Database;

namespace Dratavo.IoT.ManagementServer.Services.Database
{
    public interface IRuleSuspensionDatabaseService
    {
        void SuspendRule(ApplicationDbContext context, int ruleId);
        bool IsRuleSuspended(ApplicationDbContext context, int ruleId);
        void DeleteRuleSuspension(ApplicationDbContext context, int ruleId);
    }
}
