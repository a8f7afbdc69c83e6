/*
 * Checks that enabling property-based group mapping rules toggles only rules whose target group
 * and device types the user may use. CreateRules builds an SQLite context with two groups, two
 * device types and one rule for each given pair. UserOfGroup1 fakes a user limited to group 1 and,
 * optionally, to device type 1. Each test passes every rule id and expects only the first rule
 * back.
 */
using System;
using System.Linq;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Database.Helpers;
using Xunit;
using static Dratavo.Connect.ManagementServer.Tests.DataReportingAccessControlTests;

namespace Dratavo.Connect.ManagementServer.Tests;

public class GroupMappingsDatabaseServiceTests
{
    /// <summary>Groups 1 and 2, device types 1 and 2, and one rule per (target group, device type).</summary>
    private static ApplicationDbContext CreateRules(params (int TargetGroupId, int DeviceTypeId)[] rules)
    {
        // The rules, groups, types and the link from rules to device types are the only tables
        // created.
        var context = SqliteTables.Create(typeof(DeviceGroup), typeof(DeviceType), typeof(PropertyBasedGroupMaping), typeof(DeviceTypeInGroupMapping));
        context.DeviceGroups.AddRange(new DeviceGroup { Id = 1, GroupName = "Office" }, new DeviceGroup { Id = 2, GroupName = "Lab" });
        context.DeviceTypes.AddRange(new DeviceType { Id = 1, Name = "Printers" }, new DeviceType { Id = 2, Name = "Cameras" });
        foreach (var (targetGroupId, deviceTypeId) in rules)
        {
            // Every rule shares its name and model, so rules differ only in target group and
            // device type.
            context.PropertyBasedGroupMappings.Add(new PropertyBasedGroupMaping
            {
                Name = "By model", TargetGroupId = targetGroupId, Model = "X1",
                DeviceTypesInGroupMapping = [new DeviceTypeInGroupMapping { DeviceTypeId = deviceTypeId }]
            });
        }

        // Saving assigns the rule ids that the tests read back in id order.
        context.SaveChanges();
        return context;
    }

    /// <summary>A user restricted to group 1 and, when typesRestricted, to device type 1.</summary>
    private static IUserRolesFilteringHelper UserOfGroup1(ApplicationDbContext context, bool typesRestricted) =>
        Fake<IUserRolesFilteringHelper>.Create((method, args) =>
        {
            switch (method.Name)
            {
                case nameof(IUserRolesFilteringHelper.GetAllowedDeviceGroupsAsQuery):
                    // The group scope is always reported as restricted.
                    args[1] = true;
                    return context.DeviceGroups.Where(g => g.Id == 1);
                case nameof(IUserRolesFilteringHelper.GetAllowedDeviceTypesAsQuery):
                    // With typesRestricted false, every device type is returned and the flag says
                    // the type scope is open.
                    args[1] = typesRestricted;
                    return typesRestricted ? context.DeviceTypes.Where(t => t.Id == 1) : context.DeviceTypes;
                default:
                    throw new NotSupportedException(method.Name);
            }
        });

    [Fact]
    public void RulesOfADeviceTypeTheUserMayNotUseAreNotToggled()
    {
        using var context = CreateRules((1, 1), (1, 2));
        // Ids in insertion order, so rules[0] is the first pair given to CreateRules.
        var rules = context.PropertyBasedGroupMappings.OrderBy(m => m.Id).Select(m => m.Id).ToList();

        // Rule (1, 2) uses device type 2, outside the type scope, so only rules[0] is toggled.
        var toggled = new GroupMappingsDatabaseService(UserOfGroup1(context, typesRestricted: true)).EnableDisableGroupMappings(context, rules, true);

        Assert.Equal(new[] { rules[0] }, toggled.Select(m => m.Id));
    }

    [Fact]
    public void RulesOfAGroupTheUserMayNotUseAreNotToggled()
    {
        using var context = CreateRules((1, 1), (2, 1));
        var rules = context.PropertyBasedGroupMappings.OrderBy(m => m.Id).Select(m => m.Id).ToList();

        // Types are unrestricted here, so only the group decides: rule (2, 1) targets group 2 and
        // is left alone.
        var toggled = new GroupMappingsDatabaseService(UserOfGroup1(context, typesRestricted: false)).EnableDisableGroupMappings(context, rules, true);

        Assert.Equal(new[] { rules[0] }, toggled.Select(m => m.Id));
    }
}
