/*
 * Maps Certificate for EF Core with a named Id key, length limits on its text columns and defaults
 * for the serial number and flags. It links each certificate to its CertificateTemplate and to a
 * one-to-one ScheduledDeleteItem that holds the foreign key.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class CertificateConfig : IEntityTypeConfiguration<Certificate>
    {
        #region Public Methods

        public void Configure(EntityTypeBuilder<Certificate> builder)
        {
            builder.HasKey(e => e.Id).HasName("PK_dbo.Certificates");

            // The index on TemplateId serves lookups of certificates by template and backs the
            // foreign key defined below.
            builder.HasIndex(e => e.TemplateId, "IX_TemplateId");

            builder.Property(e => e.CertificateLocation).HasMaxLength(512);

            builder.Property(e => e.CommonName).HasMaxLength(512);

            builder.Property(e => e.Description).HasMaxLength(256);

            builder.Property(e => e.IssuedBy).HasMaxLength(512);

            builder.Property(e => e.KeyLocation).HasMaxLength(512);

            builder.Property(e => e.KeyPassword).HasMaxLength(256);

            // SerialNumber is non-nullable, and the ('') database default gives rows inserted
            // without a value an empty string instead of a failed insert.
            builder.Property(e => e.SerialNumber).IsRequired().HasDefaultValueSql("('')");

            builder.Property(e => e.Thumbprint).HasMaxLength(256);

            builder.Property(e => e.IsRenewed).HasDefaultValueSql("((0))");

            builder.Property(e => e.DeleteOnDeploy).HasDefaultValueSql("((0))");

            builder.HasOne(d => d.CertificateTemplate).WithMany()
                .HasForeignKey(d => d.TemplateId)
                .HasConstraintName("FK_dbo.Certificates_dbo.CertificateTemplates_TemplateId");

            // ScheduledDeleteItem carries CertificateId, so deleting a certificate cascades to
            // remove its scheduled delete item. As a one-to-one link, at most one item points at
            // each certificate.
            builder.HasOne(d => d.ScheduledDeleteItem)
                .WithOne(p => p.Certificate)
                .HasForeignKey<ScheduledDeleteItem>(d => d.CertificateId)
                .OnDelete(DeleteBehavior.Cascade);
        }

        #endregion
    }
}
