/*
 * Maps stored properties, which carry a required name, a length-limited PropertyId and two
 * optional links to the users who created and last modified them.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;
public class StoredPropertyConfig : IEntityTypeConfiguration<StoredProperty>
{
    public void Configure(EntityTypeBuilder<StoredProperty> builder)
    {
        builder.HasKey(e => e.Id).HasName("PK_dbo.StoredProperties");

        builder.Property(e => e.Name).IsRequired(true);

        builder.Property(e => e.PropertyId).HasMaxLength(256);

        // ClientSetNull leaves no delete action in the database: deleting a user only nulls
        // CreatedBy on properties the context is tracking, and the database refuses the delete if
        // untracked properties still point to that user.
        builder.HasOne(d => d.CreatedByUser).WithMany().HasForeignKey(d => d.CreatedBy).OnDelete(DeleteBehavior.ClientSetNull).HasConstraintName("FK_dbo.StoredProperties_dbo.SecurityUsers_CreatedBy");

        builder.HasOne(d => d.LastModifiedByUser).WithMany().HasForeignKey(d => d.LastModifiedBy).OnDelete(DeleteBehavior.ClientSetNull).HasConstraintName("FK_dbo.StoredProperties_dbo.SecurityUsers_LastModifiedBy");
    }
}
