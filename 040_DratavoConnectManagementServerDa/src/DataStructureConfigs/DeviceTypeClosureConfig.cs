/*
 * Configures DeviceTypeClosure with a composite primary key over Id and ParentId, an explicit
 * table name and an index on ParentId.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;

public class DeviceTypeClosureConfig : IEntityTypeConfiguration<DeviceTypeClosure>
{
    public void Configure(EntityTypeBuilder<DeviceTypeClosure> builder)
    {
        // Because the key is the pair, one Id may appear with many ParentId values, but each pair
        // may appear only once.
        _ = builder.HasKey(e => new
        {
            e.Id,
            e.ParentId,
        }).HasName("PK_dbo.DeviceTypeClosure");

        _ = builder.ToTable("DeviceTypeClosure");

        _ = builder.HasIndex(e => e.ParentId, "IX_ParentId");
    }
}
