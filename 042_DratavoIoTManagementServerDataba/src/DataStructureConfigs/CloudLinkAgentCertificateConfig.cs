/*
 * Maps the agent certificate entity for EF Core: Id is the key, EncryptionId gets a named index,
 * and each certificate links many-to-one to its agent.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.CloudLink;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    /// <summary>
    /// <see cref="CloudLinkAgentCertificate"/> entity configuration.
    /// </summary>
    public class CloudLinkAgentCertificateConfig : IEntityTypeConfiguration<CloudLinkAgentCertificate>
    {
        /// <inheritdoc />
        public void Configure(EntityTypeBuilder<CloudLinkAgentCertificate> builder)
        {
            builder.HasKey(e => e.Id);

            builder.HasIndex(e => e.EncryptionId, "IX_EncryptionId");

            // No foreign key is named, so EF Core picks by convention the column that joins each
            // certificate to the agent listed in its Certificates collection.
            builder.HasOne(d => d.CloudLinkAgent)
                .WithMany(p => p.Certificates);
        }

    }
}
