/*
 * Maps artefact rows to the ActivityArtefacts table, keyed by activity, Id and CreatedAt. The
 * action, target and execution ids are optional columns, each indexed together with CreatedAt, and
 * no relationships are declared in this configuration.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking
{
    public class ActivityArtefactConfig : IEntityTypeConfiguration<ActivityArtefactEntity>
    {
        public void Configure(EntityTypeBuilder<ActivityArtefactEntity> builder)
        {
            builder.ToTable("ActivityArtefacts");

            builder.Property(e => e.CreatedAt).IsRequired();

            // Not required, so an artefact row can exist without an action; the index pairs it
            // with CreatedAt for per-action lookups.
            builder.Property(e => e.ActivityActionId);
            builder.HasIndex(e => new { e.ActivityActionId, e.CreatedAt });

            builder.Property(e => e.ActivityTargetId);
            builder.HasIndex(e => new { e.ActivityTargetId, e.CreatedAt });

            builder.Property(e => e.ActivityExecutionId);
            builder.HasIndex(e => new { e.ActivityExecutionId, e.CreatedAt });

            builder.Property(e => e.ActivityId).IsRequired();
            builder.Property(e => e.Id).IsRequired();

            // Id is unique only together with ActivityId and CreatedAt, the same three-part shape
            // used for actions.
            builder.HasKey(e => new { e.ActivityId, e.Id, e.CreatedAt }).HasName("PK_dbo.ActivityArtefact");

            builder.Property(e => e.Type).HasConversion<short>().IsRequired();
            builder.HasIndex(e => new { e.Type, e.CreatedAt });

            builder.Property(e => e.Name).IsRequired();
            builder.HasIndex(e => new { e.Name, e.CreatedAt });

            builder.Property(e => e.ExternalIdText);
            builder.HasIndex(e => new { e.ExternalIdText, e.CreatedAt });

            builder.Property(e => e.ExternalId);
            builder.HasIndex(e => new { e.ExternalId, e.CreatedAt });

            // Stored as a short like Type; unlike the two external id columns it can never be
            // null.
            builder.Property(e => e.ExternalType).HasConversion<short>().IsRequired();
            builder.HasIndex(e => new { e.ExternalType, e.CreatedAt });

            // Time is one optional timestamp, not the start and end pair that activities and
            // actions have.
            builder.Property(e => e.Time);
            builder.HasIndex(e => new { e.Time, e.CreatedAt });
        }
    }
}
