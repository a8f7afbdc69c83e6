/*
 * Maps the CertificateTemplate entity for Entity Framework Core. Text fields are required, and the
 * renewal, retry and deployment-window columns get database defaults. Each template links to one
 * certificate authority template and to the users who created and last modified it. EF Core
 * applies Configure while it builds the model, so these rules shape both migrations and queries.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;

public class CertificateTemplateConfig : IEntityTypeConfiguration<CertificateTemplate>
{
    public void Configure(EntityTypeBuilder<CertificateTemplate> builder)
    {
        builder.HasKey(e => e.Id)
            .HasName("PK_dbo.CertificateTemplates");

        builder.Property(e => e.Description)
            .IsRequired();

        builder.Property(e => e.Name)
            .IsRequired();

        builder.Property(e => e.SubjectAlternativeName)
            .IsRequired();

        builder.Property(e => e.SubjectName)
            .IsRequired();

        builder.Property(e => e.AutoRenew)
            .HasDefaultValue(false);

        // HasDefaultValueSql puts the default into the column definition. It applies only when an
        // insert leaves the column out, so a value that EF sends is stored as given.
        builder.Property(e => e.DaysBeforeAutomaticRenewal)
            .IsRequired()
            .HasDefaultValueSql("((0))");

        builder.Property(e => e.DaysBeforeNotification)
            .IsRequired()
            .HasDefaultValueSql("((0))");

        builder.Property(e => e.RetryAttempts)
            .IsRequired()
            .HasDefaultValueSql("((0))");

        builder.Property(e => e.RetryDelayInSeconds)
            .IsRequired()
            .HasDefaultValueSql("((0))");

        // When an insert omits them, the deployment window defaults to 17:00 through 19:00.
        builder.Property(e => e.DeployTimeWindowStart)
            .IsRequired()
            .HasDefaultValueSql("('17:00:00')");

        builder.Property(e => e.DeployTimeWindowEnd)
            .IsRequired()
            .HasDefaultValueSql("('19:00:00')");

        // ClientSetNull sets no cascade in the database. Deleting a principal only nulls the
        // foreign key on dependents the context is tracking. Untracked rows that still reference
        // it make the database reject the delete.
        builder.HasOne(d => d.CertificateAuthorityTemplate)
            .WithMany(p => p.CertificateTemplates)
            .HasForeignKey(d => d.CaTemplateId)
            .OnDelete(DeleteBehavior.ClientSetNull)
            .HasConstraintName("FK_dbo.CertificateTemplates_dbo.CertificateAuthorityTemplates_CaTemplateId");

        builder.HasOne(d => d.CreatedByUser)
            .WithMany()
            .HasForeignKey(d => d.CreatedBy)
            .OnDelete(DeleteBehavior.ClientSetNull)
            .HasConstraintName("FK_dbo.CertificateTemplates_dbo.SecurityUsers_CreatedBy");

        builder.HasOne(d => d.LastModifiedByUser)
            .WithMany()
            .HasForeignKey(d => d.LastModifiedBy)
            .OnDelete(DeleteBehavior.ClientSetNull)
            .HasConstraintName("FK_dbo.CertificateTemplates_dbo.SecurityUsers_LastModifiedBy");
    }
}
