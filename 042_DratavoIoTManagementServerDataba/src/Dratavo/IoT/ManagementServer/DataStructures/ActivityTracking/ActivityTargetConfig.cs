/*
 * Maps ActivityTargetEntity to the ActivityTargets table, keyed by ActivityId, Id and CreatedAt.
 * Descriptive columns are indexed together with CreatedAt, and the enum-like fields are stored as
 * short. Several counter columns default to 0 in the database. Executions and artifacts refer to a
 * target through ActivityId, ActivityTargetId and CreatedAt, which line up with the key, and the
 * link does not cascade on delete.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking;

namespace Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking
{
    public class ActivityTargetConfig : IEntityTypeConfiguration<ActivityTargetEntity>
    {
        public void Configure(EntityTypeBuilder<ActivityTargetEntity> builder)
        {
            builder.ToTable("ActivityTargets");
            builder.Property(e => e.CreatedAt)
                .IsRequired();
            builder.Property(e => e.ActivityId)
                .IsRequired();

            builder.Property(e => e.Id)
                .IsRequired();

            // Target Ids are unique only within one ActivityId and CreatedAt, so child rows need
            // all three values to point at a target.
            builder.HasKey(e => new { e.ActivityId, e.Id, e.CreatedAt }).HasName("PK_dbo.ActivityTarget");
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
            // These counters are stored on the row and start at 0 when an insert leaves them at 0.
            // Nothing in this mapping keeps them in step with the related executions or artifacts.
            builder.Property(e => e.ActivityExecutionsCount).HasDefaultValue(0);
            builder.Property(e => e.ActivityExecutionsInProgressCount).HasDefaultValue(0);
            builder.Property(e => e.ActivityExecutionsSucceededCount).HasDefaultValue(0);
            builder.Property(e => e.ActivityExecutionsFailedCount).HasDefaultValue(0);
            builder.Property(e => e.ActivityArtefactsCount).HasDefaultValue(0);
            // The foreign key pairs ActivityTargetId with Id. An execution whose ActivityTargetId
            // is null does not point at any target.
            builder.HasMany(e => e.ActivityExecutions).WithOne(e => e.ActivityTarget)
                .HasForeignKey(e => new { e.ActivityId, e.ActivityTargetId, e.CreatedAt })
                .OnDelete(DeleteBehavior.NoAction);
            // This uses the same three-column link as executions. With NoAction, a target that
            // still has artifacts cannot be deleted until those rows are removed.
            builder.HasMany(e => e.ActivityArtifacts).WithOne(e => e.ActivityTarget)
                .HasForeignKey(e => new { e.ActivityId, e.ActivityTargetId, e.CreatedAt })
                .OnDelete(DeleteBehavior.NoAction);
        }
    }
}
