/*
 * Maps Canvas to the Canvas table with a named key on Id, a database default of 0 for Hidden, an
 * index on DeviceTypeId and no column for ModelNames.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    public class CanvasConfig : IEntityTypeConfiguration<Canvas>
    {
        public void Configure(EntityTypeBuilder<Canvas> builder)
        {
            builder.ToTable("Canvas");

            builder.HasKey(e => e.Id)
                .HasName("PK_dbo.Canvas");

            builder.Property(e => e.Hidden).HasDefaultValueSql("((0))");

            builder.HasIndex(e => e.DeviceTypeId, "IX_DeviceTypeId");

            // ModelNames is left out of the model, so its value is neither stored on save nor
            // filled in by queries.
            builder.Ignore(e => e.ModelNames);
        }
    }
}
