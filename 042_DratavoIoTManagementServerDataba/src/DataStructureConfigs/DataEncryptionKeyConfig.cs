/*
 * Maps data encryption keys for EF Core, with Id as the key and the primary-key constraint named
 * PK_dbo.DataEncryptionKeys instead of a generated name.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class DataEncryptionKeyConfig : IEntityTypeConfiguration<DataEncryptionKey>
    {
        public void Configure(EntityTypeBuilder<DataEncryptionKey> builder)
        {
            builder.HasKey(e => e.Id)
               .HasName("PK_dbo.DataEncryptionKeys");
        }
    }
}
