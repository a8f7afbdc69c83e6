/*
 * Configures CertificateAuthorityTemplate for EF Core with a named Id key and required Name and
 * TemplateJson. It also sets three references, to the creating user, the last modifying user and a
 * CloudLink agent, each using ClientSetNull on delete.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.IoT.ManagementServer.DataStructures.CloudLink;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class CertificateAuthorityTemplateConfig : IEntityTypeConfiguration<CertificateAuthorityTemplate>
    {
        #region Public Methods

        public void Configure(EntityTypeBuilder<CertificateAuthorityTemplate> builder)
        {
            builder.HasKey(e => e.Id).HasName("PK_dbo.CertificateAuthorityTemplates");

            // IsRequired makes Name, and TemplateJson below, non-nullable columns, so a template
            // without either cannot be inserted.
            builder.Property(e => e.Name).IsRequired();

            builder.Property(e => e.TemplateJson).IsRequired();

            // With ClientSetNull the database constraint does not cascade. When the user is
            // deleted, EF Core clears CreatedBy on tracked templates, while untracked rows keep
            // the reference and can block the delete. LastModifiedBy below follows the same rule.
            builder.HasOne(d => d.CreatedByUser).WithMany()
                .HasForeignKey(d => d.CreatedBy)
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("FK_dbo.CertificateAuthorityTemplates_dbo.SecurityUsers_CreatedBy");

            builder.HasOne(d => d.LastModifiedByUser).WithMany()
                .HasForeignKey(d => d.LastModifiedBy)
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("FK_dbo.CertificateAuthorityTemplates_dbo.SecurityUsers_LastModifiedBy");

            // Unlike the user links, this foreign key gets no explicit constraint name, so EF
            // Core's naming convention decides it.
            builder.HasOne(d => d.CloudLinkAgent).WithMany()
                .HasForeignKey(d => d.CloudLinkAgentId)
                .OnDelete(DeleteBehavior.ClientSetNull);
        }

        #endregion
    }
}
