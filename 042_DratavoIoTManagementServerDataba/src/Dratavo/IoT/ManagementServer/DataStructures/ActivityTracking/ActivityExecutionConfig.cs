/*
 * Maps ActivityExecutionEntity to the ActivityExecutions table for EF Core. The primary key
 * combines ActivityId, Id and CreatedAt. Almost every descriptive column gets a two-column index
 * that ends in CreatedAt, so filters on that column can be narrowed by time. Enum-like fields are
 * stored as short. Artifacts link back through a three-column foreign key that does not cascade
 * deletes.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking;

namespace Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking
{
    public class ActivityExecutionConfig : IEntityTypeConfiguration<ActivityExecutionEntity>
    {
        public void Configure(EntityTypeBuilder<ActivityExecutionEntity> builder)
        {
            builder.ToTable("ActivityExecutions");
            // CreatedAt takes part in the key, in each index below and in the artifact foreign
            // key, so it must be set on every row.
            builder.Property(e => e.CreatedAt)
                .IsRequired();
            // These two columns are left optional. They are indexed with CreatedAt for lookups by
            // action or by target.
            builder.Property(e => e.ActivityActionId);
            builder.HasIndex(e => new { e.ActivityActionId, e.CreatedAt });
            builder.Property(e => e.ActivityTargetId);
            builder.HasIndex(e => new { e.ActivityTargetId, e.CreatedAt });
            builder.Property(e => e.ActivityId)
                .IsRequired();

            builder.Property(e => e.Id)
                .IsRequired();

            // Because the key is composite, the same Id may appear under another ActivityId or
            // another CreatedAt. The constraint name is set explicitly instead of using EF's
            // default.
            builder.HasKey(e => new { e.ActivityId, e.Id, e.CreatedAt }).HasName("PK_dbo.ActivityExecution");
            // Stored as a short, so the underlying value must fit in 16 bits.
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
            builder.Property(e => e.StartTime)
                .IsRequired();
            builder.HasIndex(e => new { e.StartTime, e.CreatedAt });
            builder.Property(e => e.EndTime);
            builder.HasIndex(e => new { e.EndTime, e.CreatedAt });
            builder.Property(e => e.ProgressState)
                .HasConversion<short>()
                .IsRequired();
            builder.HasIndex(e => new { e.ProgressState, e.CreatedAt });
            builder.Property(e => e.ResultState)
                .HasConversion<short>()
                .IsRequired();
            builder.HasIndex(e => new { e.ResultState, e.CreatedAt });
            builder.Property(e => e.ResultStateDescription);
            builder.HasIndex(e => new { e.ResultStateDescription, e.CreatedAt });
            // With a database default, EF omits the column on insert while the property holds 0,
            // and the database then supplies 0.
            builder.Property(e => e.ActivityArtefactsCount).HasDefaultValue(0);
            // The foreign key columns pair up in order with the key: ActivityId with ActivityId,
            // ActivityExecutionId with Id, and CreatedAt with CreatedAt. NoAction means that
            // deleting an execution still referenced by artifacts is refused by the database
            // instead of cascading.
            builder.HasMany(e => e.ActivityArtifacts).WithOne(e => e.ActivityExecution)
                .HasForeignKey(e => new { e.ActivityId, e.ActivityExecutionId, e.CreatedAt })
                .OnDelete(DeleteBehavior.NoAction);
        }
    }
}
