/*
 * Maps activity targets to the ActivityTargets table, with a key made of the activity id, the
 * target id and the creation time. It also stores several counters that default to zero.
 * Executions and artifacts belong to a target through a three-column foreign key, and deleting a
 * target does not cascade to them.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking
{
    public class ActivityTargetConfig : IEntityTypeConfiguration<ActivityTargetEntity>
    {
        public void Configure(EntityTypeBuilder<ActivityTargetEntity> builder)
        {
            builder.ToTable(@"ActivityTargets");
            builder.Property(e => e.CreatedAt).IsRequired();
            builder.Property(e => e.ActivityId).IsRequired();
            builder.Property(e => e.Id).IsRequired();
            // Dependents refer to this key as ActivityId, ActivityTargetId and CreatedAt in that
            // order, so an execution belongs to a target only when its activity id and timestamp
            // equal the target's.
            builder.HasKey(e => new { e.ActivityId, e.Id, e.CreatedAt }).HasName("PK_dbo.ActivityTarget");
            builder.Property(e => e.Type).HasConversion<short>().IsRequired();
            builder.HasIndex(e => new { e.Type, e.CreatedAt });
            builder.Property(e => e.Name).IsRequired();
            builder.HasIndex(e => new { e.Name, e.CreatedAt });
            builder.Property(e => e.ExternalIdText);
            builder.HasIndex(e => new { e.ExternalIdText, e.CreatedAt });
            builder.Property(e => e.ExternalId);
            builder.HasIndex(e => new { e.ExternalId, e.CreatedAt });
            builder.Property(e => e.ExternalType).HasConversion<short>().IsRequired();
            builder.HasIndex(e => new { e.ExternalType, e.CreatedAt });
            // These counters only get a database default of 0 here; this mapping does not derive
            // them from the related execution or artifact rows.
            builder.Property(e => e.ActivityExecutionsCount).HasDefaultValue(0);
            builder.Property(e => e.ActivityExecutionsInProgressCount).HasDefaultValue(0);
            builder.Property(e => e.ActivityExecutionsSucceededCount).HasDefaultValue(0);
            builder.Property(e => e.ActivityExecutionsFailedCount).HasDefaultValue(0);
            builder.Property(e => e.ActivityArtefactsCount).HasDefaultValue(0);
            // Because the foreign key includes CreatedAt, an execution recorded with a different
            // timestamp than its target cannot point to that target.
            builder.HasMany(e => e.ActivityExecutions).WithOne(e => e.ActivityTarget).HasForeignKey(e => new { e.ActivityId, e.ActivityTargetId, e.CreatedAt }).OnDelete(DeleteBehavior.NoAction);
            builder.HasMany(e => e.ActivityArtifacts).WithOne(e => e.ActivityTarget).HasForeignKey(e => new { e.ActivityId, e.ActivityTargetId, e.CreatedAt }).OnDelete(DeleteBehavior.NoAction);
        }
    }
}
