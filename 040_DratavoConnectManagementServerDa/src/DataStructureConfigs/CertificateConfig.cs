/*
 * Maps Certificate with a named key, length limits on its text columns, database defaults for
 * SerialNumber, RenewalStatus and DeleteOnDeploy, a link to its certificate template and a
 * one-to-one ScheduledDeleteItem.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    public class CertificateConfig : IEntityTypeConfiguration<Certificate>
    {
        public void Configure(EntityTypeBuilder<Certificate> builder)
        {
            builder.HasKey(e => e.Id)
                .HasName("PK_dbo.Certificates");

            builder.HasIndex(e => e.TemplateId, "IX_TemplateId");

            // HasMaxLength sets the column size, so values longer than the limit are rejected by
            // the database when saved.
            builder.Property(e => e.CertificateLocation).HasMaxLength(512);

            builder.Property(e => e.CommonName).HasMaxLength(512);

            builder.Property(e => e.Description).HasMaxLength(256);

            builder.Property(e => e.IssuedBy).HasMaxLength(512);

            builder.Property(e => e.KeyLocation).HasMaxLength(512);

            builder.Property(e => e.KeyPassword).HasMaxLength(256);

            // SerialNumber is non-null; the database default covers inserts that leave the column
            // out.
            builder.Property(e => e.SerialNumber)
                .IsRequired()
                .HasDefaultValueSql("('')");

            builder.Property(e => e.Thumbprint).HasMaxLength(256);

            // New certificates start with RenewalStatus 1 when the insert leaves the column out.
            // Shadow property: the Certificate entity (part 022) has no RenewalStatus member, the column does.
            builder.Property<RenewalStatus>("RenewalStatus")
                .HasDefaultValueSql("((1))");

            builder.Property(e => e.DeleteOnDeploy)
                .HasDefaultValueSql("((0))");

            // The IX_TemplateId index declared above backs this foreign key.
            builder.HasOne(d => d.CertificateTemplate).WithMany()
                .HasForeignKey(d => d.TemplateId)
                .HasConstraintName("FK_dbo.Certificates_dbo.CertificateTemplates_TemplateId");

            // The generic HasForeignKey makes ScheduledDeleteItem the dependent side, so
            // CertificateId lives on that table; Cascade means deleting a certificate also deletes
            // its scheduled delete item, both among tracked entities and in the database.
            builder.HasOne(d => d.ScheduledDeleteItem)
                .WithOne(d => d.Certificate)
                .HasForeignKey<ScheduledDeleteItem>(d => d.CertificateId)
                .OnDelete(DeleteBehavior.Cascade);
        }
    }
}
