/*
 * Maps ProtocolDefinition for EF Core with a named primary key, an xml-typed column for
 * ProtocolAdapterDef and a fixed column name for the settings JSON.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class ProtocolDefinitionConfig : IEntityTypeConfiguration<ProtocolDefinition>
    {
        public void Configure(EntityTypeBuilder<ProtocolDefinition> builder)
        {
            builder.HasKey(e => e.Id)
                .HasName("PK_dbo.ProtocolDefinitions2");

            builder.Property(e => e.ProtocolAdapterDef).HasColumnType("xml");

            builder.Property(e => e.RegisterAPISettingsJson).HasColumnName("RegisterAPISettingsJson");

            // IsInitializedByDefault exists only in memory and is never read from or written to
            // the table.
            builder.Ignore(e => e.IsInitializedByDefault);
        }
    }
}
