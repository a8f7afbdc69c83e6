/*
 * Stores each SMS limit record as a keyed row whose limit data is a required JSON text column.
 * IsRequired makes that column non-nullable, so saving a null value fails.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class SmsLimitInfoConfig : IEntityTypeConfiguration<SmsLimitInfo>
    {
        public void Configure(EntityTypeBuilder<SmsLimitInfo> builder)
        {
            builder.HasKey(e => e.Id).HasName("PK_dbo.SmsLimitInfoes");
            builder.Property(e => e.SmsLimitJsonInfo).IsRequired();
        }
    }
}
