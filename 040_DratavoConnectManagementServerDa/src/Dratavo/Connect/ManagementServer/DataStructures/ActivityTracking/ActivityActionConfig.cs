/*
 * Maps activity action rows to the ActivityActions table through EF Core's model builder. The key
 * and every relationship carry CreatedAt, so an action's key contains its parent activity's key,
 * and its executions and artefacts must share the action's CreatedAt value. Enumerations are
 * stored as shorts, the counters default to zero in the database, and nearly every descriptive
 * column gets an index paired with CreatedAt.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking
{
    public class ActivityActionConfig : IEntityTypeConfiguration<ActivityActionEntity>
    {
        public void Configure(EntityTypeBuilder<ActivityActionEntity> builder)
        {
            builder.ToTable("ActivityActions");

            builder.Property(e => e.CreatedAt).IsRequired();
            builder.Property(e => e.ActivityId).IsRequired();
            builder.Property(e => e.Id).IsRequired();

            // Id alone is not the key, so two rows may share an Id when their ActivityId or
            // CreatedAt differ; HasName fixes the primary key constraint's name in the database.
            builder.HasKey(e => new { e.ActivityId, e.Id, e.CreatedAt }).HasName("PK_dbo.ActivityAction");

            // Type is saved as a 16-bit number, so the numeric value of each of its members must
            // fit in a short, and renumbering members changes what stored rows mean.
            builder.Property(e => e.Type).HasConversion<short>().IsRequired();
            // Each index leads with the filtered column and ends with CreatedAt, so it serves
            // lookups by that column alone or by that column plus a CreatedAt range.
            builder.HasIndex(e => new { e.Type, e.CreatedAt });

            builder.Property(e => e.Name).IsRequired();
            builder.HasIndex(e => new { e.Name, e.CreatedAt });

            builder.Property(e => e.ExternalIdText);
            builder.HasIndex(e => new { e.ExternalIdText, e.CreatedAt });

            builder.Property(e => e.ExternalId);
            builder.HasIndex(e => new { e.ExternalId, e.CreatedAt });

            builder.Property(e => e.ExternalType).HasConversion<short>().IsRequired();
            builder.HasIndex(e => new { e.ExternalType, e.CreatedAt });

            builder.Property(e => e.StartTime);
            builder.HasIndex(e => new { e.StartTime, e.CreatedAt });
            builder.Property(e => e.EndTime);
            builder.HasIndex(e => new { e.EndTime, e.CreatedAt });

            builder.Property(e => e.ProgressState).HasConversion<short>().IsRequired();
            builder.HasIndex(e => new { e.ProgressState, e.CreatedAt });

            builder.Property(e => e.ResultState).HasConversion<short>().IsRequired();
            builder.HasIndex(e => new { e.ResultState, e.CreatedAt });

            builder.Property(e => e.ResultStateDescription);
            builder.HasIndex(e => new { e.ResultStateDescription, e.CreatedAt });

            // The database default equals the CLR default, so a counter left at 0 on insert ends
            // up 0 whether or not EF Core sends the value.
            builder.Property(e => e.ActivityTargetsCount).HasDefaultValue(0);
            builder.Property(e => e.ActivityTargetsSucceededCount).HasDefaultValue(0);
            builder.Property(e => e.ActivityTargetsFailedCount).HasDefaultValue(0);
            builder.Property(e => e.ActivityTargetsSkippedCount).HasDefaultValue(0);

            builder.Property(e => e.ActivityExecutionsCount).HasDefaultValue(0);
            builder.Property(e => e.ActivityExecutionsInProgressCount).HasDefaultValue(0);
            builder.Property(e => e.ActivityExecutionsSucceededCount).HasDefaultValue(0);
            builder.Property(e => e.ActivityExecutionsFailedCount).HasDefaultValue(0);
            builder.Property(e => e.ActivityExecutionsSkippedCount).HasDefaultValue(0);

            builder.Property(e => e.ActivityArtefactsCount).HasDefaultValue(0);

            // Executions point back with (ActivityId, ActivityActionId, CreatedAt), which matches
            // this key in order, so an execution must carry its action's CreatedAt; NoAction means
            // the database rejects deleting an action that still has executions instead of
            // cascading.
            builder
                .HasMany(e => e.ActivityExecutions)
                .WithOne(e => e.ActivityAction)
                .HasForeignKey(e => new { e.ActivityId, e.ActivityActionId, e.CreatedAt })
                .OnDelete(DeleteBehavior.NoAction);

            // Artefacts use the same three-part foreign key and the same no-cascade delete rule as
            // executions.
            builder
                .HasMany(e => e.ActivityArtifacts)
                .WithOne(e => e.ActivityAction)
                .HasForeignKey(e => new { e.ActivityId, e.ActivityActionId, e.CreatedAt })
                .OnDelete(DeleteBehavior.NoAction);
        }
    }
}
