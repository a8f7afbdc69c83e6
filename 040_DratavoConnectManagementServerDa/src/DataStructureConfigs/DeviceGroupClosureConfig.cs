/*
 * Maps the DeviceGroupClosure entity to its own table with a composite primary key of Id and
 * ParentId, so each Id/ParentId pair can appear at most once.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;


namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;

public class DeviceGroupClosureConfig : IEntityTypeConfiguration<DeviceGroupClosure>
{
    #region Public Methods
    public void Configure(EntityTypeBuilder<DeviceGroupClosure> builder)
    {
        _ = builder.HasKey(e => new { e.Id, e.ParentId }).HasName("PK_dbo.DeviceGroupClosure");

        _ = builder.ToTable("DeviceGroupClosure");

        // ParentId gets its own index because the composite key leads with Id, which does not help
        // lookups by ParentId alone.
        _ = builder.HasIndex(e => e.ParentId, "IX_ParentId");
    }
    #endregion
}
