/*
 * Configures the DeviceImage entity with a named primary key on Id and a 150-character limit on
 * Name; with no ToTable call, the table name comes from EF Core's conventions.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;


namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;

public class DeviceImageConfig : IEntityTypeConfiguration<DeviceImage>
{
    #region Public Methods
    public void Configure(EntityTypeBuilder<DeviceImage> builder)
    {
        _ = builder.HasKey(e => e.Id).HasName("PK_dbo.DeviceImages");

        _ = builder.Property(e => e.Name).HasMaxLength(150);
    }
    #endregion
}
