/*
 * Answers whether a rule is suspended at three levels, globally, for a group or for a device, and
 * collects the devices a rule should still act on. A global suspension, checked through
 * RuleSuspensionDatabaseService, makes every check here report the rule as suspended. The tree
 * variants also walk up the group hierarchy, so a suspension on any ancestor group counts.
 * GetNotSuspendedDevicesInSubTree walks down from a group breadth-first, skipping suspended
 * subgroups and devices. All state lives in the database behind the injected services and the
 * context passed to each call.
 */
using System.Collections.Generic;
using System.Linq;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.Services.Database;
using Dratavo.IoT.ManagementServer.Services.DeviceGroups;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Services.Rules
{
    public class RuleSuspensionService : IRuleSuspensionService
    {
        public RuleSuspensionService(IDevicesDatabaseService devicesDatabaseService, IDeviceGroupsDatabaseService deviceGroupsDatabaseService, IRuleSuspensionDatabaseService ruleSuspensionDatabaseService, IRuleDeviceSuspensionDatabaseService ruleDeviceSuspensionDatabaseService, IRuleGroupSuspensionDatabaseService ruleGroupSuspensionDatabaseService, IGroupTreeTraversalService groupTreeTraversalService)
        {
            DevicesDatabaseService = devicesDatabaseService;
            DeviceGroupsDatabaseService = deviceGroupsDatabaseService;
            RuleSuspensionDatabaseService = ruleSuspensionDatabaseService;
            RuleDeviceSuspensionDatabaseService = ruleDeviceSuspensionDatabaseService;
            RuleGroupSuspensionDatabaseService = ruleGroupSuspensionDatabaseService;
            GroupTreeTraversalService = groupTreeTraversalService;
        }

        private IDevicesDatabaseService DevicesDatabaseService { get; }

        private IDeviceGroupsDatabaseService DeviceGroupsDatabaseService { get; }

        private IRuleSuspensionDatabaseService RuleSuspensionDatabaseService { get; }

        private IRuleDeviceSuspensionDatabaseService RuleDeviceSuspensionDatabaseService { get; }

        private IRuleGroupSuspensionDatabaseService RuleGroupSuspensionDatabaseService { get; }

        private IGroupTreeTraversalService GroupTreeTraversalService { get; }

        public bool IsRuleSuspended(ApplicationDbContext context, int ruleId)
        {
            return RuleSuspensionDatabaseService.IsRuleSuspended(context, ruleId);
        }

        public bool IsRuleSuspendedForDevice(ApplicationDbContext context, int ruleId, int deviceId)
        {
            // This checks only the device itself; suspensions on the device's groups are ignored
            // here, unlike in IsRuleTreeSuspendedForDevice.
            return RuleDeviceSuspensionDatabaseService.IsRuleSuspended(context, ruleId, deviceId) || RuleSuspensionDatabaseService.IsRuleSuspended(context, ruleId);
        }

        public bool IsRuleSuspendedForGroup(ApplicationDbContext context, int ruleId, int groupId)
        {
            return RuleGroupSuspensionDatabaseService.IsRuleSuspended(context, ruleId, groupId) || RuleSuspensionDatabaseService.IsRuleSuspended(context, ruleId);
        }

        public bool IsRuleTreeSuspendedForDevice(ApplicationDbContext context, int ruleId, int deviceId)
        {
            // Direct and global suspensions are checked first, so the ancestor lookup is skipped
            // whenever they already decide the answer.
            if (RuleDeviceSuspensionDatabaseService.IsRuleSuspended(context, ruleId, deviceId) || RuleSuspensionDatabaseService.IsRuleSuspended(context, ruleId))
            {
                return true;
            }

            var ancestors = GroupTreeTraversalService.GetDeviceAncestors(context, deviceId);

            // Any stops at the first suspended ancestor; with ancestors A and B where only B
            // suspends the rule, the result is true.
            return ancestors.Any(group => RuleGroupSuspensionDatabaseService.IsRuleSuspended(context, ruleId, group.Id));
        }

        public bool IsRuleTreeSuspendedForGroup(ApplicationDbContext context, int ruleId, int groupId)
        {
            if(RuleGroupSuspensionDatabaseService.IsRuleSuspended(context, ruleId, groupId) || RuleSuspensionDatabaseService.IsRuleSuspended(context, ruleId))
            {
                return true;
            }

            var ancestors = GroupTreeTraversalService.GetGroupAncestors(context, groupId);

            // Follows the same order as the device variant: the group and global checks first,
            // then each ancestor of the group.
            return ancestors.Any(group => RuleGroupSuspensionDatabaseService.IsRuleSuspended(context, ruleId, group.Id));
        }

        public IEnumerable<Device> GetNotSuspendedDevicesInSubTree(ApplicationDbContext context, int ruleId, int groupId, int typeId)
        {
            // A set is used rather than a list, so a device that is equal under Device's equality
            // to one already collected is kept only once.
            var set = new HashSet<Device>();
            var queue = new Queue<DeviceGroup>();
            var group = DeviceGroupsDatabaseService.FindById(context, groupId);

            // If the start group is missing or suspended for the rule, or the rule is suspended
            // globally, the queue stays empty and an empty set is returned.
            if (group != null && !RuleGroupSuspensionDatabaseService.IsRuleSuspended(context, ruleId, groupId) && !RuleSuspensionDatabaseService.IsRuleSuspended(context, ruleId))
            {
                queue.Enqueue(group);
            }

            while (queue.Count > 0)
            {
                var target = queue.Dequeue();
                GetNotSuspendedDevicesInGroup(context, ruleId, typeId, target).ForEach(device => set.Add(device));
                // Only children that are not suspended are queued, so a suspended group cuts off
                // its whole subtree. For root R with a suspended child X and an active child Y,
                // the devices under X and X's descendants are never visited.
                GetNotSuspendedGroupChildren(context, ruleId, target).ForEach(child => queue.Enqueue(child));
            }

            return set;
        }

        private List<Device> GetNotSuspendedDevicesInGroup(ApplicationDbContext context, int ruleId, int typeId, DeviceGroup group)
        {
            var deviceList = new List<Device>();

            // The database service already filters the group's devices to active ones of the
            // requested type, so only type and activity need no further checks here.
            var devices = DevicesDatabaseService.FindActiveDevicesByGroupIdAndDeviceTypeId(context, group.Id, typeId);

            foreach (var device in devices)
            {
                if (!RuleDeviceSuspensionDatabaseService.IsRuleSuspended(context, ruleId, device.Id) && !RuleSuspensionDatabaseService.IsRuleSuspended(context, ruleId))
                {
                    deviceList.Add(device);
                }
            }

            return deviceList;
        }

        private List<DeviceGroup> GetNotSuspendedGroupChildren(ApplicationDbContext context, int ruleId, DeviceGroup parent)
        {
            var groupList = new List<DeviceGroup>();
            var children = DeviceGroupsDatabaseService.GetChildren(context, parent.Id);

            foreach (var child in children)
            {
                if (!RuleGroupSuspensionDatabaseService.IsRuleSuspended(context, ruleId, child.Id) && !RuleSuspensionDatabaseService.IsRuleSuspended(context, ruleId))
                {
                    groupList.Add(child);
                }
            }

            return groupList;
        }
    }
}
