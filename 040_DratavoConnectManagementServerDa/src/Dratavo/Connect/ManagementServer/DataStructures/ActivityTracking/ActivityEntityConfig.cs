/*
 * Maps activities, the root of the tracking model, to the Activities table and declares their
 * links to the initiator, actions, targets, executions and artefacts. The key is (Id, CreatedAt)
 * and every dependent's foreign key ends with CreatedAt, so all rows belonging to one activity
 * carry that activity's CreatedAt value. Enumerations are stored as shorts, summary counters
 * default to zero in the database, and most descriptive columns get an index paired with
 * CreatedAt. No relationship cascades deletes, so dependents must be removed before their
 * activity.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking
{
    public class ActivityEntityConfig : IEntityTypeConfiguration<ActivityEntity>
    {
        public void Configure(EntityTypeBuilder<ActivityEntity> builder)
        {
            builder.ToTable("Activities");

            builder.Property(e => e.CreatedAt).IsRequired();

            builder.Property(e => e.Id).IsRequired();

            // An Id may repeat across rows with different CreatedAt values, so finding exactly one
            // activity by key needs both values.
            builder.HasKey(e => new { e.Id, e.CreatedAt }).HasName("PK_dbo.Activity");

            // As with the counters, the database default matches the CLR default, so a false left
            // on insert stays false.
            builder.Property(e => e.Aggregatable).HasDefaultValue(false);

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

            // Unlike on actions, StartTime is required here, while EndTime stays nullable.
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

            // The action counters here include in-progress but no skipped count, and the target
            // counters below also have no skipped count, unlike the target counters on actions.
            builder.Property(e => e.ActivityActionsCount).HasDefaultValue(0);
            builder.Property(e => e.ActivityActionsInProgressCount).HasDefaultValue(0);
            builder.Property(e => e.ActivityActionsSucceededCount).HasDefaultValue(0);
            builder.Property(e => e.ActivityActionsFailedCount).HasDefaultValue(0);

            builder.Property(e => e.ActivityTargetsCount).HasDefaultValue(0);
            builder.Property(e => e.ActivityTargetsSucceededCount).HasDefaultValue(0);
            builder.Property(e => e.ActivityTargetsFailedCount).HasDefaultValue(0);

            builder.Property(e => e.ActivityExecutionsCount).HasDefaultValue(0);
            builder.Property(e => e.ActivityExecutionsInProgressCount).HasDefaultValue(0);
            builder.Property(e => e.ActivityExecutionsSucceededCount).HasDefaultValue(0);
            builder.Property(e => e.ActivityExecutionsFailedCount).HasDefaultValue(0);
            builder.Property(e => e.ActivityExecutionsSkippedCount).HasDefaultValue(0);

            builder.Property(e => e.ActivityArtefactsCount).HasDefaultValue(0);

            // One-to-one: the initiator holds the foreign key (ActivityId, CreatedAt), so each
            // initiator row points at one activity and its CreatedAt must equal the activity's.
            builder
                .HasOne(e => e.Initiator)
                .WithOne(e => e.Activity)
                .HasForeignKey<ActivityInitiatorEntity>(e => new { e.ActivityId, e.CreatedAt })
                .OnDelete(DeleteBehavior.NoAction);

            // Actions reach their activity through the Ativity navigation; their (ActivityId,
            // CreatedAt) must match this key and also forms the leading and trailing parts of the
            // action's own key.
            builder
                .HasMany(e => e.ActivityActions)
                .WithOne(e => e.Ativity)
                .HasForeignKey(e => new { e.ActivityId, e.CreatedAt })
                .OnDelete(DeleteBehavior.NoAction);

            // Targets follow the same two-part foreign key and no-cascade rule as actions.
            builder
                .HasMany(e => e.ActivityTargets)
                .WithOne(e => e.Activity)
                .HasForeignKey(e => new { e.ActivityId, e.CreatedAt })
                .OnDelete(DeleteBehavior.NoAction);
            // Executions link both to the activity here and to their action in
            // ActivityActionConfig, and the two foreign keys share the ActivityId and CreatedAt
            // columns, so both links always agree on activity and CreatedAt.
            builder
                .HasMany(e => e.ActivityExecutions)
                .WithOne(e => e.Activity)
                .HasForeignKey(e => new { e.ActivityId, e.CreatedAt })
                .OnDelete(DeleteBehavior.NoAction);
            // Artefacts likewise share ActivityId and CreatedAt between this link and their action
            // link, and use the Ativity navigation like actions.
            builder
                .HasMany(e => e.ActivityArtifacts)
                .WithOne(e => e.Ativity)
                .HasForeignKey(e => new { e.ActivityId, e.CreatedAt })
                .OnDelete(DeleteBehavior.NoAction);
        }
    }
}
