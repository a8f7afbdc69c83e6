/*
 * Gives the Setting entity a named primary key and caps Name at 128 characters, while the table
 * name and other columns follow EF Core conventions.
 */
#nullable enable

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class SettingConfig : IEntityTypeConfiguration<Setting>
    {
        public void Configure(EntityTypeBuilder<Setting> builder)
        {
            builder.HasKey(e => e.Id).HasName("PK_dbo.Settings");

            builder.Property(e => e.Name).HasMaxLength(128);
        }
    }
}
