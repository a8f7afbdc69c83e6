/*
 * Maps StoredProperty for Entity Framework Core. It sets a primary key with an explicit constraint
 * name, a required Name and a 256-character limit on PropertyId. It also adds two relationships to
 * the security user who created the row and the one who last modified it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs;
public class StoredPropertyConfig : IEntityTypeConfiguration<StoredProperty>
{
    public void Configure(EntityTypeBuilder<StoredProperty> builder)
    {
        builder.HasKey(e => e.Id).HasName("PK_dbo.StoredProperties");
        builder.Property(e => e.Name).IsRequired();
        builder.Property(e => e.PropertyId).HasMaxLength(256);

        // ClientSetNull gives the database constraint no cascading action. EF Core nulls CreatedBy
        // only on properties it is tracking when the user is deleted, so the delete fails while
        // any untracked row still points at that user.
        builder.HasOne(d => d.CreatedByUser)
            .WithMany()
            .HasForeignKey(d => d.CreatedBy)
            .OnDelete(DeleteBehavior.ClientSetNull)
            .HasConstraintName("FK_dbo.StoredProperties_dbo.SecurityUsers_CreatedBy");

        // Uses the same rule for the last modifier; WithMany() leaves the user type without a
        // collection back to its properties.
        builder.HasOne(d => d.LastModifiedByUser)
            .WithMany()
            .HasForeignKey(d => d.LastModifiedBy)
            .OnDelete(DeleteBehavior.ClientSetNull)
            .HasConstraintName("FK_dbo.StoredProperties_dbo.SecurityUsers_LastModifiedBy");
    }
}
