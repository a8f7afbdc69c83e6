/*
 * Maps Canvas for EF Core onto the singular table Canvas. It sets a named key, a zero default for
 * Hidden, an index for DeviceTypeId lookups, and leaves ModelNames out of the schema.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class CanvasConfig : IEntityTypeConfiguration<Canvas>
    {
        #region Public Methods

        public void Configure(EntityTypeBuilder<Canvas> builder)
        {
            builder.ToTable("Canvas");

            builder.HasKey(e => e.Id).HasName("PK_dbo.Canvas");

            builder.Property(e => e.Hidden).HasDefaultValueSql("((0))");

            builder.HasIndex(e => e.DeviceTypeId, "IX_DeviceTypeId");

            // ModelNames is not mapped, so it is never loaded from or saved to the database and
            // any value it holds comes from code.
            builder.Ignore(e => e.ModelNames);
        }

        #endregion
    }
}
