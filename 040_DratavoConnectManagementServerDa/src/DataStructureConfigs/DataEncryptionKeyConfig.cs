using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;

/// <summary>
/// Configuration for the Data Encryption Key entity.
/// </summary>
public class DataEncryptionKeyConfig : IEntityTypeConfiguration<DataEncryptionKey>
{
    /// <summary>
    /// Configures the Data Encryption Key entity.
    /// </summary>
    /// <param name="builder"></param>
    public void Configure(EntityTypeBuilder<DataEncryptionKey> builder)
    {
        // Only the key and its constraint name are set; every other column follows EF Core
        // conventions.
        builder.HasKey(e => e.Id)
            .HasName("PK_dbo.DataEncryptionKeys");
    }
}
