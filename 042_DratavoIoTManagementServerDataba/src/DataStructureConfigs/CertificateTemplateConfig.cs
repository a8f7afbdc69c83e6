/*
 * Configures CertificateTemplate for EF Core with a named Id key, required descriptive and subject
 * fields, and defaults for the auto-renewal settings. It links each template to its certificate
 * authority template and to the creating and modifying users.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class CertificateTemplateConfig : IEntityTypeConfiguration<CertificateTemplate>
    {
        #region Public Methods

        public void Configure(EntityTypeBuilder<CertificateTemplate> builder)
        {
            builder.HasKey(e => e.Id).HasName("PK_dbo.CertificateTemplates");

            builder.Property(e => e.Description).IsRequired();

            builder.Property(e => e.Name).IsRequired();

            builder.Property(e => e.SubjectAlternativeName).IsRequired();

            builder.Property(e => e.SubjectName).IsRequired();

            // HasDefaultValue sets PromptBeforeRenewal as the column default. EF Core does not
            // send a property that holds its CLR default on insert, so an enum value equal to that
            // default is replaced by PromptBeforeRenewal.
            builder.Property(e => e.AutoRenewalAction).HasDefaultValue(CertificateAutoRenewalAction.PromptBeforeRenewal);

            // DaysBeforeAutomaticRenewal cannot be null, and rows inserted without a value start
            // at 0.
            builder.Property(e => e.DaysBeforeAutomaticRenewal).IsRequired()
                .HasDefaultValueSql("((0))");

            // WithMany(p => p.CertificateTemplates) gives the CA template a collection of its
            // templates. ClientSetNull clears CaTemplateId only on tracked templates when a CA
            // template is deleted; the database itself does not cascade.
            builder.HasOne(e => e.CertificateAuthorityTemplate)
                .WithMany(p => p.CertificateTemplates)
                .HasForeignKey(e => e.CaTemplateId)
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("FK_dbo.CertificateTemplates_dbo.CertificateAuthorityTemplates_CaTemplateId");

            // Same ClientSetNull pattern as the CA link: the database does not cascade user
            // deletes to templates, for both CreatedBy and LastModifiedBy.
            builder.HasOne(d => d.CreatedByUser).WithMany()
                .HasForeignKey(d => d.CreatedBy)
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("FK_dbo.CertificateTemplates_dbo.SecurityUsers_CreatedBy");

            builder.HasOne(d => d.LastModifiedByUser).WithMany()
                .HasForeignKey(d => d.LastModifiedBy)
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("FK_dbo.CertificateTemplates_dbo.SecurityUsers_LastModifiedBy");
        }

        #endregion
    }
}
