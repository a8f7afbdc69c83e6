/*
 * Declares per-device rule suspension records keyed by a rule id paired with a device id, with
 * bulk removal for either side of the pair.
 */
using Dratavo.IoT.ManagementServer.Database;

namespace Dratavo.IoT.ManagementServer.Services.Database
{
    public interface IRuleDeviceSuspensionDatabaseService
    {
        /// <summary>
        /// SuspendRule, ActivateRule and IsRuleSuspended all take the same rule and device pair.
        /// </summary>
        void SuspendRule(ApplicationDbContext context, int ruleId, int deviceId);
        void ActivateRule(ApplicationDbContext context, int ruleId, int deviceId);
        bool IsRuleSuspended(ApplicationDbContext context, int ruleId, int deviceId);
        void DeleteAllRuleSuspensions(ApplicationDbContext context, int ruleId);
        void DeleteAllDeviceSuspensions(ApplicationDbContext context, int deviceId);
    }
}
