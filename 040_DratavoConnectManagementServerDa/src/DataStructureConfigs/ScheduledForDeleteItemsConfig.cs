/*
 * Gives scheduled delete items a primary key on Id with a fixed constraint name; every other
 * mapping detail comes from convention.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    public class ScheduledForDeleteItemsConfig : IEntityTypeConfiguration<ScheduledDeleteItem>
    {
        public void Configure(EntityTypeBuilder<ScheduledDeleteItem> builder)
        {
            builder.HasKey(e => e.Id).HasName("PK_dbo.ScheduledDeleteItems");
        }
    }
}
