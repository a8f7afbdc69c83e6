/*
 * Configures the protocol definition entity: a named primary key, ProtocolAdapterDef stored in an
 * xml column, a fixed column name for RegisterAPISettingsJson, and IsInitializedByDefault kept out
 * of the model.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    public class ProtocolDefinitionConfig : IEntityTypeConfiguration<ProtocolDefinition>
    {
        #region IEntityTypeConfiguration<ProtocolDefinition> Members

        public void Configure(EntityTypeBuilder<ProtocolDefinition> builder)
        {
            builder.HasKey(e => e.Id).HasName("PK_dbo.ProtocolDefinitions2");
            builder.Property(e => e.ProtocolAdapterDef).HasColumnType("xml");
            builder.Property(e => e.RegisterAPISettingsJson).HasColumnName("RegisterAPISettingsJson");
            // This property is not persisted; its value exists only on the loaded object.
            builder.Ignore(e => e.IsInitializedByDefault);
        }

        #endregion
    }
}
