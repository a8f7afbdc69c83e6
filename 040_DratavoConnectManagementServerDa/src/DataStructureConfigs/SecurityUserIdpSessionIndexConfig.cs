/*
 * Stores identity-provider session index values for security users, several per user, and removes
 * them together with their user.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;

public class SecurityUserIdpSessionIndexConfig : IEntityTypeConfiguration<SecurityUserIdpSessionIndex>
{
    public void Configure(EntityTypeBuilder<SecurityUserIdpSessionIndex> builder)
    {
        builder.HasKey(e => e.Id).HasName("PK_dbo.SecurityUserIdpSessionIndexes");

        builder.HasIndex(e => e.SecurityUserId, "IX_IdpSessionIndex_SecurityUserId");

        // Fixes the column at 256 Unicode characters instead of the provider's default string
        // type.
        builder.Property(e => e.IdpSessionIndex).HasColumnType("nvarchar(256)");

        // Unlike the other user links, this one names the inverse collection IdpSessionIndexes,
        // and Cascade means deleting a user deletes all of its session index rows.
        builder.HasOne(si => si.SecurityUser).WithMany(u => u.IdpSessionIndexes).HasForeignKey(si => si.SecurityUserId).OnDelete(DeleteBehavior.Cascade).HasConstraintName("FK_dbo.SecurityUserIdpSessionIndexes_dbo.SecurityUsers_SecurityUserId");
    }
}
