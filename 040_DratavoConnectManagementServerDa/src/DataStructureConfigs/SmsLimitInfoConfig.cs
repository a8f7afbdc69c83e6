/*
 * Maps SMS limit records with their table name taken from convention and one required text value.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;
public class SmsLimitInfoConfig : IEntityTypeConfiguration<SmsLimitInfo>
{
    public void Configure(EntityTypeBuilder<SmsLimitInfo> builder)
    {
        builder.HasKey(e => e.Id).HasName("PK_dbo.SmsLimitInfoes");
        // IsRequired(true) makes the column non-nullable, so saving a record without
        // SmsLimitJsonInfo fails.
        builder.Property(e => e.SmsLimitJsonInfo).IsRequired(true);
    }
}
