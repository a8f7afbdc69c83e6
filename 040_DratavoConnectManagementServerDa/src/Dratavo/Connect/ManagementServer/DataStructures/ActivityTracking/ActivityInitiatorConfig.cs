/*
 * Maps activity initiators to the ActivityInitiators table, with a key made of the activity id and
 * the creation time. The initiator is the parent of the activity's actions, targets and artifacts,
 * and deleting it does not cascade to any of them.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking
{
    public class ActivityInitiatorConfig : IEntityTypeConfiguration<ActivityInitiatorEntity>
    {
        public void Configure(EntityTypeBuilder<ActivityInitiatorEntity> builder)
        {
            builder.ToTable(@"ActivityInitiators");
            builder.Property(e => e.CreatedAt).IsRequired();
            builder.Property(e => e.ActivityId).IsRequired();
            // With no separate Id in the key, there can be only one initiator per ActivityId and
            // CreatedAt pair.
            builder.HasKey(e => new { e.ActivityId, e.CreatedAt }).HasName("PK_dbo.ActivityInitiator");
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
            // All three child types reuse their own ActivityId and CreatedAt columns as the
            // foreign key, so a child links to the initiator whose activity id and timestamp both
            // match.
            builder.HasMany(e => e.ActivityActions).WithOne(e => e.Initiator).HasForeignKey(e => new { e.ActivityId, e.CreatedAt }).OnDelete(DeleteBehavior.NoAction);
            builder.HasMany(e => e.ActivityTargets).WithOne(e => e.Initiator).HasForeignKey(e => new { e.ActivityId, e.CreatedAt }).OnDelete(DeleteBehavior.NoAction);
            builder.HasMany(e => e.ActivityArtifacts).WithOne(e => e.Initiator).HasForeignKey(e => new { e.ActivityId, e.CreatedAt }).OnDelete(DeleteBehavior.NoAction);
        }
    }
}
