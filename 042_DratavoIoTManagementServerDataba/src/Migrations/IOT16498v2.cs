using Dratavo.IoT.ManagementServer.DataStructures;
using Dratavo.IoT.ManagementServer.DataStructures.Configurations;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using Dratavo.IoT.ManagementServer.DataStructures.Reports;
using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;
using Dratavo.IoT.ManagementServer.DataStructures.Storage;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.WebEntities.RuleEntities;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Dratavo.IoT.NetStandardCommon;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;

    [System.CodeDom.Compiler.GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class IOT16498v2 : DbMigration, IMigrationMetadata
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger("LocalRootMigration");

        private List<string> LocalRootIds { get; } = new List<string>
        {
            "Toshiba-Printer",
            "Printronix-Thermal-Printer",
            "Printronix-Thermal-Printer-v2",
            "Printronix-Thermal-Printer-v3",
            "Printronix-Thermal-Printer-v4",
            "Sato-Thermal-Printer",
            "TSC-Thermal-Printer",
            "zebra-snmp-thermal-printer",
            "Brother-Thermal-Printer",
            "Brother-Thermal-Printer-v2",
            "Brother-Thermal-Printer-v3",
            "Honeywell-Thermal-Printer",
            "Honeywell-Mobile-Printer",
            "Honeywell-Industrial-Printer",
            "Honeywell-Mobile-RPF-Printer",
            "mqtt-bixolon",
            "Zebra-Json-Rpc-Printer"
        };

        private Dictionary<int, (DeviceType, List<DeviceType>)> LocalRootMapping { get; } = new Dictionary<int, (DeviceType, List<DeviceType>)>();

        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(IOT16498v2));

        string IMigrationMetadata.Id => "202306051739419_IOT-16498v2";

        string IMigrationMetadata.Source => null;

        string IMigrationMetadata.Target => Resources.GetString("Target");

        public override void Up()
        {
            var dbContextFactory = new DbContextFactory();
            var c = dbContextFactory.CreateNewApplicationDbContext();
            if (!c.DeviceTypes.Any())
            {
                // If no device types exist, we are creating the database for the first time, so we don't need
                // to worry about rules already present on the system.
                return;
            }

            foreach (var rootId in LocalRootIds)
            {
                var root = c.DeviceTypes.FirstOrDefault(x => x.InternalId == rootId);
                if (root != null)
                {
                    var children = c.DeviceTypes.Where(x => x.ParentId == root.Id);
                    LocalRootMapping.Add(root.Id, (root, children.OrderBy(t => t.Id).ToList()));
                }
            }

            if (LocalRootMapping.Count == 0)
            {
                // This should never happen, but just in case.
                return;
            }
            Log.Debug("running LocalRootMigration");

            var rulesToRemove = new List<Rule>();
            foreach (var rule in c.Rules)
            {
                var isRuleUpdated = false;
                switch (rule.RuleType)
                {
                    case RuleType.Action:
                    case RuleType.DataCollection:
                        var actionRule = MessageSerializer<InputActionRuleView>.DeserializeFromJson(rule.RuleJson);

                        if (actionRule.Actions != null)
                        {
                            var foundActionRuleToRemove = false;
                            foreach (var action in actionRule.Actions)
                            {
                                if (HasUpdatableDeviceTypeIds(action.DeviceTypeIds, out var updatedDeviceTypeIds))
                                {
                                    isRuleUpdated = true;
                                    action.DeviceTypeIds = updatedDeviceTypeIds;
                                }
                                if (action.DeviceTypeInDeviceGroups != null && LocalRootMapping.ContainsKey(action.DeviceTypeInDeviceGroups.DeviceTypeId))
                                {
                                    Log.Info($"deleting {(rule.RuleType == RuleType.DataCollection ? "data collection" : "action")} rule {rule.Name} (reason: an action's DeviceTypeInDeviceGroup references a local root type)");
                                    rulesToRemove.Add(rule);
                                    foundActionRuleToRemove = true;
                                    break;
                                }
                            }

                            if (foundActionRuleToRemove)
                            {
                                break;
                            }
                        }

                        if (HasUpdatableDeviceTypeIds(actionRule.OverallDeviceTypeIds, out var updatedOverallDeviceTypeIds))
                        {
                            isRuleUpdated = true;
                            actionRule.OverallDeviceTypeIds = updatedOverallDeviceTypeIds;
                        }

                        if (isRuleUpdated)
                        {
                            rule.RuleJson = MessageSerializer<InputActionRuleView>.SerializeToJson(actionRule);
                        }

                        break;
                    case RuleType.Automation:
                        var automationRule = MessageSerializer<InputAutomationRuleView>.DeserializeFromJson(rule.RuleJson);
                        if (automationRule.Conditions != null)
                        {
                            var foundAutomationRuleToRemove = false;
                            foreach (var condition in automationRule.Conditions)
                            {
                                if (HasUpdatableDeviceTypeIds(condition.DeviceTypeIds, out var updatedDeviceTypeIds))
                                {
                                    isRuleUpdated = true;
                                    condition.DeviceTypeIds = updatedDeviceTypeIds;
                                }
                                if (condition.DeviceTypeInDeviceGroups != null && LocalRootMapping.ContainsKey(condition.DeviceTypeInDeviceGroups.DeviceTypeId))
                                {
                                    // We aren't modifying this automation rule yet since splitting a condition will result in an RFC for every device type in a local root.
                                    // We want to split this rule using a new individual automation rule type which is to be introduced in a future version.
                                    Log.Info($"deleting group automation rule {rule.Name} (reason: a condition's DeviceTypeInDeviceGroup references a local root type)");
                                    rulesToRemove.Add(rule);
                                    foundAutomationRuleToRemove = true;
                                    break;
                                }
                            }

                            if (foundAutomationRuleToRemove)
                            {
                                break;
                            }
                        }

                        if (automationRule.Actions != null)
                        {
                            var foundAutomationRuleToRemove = false;
                            foreach (var action in automationRule.Actions)
                            {
                                if (HasUpdatableDeviceTypeIds(action.DeviceTypeIds, out var updatedDeviceTypeIds))
                                {
                                    isRuleUpdated = true;
                                    action.DeviceTypeIds = updatedDeviceTypeIds;
                                }

                                if (action.DeviceTypeInDeviceGroups != null && LocalRootMapping.ContainsKey(action.DeviceTypeInDeviceGroups.DeviceTypeId))
                                {
                                    // We aren't modifying this automation rule yet since splitting an action will result in an RFC for every device type in a local root.
                                    // We want to split this rule using a new individual automation rule type which is to be introduced in a future version.
                                    Log.Info($"deleting group automation rule {rule.Name} (reason: an action's DeviceTypeInDeviceGroup references a local root type)");
                                    rulesToRemove.Add(rule);
                                    foundAutomationRuleToRemove = true;
                                    break;
                                }
                            }

                            if (foundAutomationRuleToRemove)
                            {
                                break;
                            }
                        }

                        if (HasUpdatableDeviceTypeIds(automationRule.OverallDeviceTypeIds, out var updatedAutomationDeviceTypeIds))
                        {
                            isRuleUpdated = true;
                            automationRule.OverallDeviceTypeIds = updatedAutomationDeviceTypeIds;
                        }

                        if (isRuleUpdated)
                        {
                            rule.RuleJson = MessageSerializer<InputAutomationRuleView>.SerializeToJson(automationRule);
                        }

                        break;
                    case RuleType.Enrollment:
                        var enrollmentRule = MessageSerializer<InputEnrollmentRuleView>.DeserializeFromJson(rule.RuleJson);
                        if (enrollmentRule.Actions != null)
                        {
                            var foundEnrollmentRuleToRemove = false;
                            foreach (var action in enrollmentRule.Actions)
                            {
                                if (HasUpdatableDeviceTypeIds(action.DeviceTypeIds, out var updatedDeviceTypeIds))
                                {
                                    isRuleUpdated = true;
                                    action.DeviceTypeIds = updatedDeviceTypeIds;
                                }

                                if (action.DeviceTypeInDeviceGroups != null && LocalRootMapping.ContainsKey(action.DeviceTypeInDeviceGroups.DeviceTypeId))
                                {
                                    Log.Info($"deleting enrollment rule {rule.Name} (reason: an action's DeviceTypeInDeviceGroup references a local root type)");
                                    rulesToRemove.Add(rule);
                                    foundEnrollmentRuleToRemove = true;
                                    break;
                                }
                            }

                            if (foundEnrollmentRuleToRemove)
                            {
                                break;
                            }
                        }

                        if (HasUpdatableDeviceTypeIds(enrollmentRule.OverallDeviceTypeIds, out var overallDeviceTypeIds))
                        {
                            isRuleUpdated = true;
                            enrollmentRule.OverallDeviceTypeIds = overallDeviceTypeIds;
                        }

                        if (isRuleUpdated)
                        {
                            rule.RuleJson = MessageSerializer<InputEnrollmentRuleView>.SerializeToJson(enrollmentRule);
                        }

                        break;
                    case RuleType.IndividualAutomation:
                        var individualAutomationRule = MessageSerializer<InputIndividualAutomationRuleView>.DeserializeFromJson(rule.RuleJson);
                        if (LocalRootMapping.TryGetValue(individualAutomationRule.DeviceTypeInDeviceGroups, out var children))
                        {
                            Log.Debug($"splitting rule {rule.Name} into {children.Item2.Count} new rules");
                            foreach (var child in children.Item2)
                            {
                                individualAutomationRule.DeviceTypeInDeviceGroups = child.Id;
                                var newRule = Clone(rule);
                                newRule.RuleJson = MessageSerializer<InputIndividualAutomationRuleView>.SerializeToJson(individualAutomationRule);
                                newRule.Name = $"{newRule.Name} {child.Name}";
                                c.Rules.Add(newRule);
                            }

                            rulesToRemove.Add(rule);
                        }

                        break;
                }
            }

            if (rulesToRemove.Count > 0)
            {
                c.Rules.RemoveRange(rulesToRemove);
            }

            var actionConfigurationsToRemove = new List<ActionConfiguration>();
            foreach (var actionConfiguration in c.ActionConfiguration)
            {
                var nCopies = new List<int> { actionConfiguration.DeviceTypeId };
                if (HasUpdatableDeviceTypeIds(nCopies, out var updated))
                {
                    foreach (var child in updated)
                    {
                        var clone = actionConfiguration.Clone();
                        var name = c.DeviceTypes.First(x => x.Id == child).Name;
                        clone.Name = $"{clone.Name} {name}";
                        clone.DeviceTypeId = child;
                        c.ActionConfiguration.Add(clone);
                    }
                    actionConfigurationsToRemove.Add(actionConfiguration);
                }
            }

            if (actionConfigurationsToRemove.Count > 0)
            {
                c.ActionConfiguration.RemoveRange(actionConfigurationsToRemove);
            }

            var canvasesToRemove = new List<Canvas>();
            foreach (var canvas in c.Canvases)
            {
                var nCopies = new List<int> { canvas.DeviceTypeId };
                if (HasUpdatableDeviceTypeIds(nCopies, out var updated))
                {
                    foreach (var child in updated)
                    {
                        var clone = canvas.Clone();
                        var name = c.DeviceTypes.First(x => x.Id == child).Name;
                        clone.Name = $"{clone.Name} {name}";
                        clone.DeviceTypeId = child;
                        c.Canvases.Add(clone);
                    }
                    canvasesToRemove.Add(canvas);
                }
            }

            if (canvasesToRemove.Count > 0)
            {
                c.Canvases.RemoveRange(canvasesToRemove);
            }

            var deviceTypeInGroupMappingsToRemove = new List<DeviceTypeInGroupMapping>();
            foreach (var typeInGroup in c.DeviceTypesInGroupMappings)
            {
                var nCopies = new List<int> { typeInGroup.DeviceTypeId };
                if (HasUpdatableDeviceTypeIds(nCopies, out var updated))
                {
                    foreach (var child in updated)
                    {
                        c.DeviceTypesInGroupMappings.Add(new DeviceTypeInGroupMapping
                        {
                            GroupMappingId = typeInGroup.GroupMappingId,
                            DeviceTypeId = child
                        });
                    }
                    deviceTypeInGroupMappingsToRemove.Add(typeInGroup);
                }
            }

            if (deviceTypeInGroupMappingsToRemove.Count > 0)
            {
                c.DeviceTypesInGroupMappings.RemoveRange(deviceTypeInGroupMappingsToRemove);
            }

            foreach (var report in c.SavedReportQueryDevices)
            {
                if (report.DeviceTypeIds != null)
                {
                    var deviceTypeIds = JsonConvert.DeserializeObject<int[]>(report.DeviceTypeIds);
                    if (HasUpdatableDeviceTypeIds(deviceTypeIds, out var updatedDeviceTypeIds))
                    {
                        report.DeviceTypeIds = JsonConvert.SerializeObject(updatedDeviceTypeIds);
                    }
                }
            }

            foreach (var securityRoleDeviceType in c.SecurityRoleDeviceTypes)
            {
                var nCopies = new List<int> { securityRoleDeviceType.DeviceTypeId };
                if (HasUpdatableDeviceTypeIds(nCopies, out var updated))
                {
                    foreach (var child in updated)
                    {
                        c.SecurityRoleDeviceTypes.Add(new SecurityRoleDeviceType
                        {
                            SecurityRoleId = securityRoleDeviceType.SecurityRoleId,
                            DeviceTypeId = child
                        });
                    }
                }
            }

            c.SaveChanges();

            Log.Debug("finished LocalRootMigration");
        }

        public override void Down()
        {
        }

        private bool HasUpdatableDeviceTypeIds(in IList<int> deviceTypeIds, out List<int> updatedDeviceTypeIds)
        {
            updatedDeviceTypeIds = null;
            if (deviceTypeIds == null)
            {
                return false;
            }

            var hasUpdatableDeviceTypeIds = false;
            var updatableDeviceTypeIds = new HashSet<int>();
            var newDeviceTypeIds = new HashSet<int>();
            foreach (var id in deviceTypeIds)
            {
                if (LocalRootMapping.TryGetValue(id, out var mapping))
                {
                    hasUpdatableDeviceTypeIds = true;
                    updatableDeviceTypeIds.Add(id);
                    if (mapping.Item2.Any(x => LocalRootIds.Contains(x.InternalId)))
                    {
                        // children that are local roots themselves are replaced by their own children,
                        // so only the leaf nodes of the type tree remain
                        foreach (var child in mapping.Item2)
                        {
                            if (LocalRootMapping.TryGetValue(child.Id, out var children))
                            {
                                newDeviceTypeIds.UnionWith(children.Item2.Select(x => x.Id));
                            }
                            else
                            {
                                newDeviceTypeIds.Add(child.Id);
                            }
                        }
                    }
                    else
                    {
                        newDeviceTypeIds.UnionWith(mapping.Item2.Where(x => !LocalRootIds.Contains(x.InternalId)).Select(t => t.Id));
                    }
                }
            }

            if (!hasUpdatableDeviceTypeIds)
            {
                return false;
            }

            updatedDeviceTypeIds = deviceTypeIds.Except(updatableDeviceTypeIds).Union(newDeviceTypeIds).OrderBy(id => id).ToList();
            return true;
        }

        /// <param name="source">Object to be cloned</param>
        private static T Clone<T>(T source)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));
        }
    }
}
