/*
 * Maps OauthInfo to OauthInfoes. It indexes and links three foreign keys: ProtocolAdapter,
 * ProtocolDefinition and SecurityUser. Each link has its own delete behaviour. Removing a user
 * deletes its OAuth rows, while removing an adapter or a protocol only clears references that EF
 * is tracking.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Dratavo.IoT.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.IoT.ManagementServer.Database.DataStructureConfigs;

public class OauthInfoConfig : IEntityTypeConfiguration<OauthInfo>
{
    /// <summary>
    /// https://docs.microsoft.com/en-us/ef/core/modeling/entity-types?tabs=data-annotations
    /// </summary>
    /// <param name="builder"></param>
    public void Configure(EntityTypeBuilder<OauthInfo> builder)
    {
        builder.ToTable("OauthInfoes");

        builder.HasKey(e => e.Id).HasName("PK_dbo.OauthInfoes");

        builder.HasIndex(e => e.ProtocolAdapterId, "IX_ProtocolAdapterId");

        builder.HasIndex(e => e.ProtocolId, "IX_ProtocolId");

        builder.HasIndex(e => e.UserId, "IX_UserId");

        // ClientSetNull nulls ProtocolAdapterId only on rows EF has loaded. The database
        // constraint takes no action, so an untracked row still pointing at the adapter makes the
        // delete fail.
        builder.HasOne(d => d.ProtocolAdapter)
            .WithMany()
            .HasForeignKey(d => d.ProtocolAdapterId)
            .OnDelete(DeleteBehavior.ClientSetNull)
            .HasConstraintName("FK_dbo.OauthInfoes_dbo.ProtocolAdapters_ProtocolAdapterId");

        // Same ClientSetNull rule as the adapter link, applied to ProtocolId.
        builder.HasOne(d => d.Protocol)
            .WithMany()
            .HasForeignKey(d => d.ProtocolId)
            .OnDelete(DeleteBehavior.ClientSetNull)
            .HasConstraintName("FK_dbo.OauthInfoes_dbo.ProtocolDefinitions_ProtocolId");

        // Cascade lets the database remove a user's OAuth rows when the user is deleted.
        builder.HasOne(d => d.User)
            .WithMany()
            .HasForeignKey(d => d.UserId)
            .OnDelete(DeleteBehavior.Cascade)
            .HasConstraintName("FK_dbo.OauthInfoes_dbo.SecurityUsers_UserId");
    }
}
