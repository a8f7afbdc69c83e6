/*
 * Maps ActivityInitiatorEntity to the ActivityInitiators table, keyed by ActivityId and CreatedAt.
 * The same pair is the foreign key for the initiator's actions, targets and artifacts, so all
 * three child tables hang off the initiator by the same two columns. Type, Name and the external
 * identifiers are indexed together with CreatedAt, and the enum-like fields are stored as short.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking
{
    public class ActivityInitiatorConfig : IEntityTypeConfiguration<ActivityInitiatorEntity>
    {
        public void Configure(EntityTypeBuilder<ActivityInitiatorEntity> builder)
        {
            builder.ToTable("ActivityInitiators");
            builder.Property(e => e.CreatedAt)
                .IsRequired();
            builder.Property(e => e.ActivityId)
                .IsRequired();

            // The key allows at most one initiator row per ActivityId and CreatedAt.
            builder.HasKey(e => new { e.ActivityId, e.CreatedAt }).HasName("PK_dbo.ActivityInitiator");
            builder.Property(e => e.Type)
                .HasConversion<short>()
                .IsRequired();
            builder.HasIndex(e => new { e.Type, e.CreatedAt });
            builder.Property(e => e.Name)
                .IsRequired();
            builder.HasIndex(e => new { e.Name, e.CreatedAt });
            builder.Property(e => e.ExternalIdText);
            builder.HasIndex(e => new { e.ExternalIdText, e.CreatedAt });
            builder.Property(e => e.ExternalId);
            builder.HasIndex(e => new { e.ExternalId, e.CreatedAt });
            builder.Property(e => e.ExternalType)
                .HasConversion<short>()
                .IsRequired();
            builder.HasIndex(e => new { e.ExternalType, e.CreatedAt });

            // Each child row must carry the same ActivityId and CreatedAt as its initiator.
            // NoAction leaves children in place, so deleting an initiator that still has children
            // fails in the database.
            builder.HasMany(e => e.ActivityActions).WithOne(e => e.Initiator)
                .HasForeignKey(e => new { e.ActivityId, e.CreatedAt })
                .OnDelete(DeleteBehavior.NoAction);
            builder.HasMany(e => e.ActivityTargets).WithOne(e => e.Initiator)
                .HasForeignKey(e => new { e.ActivityId, e.CreatedAt })
                .OnDelete(DeleteBehavior.NoAction);
            builder.HasMany(e => e.ActivityArtifacts).WithOne(e => e.Initiator)
                .HasForeignKey(e => new { e.ActivityId, e.CreatedAt })
                .OnDelete(DeleteBehavior.NoAction);
        }
    }
}
