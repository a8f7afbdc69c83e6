using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Dratavo.Connect.ManagementServer.DataStructures.CloudLink;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;

/// <summary>
/// Configuration for the cloud link agent certificate entity.
/// </summary>
public class CloudLinkAgentCertificateConfig : IEntityTypeConfiguration<CloudLinkAgentCertificate>
{
    /// <summary>
    /// Configures the cloud link agent certificate entity.
    /// </summary>
    /// <param name="builder"></param>
    public void Configure(EntityTypeBuilder<CloudLinkAgentCertificate> builder)
    {
        builder.HasKey(e => e.Id);

        // The index name is fixed so the schema keeps matching an existing IX_EncryptionId index.
        builder.HasIndex(e => e.EncryptionId, "IX_EncryptionId");

        // No foreign key or delete rule is set here, so EF Core infers both by convention from the
        // navigation pair.
        builder.HasOne(e => e.CloudLinkAgent)
            .WithMany(e => e.Certificates);
    }
}
