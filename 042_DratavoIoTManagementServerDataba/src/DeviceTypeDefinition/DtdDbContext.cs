/*
 * EF Core context for the device type definition database. It exposes device types and their start
 * commands, filters, device groups with their actions and device-type links, models, brands, and
 * the last synced definition version.
 */
using Microsoft.EntityFrameworkCore;
using Dratavo.IoT.ManagementServer.DataStructures.DtdMigrations;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.IoT.ManagementServer.Database.DeviceTypeDefinition;

public class DtdDbContext(DbContextOptions<DtdDbContext> dbContextOptions) : GenericDbContext(dbContextOptions)
{
    /// <summary>
    /// The null! initializers only silence nullable warnings; the DbContext base assigns each DbSet
    /// when the context is constructed.
    /// </summary>
    public DbSet<DeviceType> DeviceTypes { get; init; } = null!;
    public DbSet<DeviceTypeStartCommand> DeviceTypeStartCommands { get; init; } = null!;
    public DbSet<DeviceFilter> DeviceFilters { get; init; } = null!;
    public DbSet<DeviceGroup> DeviceGroups { get; init; } = null!;
    public DbSet<DeviceGroupAction> DeviceGroupActions { get; init; } = null!;
    public DbSet<DeviceGroupDeviceType> DeviceGroupDeviceTypes { get; init; } = null!;
    /// <summary>
    /// By EF Core convention the table takes the set name LastSyncedDtdVersions, not the entity
    /// name DtdVersion.
    /// </summary>
    public DbSet<DtdVersion> LastSyncedDtdVersions { get; init; } = null!;
    public DbSet<DeviceModel> DeviceModels { get; init; } = null!;
    public DbSet<DeviceBrand> DeviceBrands { get; init; } = null!;
}
