/*
 * Maps GroupNote with a named primary key, size limits on Icon and Subject, and a link from each
 * note to its User through UserId, indexed as IX_UserId.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs
{
    public class GroupNoteConfig : IEntityTypeConfiguration<GroupNote>
    {
        public void Configure(EntityTypeBuilder<GroupNote> builder)
        {
            builder.HasKey(e => e.Id).HasName("PK_dbo.GroupNotes");

            builder.HasIndex(e => e.UserId, "IX_UserId");

            builder.Property(e => e.Icon)
                .HasMaxLength(100);

            builder.Property(e => e.Subject)
                .HasMaxLength(255);

            // User has no collection of notes, so a user's notes are found by filtering on UserId,
            // which the IX_UserId index serves.
            builder.HasOne(d => d.User)
                .WithMany()
                .HasForeignKey(d => d.UserId)
                .HasConstraintName("FK_dbo.GroupNotes_dbo.SecurityUsers_UserId");
        }
    }
}
