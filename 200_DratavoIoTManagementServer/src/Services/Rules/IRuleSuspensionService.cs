/*
 * Declares the rule suspension checks: rule-wide, per device, per group, and per rule tree for a
 * device or group. It also lists the devices in a group's subtree that are not suspended.
 */
using System.Collections.Generic;

using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Services.Rules
{
    public interface IRuleSuspensionService
    {
        bool IsRuleSuspended(ApplicationDbContext context, int ruleId);
        bool IsRuleSuspendedForDevice(ApplicationDbContext context, int ruleId, int deviceId);
        bool IsRuleSuspendedForGroup(ApplicationDbContext context, int ruleId, int groupId);
        bool IsRuleTreeSuspendedForDevice(ApplicationDbContext context, int ruleId, int deviceId);
        bool IsRuleTreeSuspendedForGroup(ApplicationDbContext context, int ruleId, int groupId);
        /// <summary>
        /// Narrows by a device type id as well as by the rule and group ids.
        /// </summary>
        IEnumerable<Device> GetNotSuspendedDevicesInSubTree(ApplicationDbContext context, int ruleId, int groupId, int deviceTypeId);
    }
}
