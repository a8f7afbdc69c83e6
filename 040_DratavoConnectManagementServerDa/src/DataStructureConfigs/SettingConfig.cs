/*
 * Maps settings by table-name convention, setting only the primary key constraint name and a
 * length limit.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;
public class SettingConfig : IEntityTypeConfiguration<Setting>
{
    public void Configure(EntityTypeBuilder<Setting> builder)
    {
        builder.HasKey(e => e.Id).HasName("PK_dbo.Settings");
        // Name becomes a column of at most 128 characters.
        builder.Property(e => e.Name).HasMaxLength(128);
    }
}
