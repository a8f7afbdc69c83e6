/*
 * Stores per-device rule suspensions as rows that each link one rule to one device; a row's
 * presence means the rule is suspended for that device. Suspending adds a row only when none
 * exists and both the rule and the device are found. Activating removes every matching row, and
 * checking tests for any matching row. The bulk deletes clear all rows for a rule or for a device,
 * and each write method calls SaveChanges itself.
 */
using System.Linq;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Services.Database
{
    public class RuleDeviceSuspensionDatabaseService : IRuleDeviceSuspensionDatabaseService
    {
        public void DeleteAllRuleSuspensions(ApplicationDbContext context, int ruleId)
        {
            context.DeleteWhere<RuleDeviceSuspension>(x => x.RuleId == ruleId);
            context.SaveChanges();
        }

        public void DeleteAllDeviceSuspensions(ApplicationDbContext context, int deviceId)
        {
            context.DeleteWhere<RuleDeviceSuspension>(x => x.DeviceId == deviceId);
            context.SaveChanges();
        }

        public void SuspendRule(ApplicationDbContext context, int ruleId, int deviceId)
        {
            var suspensions = (from c in context.RuleDeviceSuspensions where c.RuleId == ruleId && c.DeviceId == deviceId select c).ToList();
            Device device = context.Devices.Find(deviceId);
            Rule rule = context.Rules.Find(ruleId);

            // Suspending twice leaves a single row, and unknown rule or device ids are ignored
            // without raising an error.
            if(suspensions.Count == 0 && device != null && rule != null)
            {
                var suspension = new RuleDeviceSuspension()
                {
                    Rule = rule,
                    Device = device
                };

                context.RuleDeviceSuspensions.Add(suspension);
            }

            // SaveChanges runs even when nothing was added, which still flushes any other changes
            // pending on the context.
            context.SaveChanges();
        }

        public void ActivateRule(ApplicationDbContext context, int ruleId, int deviceId)
        {
            var suspensions = (from c in context.RuleDeviceSuspensions where c.RuleId == ruleId && c.DeviceId == deviceId select c).ToList();

            if(suspensions.Count > 0)
            {
                suspensions.ForEach(c => context.RuleDeviceSuspensions.Remove(c));
            }

            context.SaveChanges();
        }

        public bool IsRuleSuspended(ApplicationDbContext context, int ruleId, int deviceId)
        {
            return (from c in context.RuleDeviceSuspensions where c.RuleId == ruleId && c.DeviceId == deviceId select c).ToList().Count > 0;
        }
    }
}
