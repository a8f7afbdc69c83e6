/*
 * Maps DeviceTypeClosure to the DeviceTypeClosure table with a composite key and an index on
 * ParentId.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs;

public class DeviceTypeClosureConfig : IEntityTypeConfiguration<DeviceTypeClosure>
{
    public void Configure(EntityTypeBuilder<DeviceTypeClosure> builder)
    {
        // The key is the pair (Id, ParentId), so one Id can appear with many ParentId values, but
        // each pair only once.
        builder.HasKey(e => new { e.Id, e.ParentId }).HasName("PK_dbo.DeviceTypeClosure");

        builder.ToTable("DeviceTypeClosure");

        builder.HasIndex(e => e.ParentId, "IX_ParentId");
    }
}
