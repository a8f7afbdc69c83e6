/*
 * Gives the ScheduledDeleteItem entity a primary key on Id named PK_dbo.ScheduledDeleteItems. The
 * class is named ScheduledForDeleteItemsConfig, but the entity it configures is
 * ScheduledDeleteItem.
 */
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class ScheduledForDeleteItemsConfig : IEntityTypeConfiguration<ScheduledDeleteItem>
    {
        public void Configure(EntityTypeBuilder<ScheduledDeleteItem> builder)
        {
            builder.HasKey(e => e.Id)
                .HasName("PK_dbo.ScheduledDeleteItems");
        }
    }
}
