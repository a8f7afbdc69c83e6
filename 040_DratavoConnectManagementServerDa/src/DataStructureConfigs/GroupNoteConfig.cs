/*
 * Configures GroupNote with its key, length limits on Icon and Subject and an indexed UserId
 * foreign key that links each note to a user row.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.Connect.ManagementServer.Database.DataStructureConfigs;

public class GroupNoteConfig : IEntityTypeConfiguration<GroupNote>
{
    public void Configure(EntityTypeBuilder<GroupNote> builder)
    {
        _ = builder.HasKey(e => e.Id)
            .HasName("PK_dbo.GroupNotes");

        _ = builder.HasIndex(e => e.UserId, "IX_UserId");

        _ = builder.Property(e => e.Icon).HasMaxLength(100);
        _ = builder.Property(e => e.Subject).HasMaxLength(255);

        // User has no collection of notes, so a user's notes are found by querying on UserId,
        // which IX_UserId indexes.
        _ = builder.HasOne(d => d.User).WithMany()
            .HasForeignKey(d => d.UserId)
            .HasConstraintName("FK_dbo.GroupNotes_dbo.SecurityUsers_UserId");
    }
}
