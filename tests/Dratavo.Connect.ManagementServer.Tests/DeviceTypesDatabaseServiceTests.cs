/*
 * Checks that a batch creation of stored properties is refused when an item assigns its property
 * to a device type the user may not use, and that the refusal leaves nothing saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Database.Helpers;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Xunit;
using static Dratavo.Connect.ManagementServer.Tests.DataReportingAccessControlTests;

namespace Dratavo.Connect.ManagementServer.Tests;

public class DeviceTypesDatabaseServiceTests
{
    [Fact]
    public async Task BatchCreatedStoredPropertiesNeedRightsToTheirDeviceType()
    {
        // Only the device type, stored property and link tables are created.
        using var context = SqliteTables.Create(typeof(DeviceType), typeof(StoredProperty), typeof(StoredPropertyDeviceType));
        context.DeviceTypes.AddRange(new DeviceType { Id = 1, Name = "Printers" }, new DeviceType { Id = 2, Name = "Cameras" });
        context.SaveChanges();
        // The user may use device type 1 only; the user's device rights are not restricted.
        var helper = Fake<IUserRolesFilteringHelper>.Create((method, args) => method.Name switch
        {
            nameof(IUserRolesFilteringHelper.CheckDeviceTypeIdsAreAllowed) => ((IEnumerable<int>)args[1]!).All(id => id == 1),
            nameof(IUserRolesFilteringHelper.CheckDeviceIdsAreAllowed) => true,
            _ => throw new NotSupportedException(method.Name)
        });
        // The single item assigns the property to type 2 and carries a profile update keyed by
        // that same type.
        var item = new StoredPropertiesBatchCreateDto
        {
            StoredProperty = new StoredProperty { Name = "Room", PropertyId = "room" },
            StoredPropertyDeviceTypes = [new StoredPropertyDeviceType { DeviceTypeId = 2 }],
            DeviceTypeIdToProfileUpdateMap = new() { [2] = new StoredPropertyProfileUpdateDto { Property = new ProfileProperty { Id = "room" }, Action = null! } }
        };

        await Assert.ThrowsAsync<ErrorHandling.Exceptions.UnauthorizedAccessException>(() => new DeviceTypesDatabaseService(helper).AddStoredPropertyAsync(context, [item]));
        // No stored property row may remain after the refusal.
        Assert.Empty(context.StoredProperties);
    }
}
