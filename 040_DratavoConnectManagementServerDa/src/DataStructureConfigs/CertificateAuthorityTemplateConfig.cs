/*
 * Maps CertificateAuthorityTemplate with a named key, non-null Name and TemplateJson, and links to
 * the creating user, the last modifying user and a CloudLink agent. All three relations use
 * ClientSetNull, so EF Core clears the foreign key on tracked templates when the principal is
 * deleted, while the database constraint itself takes no action.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.Connect.ManagementServer.DataStructures.CloudLink;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs
{
    public class CertificateAuthorityTemplateConfig : IEntityTypeConfiguration<CertificateAuthorityTemplate>
    {
        public void Configure(EntityTypeBuilder<CertificateAuthorityTemplate> builder)
        {
            builder.HasKey(e => e.Id)
                .HasName("PK_dbo.CertificateAuthorityTemplates");

            builder.Property(e => e.Name).IsRequired();

            builder.Property(e => e.TemplateJson).IsRequired();

            // If a user is deleted while templates that reference it are not loaded, the database
            // rejects the delete, because this constraint neither cascades nor sets the column to
            // null.
            builder.HasOne(d => d.CreatedByUser).WithMany()
                .HasForeignKey(d => d.CreatedBy)
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("FK_dbo.CertificateAuthorityTemplates_dbo.SecurityUsers_CreatedBy");

            builder.HasOne(d => d.LastModifiedByUser).WithMany()
                .HasForeignKey(d => d.LastModifiedBy)
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("FK_dbo.CertificateAuthorityTemplates_dbo.SecurityUsers_LastModifiedBy");

            // No constraint name is given here, so EF Core uses its conventional foreign key name
            // for this relation.
            builder.HasOne(d => d.CloudLinkAgent).WithMany()
                .HasForeignKey(d => d.CloudLinkAgentId)
                .OnDelete(DeleteBehavior.ClientSetNull);
        }
    }
}
