/*
 * Tells EF Core how activity executions map to the ActivityExecutions table. The key has three
 * parts: the activity id, the execution id and the creation time. Enum columns are stored as
 * numbers, and most columns get an index that pairs them with CreatedAt. Artifacts link to an
 * execution through a three-column foreign key, and deleting an execution does not cascade to
 * them.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking
{
    public class ActivityExecutionConfig : IEntityTypeConfiguration<ActivityExecutionEntity>
    {
        public void Configure(EntityTypeBuilder<ActivityExecutionEntity> builder)
        {
            builder.ToTable(@"ActivityExecutions");
            builder.Property(e => e.CreatedAt).IsRequired();
            builder.Property(e => e.ActivityActionId);
            // Every secondary index ends with CreatedAt, so a filter on the leading column can
            // also be narrowed or ordered by time within the same index.
            builder.HasIndex(e => new { e.ActivityActionId, e.CreatedAt });
            builder.Property(e => e.ActivityTargetId);
            builder.HasIndex(e => new { e.ActivityTargetId, e.CreatedAt });
            builder.Property(e => e.ActivityId).IsRequired();
            builder.Property(e => e.Id).IsRequired();
            // Because CreatedAt is part of the key, rows with the same ActivityId and Id but
            // different timestamps are distinct, and anything referencing an execution must carry
            // all three values.
            builder.HasKey(e => new { e.ActivityId, e.Id, e.CreatedAt }).HasName("PK_dbo.ActivityExecution");
            // The enum is stored as its numeric value in a short column, so renumbering the enum
            // members changes the meaning of rows already stored.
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
            builder.Property(e => e.StartTime).IsRequired();
            builder.HasIndex(e => new { e.StartTime, e.CreatedAt });
            builder.Property(e => e.EndTime);
            builder.HasIndex(e => new { e.EndTime, e.CreatedAt });
            builder.Property(e => e.ProgressState).HasConversion<short>().IsRequired();
            builder.HasIndex(e => new { e.ProgressState, e.CreatedAt });
            builder.Property(e => e.ResultState).HasConversion<short>().IsRequired();
            builder.HasIndex(e => new { e.ResultState, e.CreatedAt });
            builder.Property(e => e.ResultStateDescription);
            builder.HasIndex(e => new { e.ResultStateDescription, e.CreatedAt });
            // EF Core leaves the column out of an insert when the property still holds its CLR
            // default, so the database default of 0 fills it.
            builder.Property(e => e.ActivityArtefactsCount).HasDefaultValue(0);
            // The artifact's ActivityExecutionId lines up with this entity's Id within the key
            // order, and NoAction leaves deleting an execution that still has artifacts to be
            // rejected by the database foreign key.
            builder.HasMany(e => e.ActivityArtifacts).WithOne(e => e.ActivityExecution).HasForeignKey(e => new { e.ActivityId, e.ActivityExecutionId, e.CreatedAt }).OnDelete(DeleteBehavior.NoAction);
        }
    }
}
